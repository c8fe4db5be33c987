/*
 * Holds two public static, writable subdivision levels, each starting at 4.
 */
using UnityEngine;

public class SubDivisionConstant
{
	public SubDivisionConstant()
	{
	}
	
	public static int SUBDIVLEV_DETAIL = 4;
	public static int SUBDIVLEV_PRINT = 4;
}

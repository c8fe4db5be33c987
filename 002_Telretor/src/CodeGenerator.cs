/*
 * Builds a random code of the requested length from a 32-entry alphabet without I, O, 0 or 1,
 * using Unity's Random.value.
 */
using UnityEngine;

public static class CodeGenerator
{
	public static string[] chars = new string[] {
		"A", "B", "C", "D", "E", "F", "G", "H",
		"J", "K", "L","M", "N","P", "Q", "R",
		"S", "T", "U","V","W","Y","X","Z",
		"2","3","4","5","6","7","8","9"
	};
	
	public static string GetCode(int length)
	{
		string toReturn = string.Empty;
		// A length of zero or less skips the loop and returns an empty string.
		for (int i = 0; i < length; i++)
		{
			toReturn += chars[(int)(Random.value*chars.Length)];
		}
		return toReturn;
	}
}

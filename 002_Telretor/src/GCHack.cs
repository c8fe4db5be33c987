using System;
using UnityEngine;

public class GCHack : MonoBehaviour
{
	public void Start ()
	{
	}
	private static float timeLastCollect = 0;

	// Call SetRate to limit the frequency of calls to GC.Collect (seconds), inf to turn OFF
	private static float minInterval = 0.1f;
	// The number of successive calls to GC.Collect per call to when GC.Collect is permitted
	private static float numCallsLeft = 0;
	private static float numCalls = 2;

	//  GCHack.Free is called when the allocation of a little garbage can have an annoying
	//  frame rate glitch that could be avoided by forcing a garbage collection at a previous
	//  point, but not so annoying that it's worth rewriting a lot of code to avoid generating
	//  garbage. Each call to Free results in additional, small bursts of garbage collection.
	//  The bursts are spread over successive frames and occur only when it looks like nothing
	//  else is happening.
	public static void SmallFree ()
	{
		numCallsLeft += numCalls / 2;
	}

	public static void Free ()
	{
		numCallsLeft += numCalls;
	}

	public static void BigFree ()
	{
		numCallsLeft += numCalls * 2;
	}

	public static void FreeTimes (float times)
	{
		numCallsLeft += times * numCalls;
	}

	public static void SetRate (float perSec)
	{
		if (perSec == 0) {
			minInterval = float.PositiveInfinity;
			return;
		}
		minInterval = 1 / perSec;
	}

	public void Update ()
	{
		float now = Time.time;
		if (numCallsLeft > 0 && now - timeLastCollect > minInterval) {
			System.GC.Collect ();
			timeLastCollect = now;
			numCallsLeft--;
		}
	}
}

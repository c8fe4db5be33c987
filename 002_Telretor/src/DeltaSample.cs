/*
 * Keeps a rolling window of the most recent vectors, dropping the oldest once more than sampleSize
 * are held, and averages them.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
[Serializable]
public class DeltaSample
{
	public int sampleSize;
	public List<Vector3> samples = new List<Vector3>();

	public DeltaSample (int size)
	{
		sampleSize = size;
	}

	public void AddSample (Vector3 delta)
	{
		samples.Add (delta);
		if (samples.Count > sampleSize)
			samples.RemoveAt (0);
	}

	public void ResetSamples ()
	{
		samples = new List<Vector3> ();
	}

	public Vector3 GetAverage ()
	{
		Vector3 sum = Vector3.zero;
		foreach (Vector3 delta in samples)
			sum += delta;
		// Divides by sampleSize rather than by the count held, so two samples of (3,0,0) with size
		// 4 give (1.5,0,0).
		sum /= sampleSize;
		return sum;
	}
}

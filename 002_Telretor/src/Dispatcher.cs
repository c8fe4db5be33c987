using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs actions queued by worker threads on the main thread, in the order they were queued, once a frame.
/// </summary>
public class Dispatcher : MonoBehaviour
{
	private static readonly Queue<Action> queue = new Queue<Action>();
	private static Dispatcher instance;

	public static void Setup()
	{
		if (instance != null)
			return;
		GameObject go = new GameObject("Dispatcher");
		DontDestroyOnLoad(go);
		instance = go.AddComponent<Dispatcher>();
	}

	public static void EnqueueOnMainThread(Action action)
	{
		lock (queue)
			queue.Enqueue(action);
	}

	private void Update()
	{
		while (true)
		{
			Action action;
			lock (queue)
			{
				if (queue.Count == 0)
					return;
				action = queue.Dequeue();
			}
			action();
		}
	}
}

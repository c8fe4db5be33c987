using System;
using System.IO;
using UnityEngine;

/// <summary>Starts the app as the Player does, on a fresh data folder, and runs frames.</summary>
public static class App
{
	public static string Start()
	{
		string data = Path.Combine(Path.GetTempPath(), "telretor-tests", Guid.NewGuid().ToString("N"));
		Debug.Echo = false;
		Player.Start(data);
		return data;
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			Engine.Step();
	}
}

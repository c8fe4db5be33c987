using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The Unity player's part: the screen, the data folder, the first scene, the frame loop, and the input a person gives.
/// </summary>
public static class Player
{
	/// <summary>Sets up the engine, the build's scenes and kit, and loads the intro scene, as the player does at launch.</summary>
	public static void Start(string dataPath, int width = 1024, int height = 768)
	{
		Engine.Reset();
		Engine.PersistentDataPath = dataPath;
		Screen.SetResolution(width, height, true);
		Scenes.Register();
		Kit.Register();
		Engine.LoadScene(Scenes.Intro);
	}

	/// <summary>A click on the active UI element of that name, as the event system delivers it.</summary>
	public static bool Press(string name)
	{
		GameObject target = GameObject.Find(name);
		if (target == null)
			return false;
		foreach (var handler in target.GetComponents<IPointerClickHandler>())
			handler.OnPointerClick(new PointerEventData(EventSystem.current));
		return true;
	}

	/// <summary>A native plug-in's message to the scripts (UnitySendMessage): the method of that name on the named object, given the text.
	/// The system hands the app a URL of its own scheme this way: ("Managers", "URLInvoked", url).</summary>
	public static bool SendMessage(string objectName, string method, string text)
	{
		GameObject target = GameObject.Find(objectName);
		if (target == null)
			return false;
		target.SendMessage(method, text);
		return true;
	}

	/// <summary>The player's process: it ends with the player, as a player's does, whatever threads the app still runs (its
	/// worker pools').</summary>
	public static int Main(string[] args)
	{
		int code = Run(args);
		Environment.Exit(code);
		return code;
	}

	/// <summary>The player run with these options (the usage in the message below), to its end.</summary>
	public static int Run(string[] args)
	{
		int frames = 300;
		string data = System.IO.Path.GetFullPath("PlayerData");
		int width = 1024, height = 768;
		var presses = new Dictionary<int, List<string>>();
		var input = new Dictionary<int, List<System.Action>>();
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--frames": frames = int.Parse(args[++i]); break;
				case "--data": data = System.IO.Path.GetFullPath(args[++i]); break;
				case "--screen":
					string[] size = args[++i].Split('x');
					width = int.Parse(size[0]);
					height = int.Parse(size[1]);
					break;
				case "--press":
					// NAME or NAME@FRAME: a click on that button (default: frame 10)
					string[] press = args[++i].Split('@');
					int frame = press.Length > 1 ? int.Parse(press[1]) : 10;
					if (!presses.ContainsKey(frame))
						presses[frame] = new List<string>();
					presses[frame].Add(press[0]);
					break;
				case "--tap":
					// X,Y@FRAME: a finger (the mouse) down at that screen point in that frame and up in the next
					string[] tap = args[++i].Split('@');
					string[] xy = tap[0].Split(',');
					var point = new Vector3(float.Parse(xy[0]), float.Parse(xy[1]), 0f);
					At(input, int.Parse(tap[1]), () => Input.SetMouse(point, true));
					At(input, int.Parse(tap[1]) + 1, () => Input.SetMouse(point, false));
					break;
				case "--drag":
					// X1,Y1:X2,Y2@FRAME: a finger down at the first point in that frame, moved to the second, held, and lifted
					string[] drag = args[++i].Split('@');
					string[] ends = drag[0].Split(':');
					Drag(input, Point(ends[0]), Point(ends[1]), int.Parse(drag[1]));
					break;
				case "--key":
					// KEY@FRAME: a key press (Escape: the phone's back key)
					string[] key = args[++i].Split('@');
					var code = (KeyCode)Enum.Parse(typeof(KeyCode), key[0]);
					At(input, int.Parse(key[1]), () => Input.PressKey(code));
					break;
				default:
					Console.Error.WriteLine("usage: Player [--frames N] [--data DIR] [--screen WxH] [--press NAME[@FRAME]]... [--tap X,Y@FRAME]... [--drag X1,Y1:X2,Y2@FRAME]..."
						+ " [--key KEY@FRAME]...");
					return 2;
			}
		}
		Start(data, width, height);
		int ran = Engine.Run(frames, frame =>
		{
			if (input.ContainsKey(frame))
				foreach (System.Action give in input[frame])
					give();
			if (presses.ContainsKey(frame))
				foreach (string name in presses[frame])
					if (!Press(name))
						Debug.LogWarning("Player: nothing to press named " + name);
		});
		Console.WriteLine("Player: ran " + ran + " frames, scene " + Application.loadedLevelName + (Engine.QuitRequested ? ", quit by the app" : ""));
		return 0;
	}

	private static Vector2 Point(string xy)
	{
		string[] p = xy.Split(',');
		return new Vector2(float.Parse(p[0]), float.Parse(p[1]));
	}

	// A finger's drag as a person gives it: down, moved over ten frames, held five (no swipe), lifted
	private static void Drag(Dictionary<int, List<System.Action>> input, Vector2 from, Vector2 to, int frame)
	{
		At(input, frame, () => Input.SetTouches(new Touch { fingerId = 1, position = from, phase = TouchPhase.Began }));
		for (int step = 1; step <= 10; step++)
		{
			Vector2 at = from + (to - from) * (step / 10f);
			At(input, frame + step, () => Input.SetTouches(new Touch { fingerId = 1, position = at, phase = TouchPhase.Moved }));
		}
		for (int hold = 11; hold <= 15; hold++)
			At(input, frame + hold, () => Input.SetTouches(new Touch { fingerId = 1, position = to, phase = TouchPhase.Stationary }));
		At(input, frame + 16, () => Input.SetTouches(new Touch { fingerId = 1, position = to, phase = TouchPhase.Ended }));
		At(input, frame + 17, () => Input.SetTouches());
	}

	private static void At(Dictionary<int, List<System.Action>> input, int frame, System.Action give)
	{
		if (!input.ContainsKey(frame))
			input[frame] = new List<System.Action>();
		input[frame].Add(give);
	}
}

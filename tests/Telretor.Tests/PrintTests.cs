using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelretorData;
using UnityEngine;
using Xunit;

/// <summary>The print view, its settings and the music switch saved with them.</summary>
public class PrintTests
{
	private const string Green = "PrintPaint_Default_AcidGreen";

	// A figure in two colours made earlier: a white torso and arm, a green head and arm; opened in the editor
	private static void Figure(string body)
	{
		Part torso = Kit.FilePart(Kit.Torso, Vector3.zero, joints: new[] { 1, 2, 3, -1, -1 }), head = Kit.FilePart(Kit.Head, new Vector3(0f, 0.9f, 0f), sockets: new[] { 0 });
		Part left = Kit.FilePart(Kit.Arm, new Vector3(-0.5f, 0f, 0f), sockets: new[] { 0 }), right = Kit.FilePart(Kit.Arm, new Vector3(0.5f, 0f, 0f), sockets: new[] { 0 });
		head.PaintMaterial = right.PaintMaterial = Green;
		BuildTests.Made(typeof(PrintTests), body, new Structure { Category = Structure.StructureCategory.CHARACTER, Parts = { torso, head, left, right } });
	}

	private static StateControl State { get { return GameObject.FindWithTag(Tags.MANAGERS).GetComponent<StateControl>(); } }

	// Starts the app with the kit, opens the model from the selector once it shows (a tap focuses it, the next opens it),
	// and enters the print view with the realize button; the help shown the first time is closed
	private static RealizerPane EnterPrint(string data)
	{
		App.Start(data);
		Kit.Register();
		App.Frames(40);
		Vector2 at = BuildTests.Screen(Object.FindObjectOfType<SelectorEntry>().Model.GetComponentInChildren<Renderer>().bounds.center);
		BuildTests.Tap(at);
		App.Frames(30);
		BuildTests.Tap(at);
		App.Frames(60);
		BuildTests.Tap(new Vector2(548f, 42f));
		App.Frames(30);
		Player.Press("ClosePrintHelp");
		return Object.FindObjectOfType<RealizerPane>();
	}

	[Fact]
	public void ThePrintViewLaysThePartsOnPlatesOfThePrinterAndBackLeavesIt()
	{
		Figure(nameof(PrintView));
	}

	public static void PrintView(string data)
	{
		RealizerPane realizer = EnterPrint(data);
		BotControl bot = BuildTests.Bot;
		Assert.Equal(Modes.realizerMode, State.mode);
		// split by colour as the parts differ: a plate for each colour, each part's copy flown onto its plate
		GameObject[] plates = realizer.ferrisWheel.GetCars();
		Assert.Equal(2, plates.Length);
		PartControl[] parts = bot.Parts.ToArray();
		GameObject[] onPlate = parts.Select(p => plates.OrderBy(c => Vector3.Distance(c.transform.position, p.buildPlateClone.transform.position)).First()).ToArray();
		Assert.Equal(new[] { onPlate[0], onPlate[1], onPlate[0], onPlate[1] }, onPlate);
		Assert.NotSame(onPlate[0], onPlate[1]);
		Assert.All(parts, p => Assert.True(Vector3.Distance(onPlate[System.Array.IndexOf(parts, p)].transform.position, p.buildPlateClone.transform.position) < 1.5f));

		GameObject[] clones = bot.Parts.Select(p => p.buildPlateClone).ToArray();
		BuildTests.Tap(new Vector2(50f, 718f));
		App.Frames(90);
		Assert.Equal(Modes.modelEditing, State.mode);
		Assert.All(clones, c => Assert.True(c == null));
	}

	private static Dictionary<string, object> Settings(string data)
	{
		return (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(data, "settings")));
	}

	[Fact]
	public void MusicSwitchIsSavedWithTheSettings()
	{
		string data = App.NewDataFolder();
		App.Launch(typeof(PrintTests), nameof(MusicOff), data);
		App.Launch(typeof(PrintTests), nameof(MusicStaysOff), data);
	}

	public static void MusicOff(string data)
	{
		App.StartMain(data);
		MusicPlayer music = GameObject.FindWithTag(Tags.MANAGERS).GetComponent<MusicPlayer>();
		MusicButton button = Object.FindObjectOfType<MusicButton>();
		Assert.True(music.musicOn);
		Assert.Same(button.m_onIcon, button.GetComponent<UnityEngine.UI.Image>().sprite);
		Player.Press("MusicButton");
		Assert.False(music.musicOn);
		Assert.Equal(false, ((Dictionary<string, object>)Settings(data)["ui"])["musicOn"]);
	}

	public static void MusicStaysOff(string data)
	{
		App.Start(data);
		App.Frames(5);
		Assert.False(GameObject.FindWithTag(Tags.MANAGERS).GetComponent<MusicPlayer>().musicOn);
		MusicButton button = Object.FindObjectOfType<MusicButton>();
		Assert.Same(button.m_offIcon, button.GetComponent<UnityEngine.UI.Image>().sprite);
	}
}

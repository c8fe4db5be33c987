using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelretorData;
using UnityEngine;
using Xunit;

/// <summary>The print view, its settings and the music switch saved with them.</summary>
public class PrintTests
{
	internal const string Green = "PrintPaint_Default_AcidGreen";

	// A figure in two colours made earlier (a white torso and arm, a green head and arm), then the launches of the bodies
	private static void Figure(params string[] bodies)
	{
		Part torso = ModelFiles.FilePart(Kit.Torso, Vector3.zero, joints: new[] { 1, 2, 3, -1, -1 }), head = ModelFiles.FilePart(Kit.Head, new Vector3(0f, 0.9f, 0f), sockets: new[] { 0 });
		Part left = ModelFiles.FilePart(Kit.Arm, new Vector3(-1f, 0.45f, 0f), sockets: new[] { 0 }), right = ModelFiles.FilePart(Kit.Arm, new Vector3(1f, 0.45f, 0f), sockets: new[] { 0 });
		head.PaintMaterial = right.PaintMaterial = Green;
		string data = App.NewDataFolder();
		App.Launch(typeof(BuildTests), nameof(BuildTests.NewModel), data);
		var model = new Structure { Guid = File.ReadAllText(Path.Combine(data, "new-model")), Category = Structure.StructureCategory.CHARACTER, Parts = { torso, head, left, right } };
		File.WriteAllBytes(Path.Combine(data, "Models", model.Guid + ".bin"), ProtoLoader.serializeProtoObject(model));
		foreach (string body in bodies)
			App.Launch(typeof(PrintTests), body, data);
	}

	private static StateControl State { get { return GameObject.FindWithTag(Tags.MANAGERS).GetComponent<StateControl>(); } }

	// Starts the app with these settings (PlayerPrefs, key and value), opens the model from the selector and enters the
	// print view with the realize button; the help shown the first time is closed
	internal static RealizerPane EnterPrint(string data, params string[] prefs)
	{
		App.Start(data);
		Resources.Register("Materials/PrintPaint/Default/" + Green, new Material { name = Green, color = new Color(0.5f, 1f, 0.5f) });
		for (int i = 0; i + 1 < prefs.Length; i += 2)
			PlayerPrefs.SetString(prefs[i], prefs[i + 1]);
		App.Frames(40);
		BuildTests.Reopen(Object.FindObjectOfType<SelectorEntry>().Structure.Guid);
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

		// the model's height beside it: 1.8 units, 9 cm
		Assert.Equal("9.0 cm\n3.5 in", bot.GetComponentInChildren<TextMesh>().text);

		GameObject[] clones = bot.Parts.Select(p => p.buildPlateClone).ToArray();
		BuildTests.Tap(new Vector2(50f, 718f));
		App.Frames(90);
		Assert.Equal(Modes.modelEditing, State.mode);
		Assert.All(clones, c => Assert.True(c == null));
		Assert.Null(bot.GetComponentInChildren<TextMesh>());
	}

	[Fact]
	public void TappedPartsAllOrNoPartsAndSplitByColourLayThePlatesAgain()
	{
		Figure(nameof(IncludeExclude));
	}

	public static void IncludeExclude(string data)
	{
		RealizerPane realizer = EnterPrint(data);
		PartControl[] parts = BuildTests.Bot.Parts.ToArray();
		System.Func<PartControl, bool> home = p => Vector3.Distance(p.buildPlateClone.transform.position, p.transform.position) < 0.01f;
		// the green head and arm tapped out of the print: their copies fly back into the model, one plate is left;
		// without the head the green plate's shelf is lower, down to its arm
		System.Func<float> shelf = () => realizer.ferrisWheel.GetCarPosition(realizer.ferrisWheel.GetCars()[1], Time.time + 9f).y;
		float high = shelf();
		BuildTests.Tap(BuildTests.Screen(parts[1].transform.position));
		Assert.True(shelf() < high);
		BuildTests.Tap(BuildTests.Screen(parts[3].transform.position));
		App.Frames(60);
		Assert.Single(realizer.ferrisWheel.GetCars());
		Assert.Equal(new[] { false, true, false, true }, parts.Select(home));
		Assert.Equal(2, realizer.NumPlaced);

		BuildTests.Tap(new Vector2(240f, 50f)); // No parts: an empty plate, Make! greyed
		App.Frames(60);
		Assert.Equal(0, realizer.NumPlaced);
		Assert.Single(realizer.ferrisWheel.GetCars());
		Assert.All(parts, p => Assert.True(home(p)));
		Assert.Same(realizer.makeButtonGrayed, GameObject.Find("MakeButton").GetComponent<GUITexture>().texture);

		BuildTests.Tap(new Vector2(150f, 50f)); // All parts
		App.Frames(60);
		Assert.Equal(2, realizer.ferrisWheel.GetCars().Length);
		BuildTests.Tap(new Vector2(60f, 50f)); // Split by colour off: all on one plate
		App.Frames(60);
		Assert.False(realizer.splitByColor);
		Assert.Single(realizer.ferrisWheel.GetCars());
		Assert.All(parts, p => Assert.False(home(p)));
	}

	[Fact]
	public void EstimatesAddThePlacedPartsTimesAndWeightsAtThePrintSize()
	{
		Figure(nameof(Estimates));
	}

	public static void Estimates(string data)
	{
		// the kit's estimates (grams and hours.minutes on each part's Displacer): torso 4 g 0.30, head 2 g 0.15, arm 1 g 0.10
		RealizerPane realizer = EnterPrint(data);
		GUIText time = GameObject.Find("TimeText").GetComponent<GUIText>(), weight = GameObject.Find("WeightText").GetComponent<GUIText>();
		// 30 + 15 + 10 + 10 minutes and 8 g at full size; the part size 75 % takes 0.55 of the time, 0.45 of the weight
		Assert.Equal("0:35", time.text);
		Assert.Equal("4 g", weight.text);
		// the printer's time factor: a Replicator Mini takes 1.25 times as long
		BuildTests.Tap(new Vector2(840f, 50f));
		BuildTests.Tap(new Vector2(497f, 594f));
		BuildTests.Tap(new Vector2(497f, 504f));
		BuildTests.Tap(new Vector2(782f, 604f));
		App.Frames(30);
		Assert.Equal("0:44", time.text);
		Assert.Equal("4 g", weight.text);
		// the torso left out
		BuildTests.Tap(BuildTests.Screen(BuildTests.Bot.Parts[0].transform.position));
		App.Frames(30);
		Assert.Equal("0:24", time.text);
		Assert.Equal("2 g", weight.text);
	}

	// Text typed into the field last tapped
	private static void Type(string text)
	{
		Input.TypeText(text);
		App.Frames(1);
	}

	[Fact]
	public void PrintSettingsAreSavedAndReadBackAndBadValuesRefused()
	{
		Figure(nameof(ChangeSettings), nameof(SettingsReadBack));
	}

	public static void ChangeSettings(string data)
	{
		RealizerPane realizer = EnterPrint(data);
		SettingsPane settings = Object.FindObjectOfType<SettingsPane>();
		BuildTests.Tap(new Vector2(840f, 50f)); // Settings
		Assert.True(settings.open);
		BuildTests.Tap(new Vector2(317f, 594f)); // the printer maker: Ultimaker, its first model
		BuildTests.Tap(new Vector2(317f, 504f));
		Assert.Equal("Ultimaker 2", settings.PrinterType);
		App.Frames(30);
		Assert.Equal(new Vector2(223f, 223f), realizer.plateDimensions);
		BuildTests.Tap(new Vector2(317f, 594f)); // Other: a size of its own, in centimetres
		BuildTests.Tap(new Vector2(317f, 464f));
		BuildTests.Tap(new Vector2(472f, 524f));
		BuildTests.Tap(new Vector2(262f, 524f));
		Type("\b\b\b\b\b50"); // over 35 cm: refused
		App.Frames(10);
		Assert.Equal(new Vector2(223f, 223f), realizer.plateDimensions);
		Type("\b\b4");
		BuildTests.Tap(new Vector2(332f, 524f));
		Type("\b\b\b\b\b4");
		BuildTests.Tap(new Vector2(402f, 524f));
		Type("\b\b\b\b\b4");
		BuildTests.Tap(new Vector2(667f, 524f)); // the port: 0 refused, the default kept
		Type("\b\b\b\b\b0");
		Assert.Equal(2016, settings.fieldPort);
		Type("\b2017");
		BuildTests.Tap(new Vector2(667f, 594f)); // the output: Dropbox
		BuildTests.Tap(new Vector2(667f, 504f));
		BuildTests.Tap(new Vector2(782f, 604f)); // closed: saved
		Assert.False(settings.open);
		App.Frames(30);
		Assert.Equal(new Vector2(40f, 40f), realizer.plateDimensions);
		Assert.Equal("{\"maker\":\"Other\",\"type\":\"\",\"size\":[4,4,4],\"displayUnits\":\"cm\"}", MiniJSON.Json.Serialize(Settings(data)["printer"]));
		var outputs = (Dictionary<string, object>)Settings(data)["outputs"];
		Assert.Equal("dropbox", outputs["selected"]);
		Assert.Equal(2017L, ((Dictionary<string, object>)outputs["localweb"])["port"]);
	}

	// The next start: the settings as saved; 4 cm plates hold all but the torso, which gets a red plate of its own
	public static void SettingsReadBack(string data)
	{
		RealizerPane realizer = EnterPrint(data);
		SettingsPane settings = Object.FindObjectOfType<SettingsPane>();
		Assert.Equal(new object[] { "Other", new Vector3(4f, 4f, 4f), 0, SettingsPane.OUTPUT_DROPBOX, 2017 },
			new object[] { settings.PrinterMaker, settings.PrinterSize, settings.units, settings.OutputType, settings.fieldPort });
		GameObject[] plates = realizer.ferrisWheel.GetCars();
		Assert.Equal(3, plates.Length);
		Assert.Equal(new[] { realizer.failPlateColor, realizer.plateMaterial.color, realizer.plateMaterial.color }, plates.Select(p => realizer.ferrisWheel.GetCarFader(p).color));
		Assert.True(Vector3.Distance(plates[0].transform.position, BuildTests.Bot.Parts[0].buildPlateClone.transform.position) < 1f);
	}

	[Fact]
	public void ChangingUnitsWithASizeLeftEmptyStillConvertsTheOtherSizes()
	{
		Figure(nameof(UnitsWithAnEmptySize));
	}

	// Other in centimetres: 20 and 30 cm typed, the width emptied, inches chosen and the width typed as 4 in
	public static void UnitsWithAnEmptySize(string data)
	{
		EnterPrint(data);
		SettingsPane settings = Object.FindObjectOfType<SettingsPane>();
		BuildTests.Tap(new Vector2(840f, 50f)); // Settings
		BuildTests.Tap(new Vector2(317f, 594f)); // Other, in centimetres
		BuildTests.Tap(new Vector2(317f, 464f));
		BuildTests.Tap(new Vector2(472f, 524f));
		BuildTests.Tap(new Vector2(332f, 524f));
		Type("\b\b\b\b\b20");
		BuildTests.Tap(new Vector2(402f, 524f));
		Type("\b\b\b\b\b30");
		BuildTests.Tap(new Vector2(262f, 524f));
		Type("\b\b\b\b\b");
		BuildTests.Tap(new Vector2(542f, 524f)); // inches
		BuildTests.Tap(new Vector2(262f, 524f));
		Type("4");
		BuildTests.Tap(new Vector2(782f, 604f)); // closed: saved
		Assert.Equal(1, settings.units);
		Assert.True(Vector3.Distance(new Vector3(10.16f, 20f, 30f), settings.PrinterSize) < 0.01f, settings.PrinterSize.ToString());
	}

	// A request of the app's web server answered while the app runs its frames
	private static T Fetch<T>(System.Threading.Tasks.Task<T> request)
	{
		for (int i = 0; i < 2000 && !request.IsCompleted; i++)
		{
			App.Frames(1);
			System.Threading.Thread.Sleep(2);
		}
		return request.Result;
	}

	[Fact]
	public void MakeServesThePlatesZipsOfStlAndManifestOnThisMachineUntilCancelled()
	{
		Figure(nameof(MakeLocalWeb));
	}

	public static void MakeLocalWeb(string data)
	{
		EnterPrint(data);
		PlayerPrefs.SetString(TPNetUtils.LOCAL_IP_KEY, "127.0.0.1");
		BuildTests.Tap(new Vector2(60f, 50f)); // not split by colour: one plate
		BuildTests.Tap(new Vector2(940f, 50f)); // Make!
		Assert.EndsWith(" http://127.0.0.1:2016", GameObject.Find("URLText").GetComponent<GUIText>().text);
		using (var http = new System.Net.Http.HttpClient { Timeout = System.TimeSpan.FromSeconds(10) })
		{
			string page = Fetch(http.GetStringAsync("http://127.0.0.1:2016/"));
			string plate = System.Text.RegularExpressions.Regex.Match(page, "<a href=\"(ThingMaker_Design_[0-9_]+_S-75.zip)\">").Groups[1].Value;
			Assert.Contains("(4 part/s)", page);
			var zip = new System.IO.Compression.ZipArchive(new MemoryStream(Fetch(http.GetByteArrayAsync("http://127.0.0.1:2016/" + plate))));
			string[] stl = { "Torso_White.stl", "Head_MintGreen.stl", "Arm_1_White.stl", "Arm_2_MintGreen.stl" };
			Assert.Equal(new[] { "manifest.json" }.Concat(stl), zip.Entries.Select(e => e.FullName));
			var manifest = (Dictionary<string, object>)MiniJSON.Json.Deserialize(new StreamReader(zip.GetEntry("manifest.json").Open()).ReadToEnd());
			Assert.Equal(stl, ((Dictionary<string, object>)manifest["objects"]).Keys);
			// binary STL: 80 bytes of header, the triangle count, 50 bytes a triangle; the torso at 75 % in millimetres
			var torso = new BinaryReader(new MemoryStream(new BinaryReader(zip.GetEntry(stl[0]).Open()).ReadBytes(1000)));
			torso.ReadBytes(80);
			Assert.Equal(12u, torso.ReadUInt32());
			var corners = Enumerable.Range(0, 12).SelectMany(t => { torso.ReadBytes(12); var v = Enumerable.Range(0, 3).Select(k => new Vector3(torso.ReadSingle(), torso.ReadSingle(), torso.ReadSingle())).ToArray(); torso.ReadInt16(); return v; }).ToArray();
			Assert.Equal(new Vector3(37.5f, 45f, 22.5f), corners.Aggregate(Vector3.Max) - corners.Aggregate(Vector3.Min));

			BuildTests.Tap(new Vector2(512f, 294f)); // Cancel: the server stops
			Assert.ThrowsAny<System.Exception>(() => Fetch(http.GetStringAsync("http://127.0.0.1:2016/")));
		}
	}

	[Fact]
	public void SpruesForEachPaintFollowTheirSlidersAndPrintToZips()
	{
		Figure(nameof(Sprues));
	}

	public static void Sprues(string data)
	{
		RealizerPane realizer = EnterPrint(data);
		Player.Press("SprueToggle");
		App.Frames(5);
		// a sprue for each paint, holding copies of its parts; the model and the wheel hidden; a slider for each setting
		MeshFilter[] sprues = Object.FindObjectsOfType<Telretor.SpruePart>().Select(p => p.GetComponent<MeshFilter>()).ToArray();
		Assert.Equal(new[] { Kit.Paint, Green }, sprues.Select(p => p.GetComponent<MeshRenderer>().sharedMaterial.name));
		Assert.False(realizer.ferrisWheel.gameObject.activeSelf || BuildTests.Bot.Parts[0].gameObject.activeSelf);
		Assert.Equal("Radius", GameObject.Find("SprueLabel0").GetComponent<UnityEngine.UI.Text>().text);
		UnityEngine.UI.Slider radius = GameObject.Find("SprueSlider0").GetComponent<UnityEngine.UI.Slider>();
		Assert.Equal(5f, radius.value);
		Vector3[] thin = sprues.Select(p => p.sharedMesh.bounds.size).ToArray();
		radius.value = 8f;
		App.Frames(2);
		Assert.All(sprues.Select((p, i) => p.sharedMesh.bounds.size.z > thin[i].z), Assert.True);

		// Print sprues: a zip of binary STL for each sprue, its parts and the sprue itself, in the app's folder
		Player.Press("PrintSprues");
		for (int i = 0; i < 500 && Directory.GetFiles(data, "*.zip").Length < 2; i++)
		{
			App.Frames(1);
			System.Threading.Thread.Sleep(2);
		}
		App.Frames(5);
		string[] zips = Directory.GetFiles(data, "*.zip").Select(Path.GetFileName).OrderBy(f => f).ToArray();
		Assert.Matches("^ThingMaker_Design_[0-9_]+_01_S-75_White.zip$", zips[0]);
		Assert.EndsWith("_02_S-75_MintGreen.zip", zips[1]);
		foreach (string zip in zips)
		{
			var entries = new System.IO.Compression.ZipArchive(File.OpenRead(Path.Combine(data, zip))).Entries;
			Assert.Equal(new[] { "0.stl", "1.stl", "sprue.stl" }, entries.Select(e => e.FullName));
			Assert.All(entries, e => Assert.Equal(84 + 50 * new BinaryReader(e.Open()).ReadBytes(84).Skip(80).Select((b, k) => b << (8 * k)).Sum(), e.Length));
		}
		Assert.True(realizer.ferrisWheel.gameObject.activeSelf);
	}

	[Fact]
	public void TheShorterColumnOfASprueIsSpreadEvenlyTowardsTheTallerOnesTop()
	{
		App.Launch(typeof(PrintTests), nameof(SprueColumns), App.NewDataFolder());
	}

	public static void SprueColumns(string data)
	{
		// the universal figure from the gallery of a first start, printed on a sprue: three parts on each side
		App.StartMain(data);
		App.Frames(50);
		BuildTests.Tap(new Vector2(512f, 244f));
		App.Frames(90);
		BuildTests.Tap(new Vector2(548f, 42f));
		App.Frames(50);
		Player.Press("ClosePrintHelp");
		Player.Press("SprueToggle");
		App.Frames(5);
		Transform sprue = Object.FindObjectOfType<Telretor.SpruePart>().transform;
		Bounds[][] columns = Enumerable.Range(0, sprue.childCount).Select(i => sprue.GetChild(i).GetComponentInChildren<MeshRenderer>())
			.GroupBy(r => r.transform.position.x < 0f, r => r.bounds).Select(c => c.OrderBy(b => b.min.y).ToArray())
			.OrderBy(c => c.Last().max.y).ToArray();
		float[][] gaps = columns.Select(c => c.Skip(1).Select((b, i) => b.min.y - c[i].max.y).ToArray()).ToArray();
		Assert.Equal(new[] { 3, 3 }, columns.Select(c => c.Length));
		Assert.Equal(gaps[0][0], gaps[0][1], 4);
		Assert.True(gaps[0][0] > gaps[1].Max() + 0.01f);
	}

	[Fact]
	public void BoundsTurnedForTheSprueOrderHoldJustTheirCorners()
	{
		Bounds turned = Telretor.ObjExtensions.TransformedBy(new Bounds(new Vector3(2f, 2f, 2f), new Vector3(2f, 2f, 2f)), Matrix4x4.identity);
		Assert.Equal(new[] { Vector3.one, new Vector3(3f, 3f, 3f) }, new[] { turned.min, turned.max });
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
		// a song list left unassigned: no song plays, and the frames after the pause go on without an error
		music.songs = new AudioClip[2];
		App.Frames((int)(3f * music.songPause / Engine.DeltaTime));
		Assert.DoesNotContain(Debug.Lines, line => line.StartsWith("[Error]"));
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

/*
 * Plays a person through saving and loading: first runs on empty and legacy folders, the gallery,
 * new, opened, duplicated and deleted models, undo and redo, and the scene. Each test checks what
 * the screen shows against the files it reads back: Models/<guid>.bin, the localstate.bin index,
 * Scenes/scene_<guid>.bin and the SelectorPositions order. Tests that span two starts launch twice
 * on one folder. The private helpers at the end start the app past the terms, find the manager
 * components and the gallery's focused entry, and feed touches one frame at a time.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TelretorData;
using UnityEngine;
using Xunit;

/// <summary>Models and scenes saved and loaded, undo and redo, and the home gallery, as a person uses them from the start.</summary>
public class PersistenceTests
{
	// A part as the legacy model files hold it: name %N, height %Y, joints %J, sockets %S, displacer data %D
	private const string LegacyPart = "{\"isBlueprint\":false,\"order\":0,\"partName\":\"%N\",\"positionX\":0,\"positionY\":%Y,\"positionZ\":0,\"rotationX\":0,\"rotationY\":0,"
		+ "\"rotationZ\":0,\"rotationW\":1,\"paintMaterial\":\"" + Kit.Paint + "\",\"jointConnectedParts\":[%J],\"socketConnectedParts\":[%S],\"displacerData\":{%D}}";

	[Fact]
	public void FirstRunWritesTheDefaultModelsAndMigratesTheLegacyState()
	{
		// A fresh folder checks the defaults; a second folder is filled with legacy files before
		// the launch.
		App.Launch(typeof(PersistenceTests), nameof(FirstRun), App.NewDataFolder());
		string data = App.NewDataFolder();
		Directory.CreateDirectory(data);
		// "universal" is a kit name and "cr1" a model file; LastStructure 1 points at "cr1", the
		// list's second entry.
		File.WriteAllText(Path.Combine(data, "localstate"), "{\"Structures\":[\"universal\",\"cr1\"],\"LastStructure\":1}");
		// One displacer layer of 1 row by 2 columns, whose tile ids 7,8, xs 1,2 and ys 3,4 Legacy
		// finds again in the migrated part.
		string layer = "\"layers\":[{\"blendFunc\":0,\"blendParam1\":0,\"blendParam2\":0,\"blendParam3\":0,\"blendImages\":false,\"blendWeights\":false,"
			+ "\"tileRows\":1,\"tileColumns\":2,\"weights\":[],\"tileKits\":[0,0],\"tileIDs\":[7,8],\"tileXs\":[1,2],\"tileYs\":[3,4]}]";
		// The torso's first joint holds part 1, the head, and the head's socket holds part 0;
		// skyIndex 2 becomes the model's SkyIndex.
		File.WriteAllText(Path.Combine(data, "cr1"), "{\"Other\":{\"skyIndex\":2},\"Structure\":["
			+ LegacyPart.Replace("%N", Kit.Torso).Replace("%Y", "0").Replace("%J", "1,-1,-1,-1,-1").Replace("%S", "").Replace("%D", layer) + ","
			+ LegacyPart.Replace("%N", Kit.Head).Replace("%Y", "0.9").Replace("%J", "").Replace("%S", "0").Replace("%D", "") + "]}");
		App.Launch(typeof(PersistenceTests), nameof(Legacy), data);
	}

	public static void FirstRun(string data)
	{
		Start(data);
		var order = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(data, "SelectorPositions")));
		// MiniJSON reads the integer positions as long; sorted by them, the guids come in the
		// gallery's order.
		string[] guids = order.OrderBy(e => (long)e.Value).Select(e => e.Key).ToArray();
		// Sorted on both sides, since the folder listing need not follow the gallery order.
		Assert.Equal(guids.OrderBy(g => g), Directory.GetFiles(Path.Combine(data, "Models")).Select(Path.GetFileNameWithoutExtension).OrderBy(g => g));
		Assert.Equal(guids.OrderBy(g => g), Index().OrderBy(g => g));
		Assert.Equal(new[] { Structure.StructureCategory.Character, Structure.StructureCategory.Jewelry }, guids.Select(g => Model(g).Category));
		// Every default model has more than three parts and all of them built, none a blueprint
		// ghost.
		Assert.All(guids.Select(Model), m => Assert.True(m.Parts.Count > 3 && m.Type == Structure.StructureType.MODEL && m.Parts.All(p => !p.IsBlueprint)));
	}

	public static void Legacy(string data)
	{
		Start(data);
		// The legacy state is moved aside to localstate.bak, not left in place.
		Assert.False(File.Exists(Path.Combine(data, "localstate")));
		Assert.True(File.Exists(Path.Combine(data, "localstate.bak")));
		SelectorState state = ProtoLoader.loadObjectFromPath<SelectorState>("localstate.bin");
		// Only the kit name stays among the kits; "cr1" becomes the single model.
		Assert.Equal(new[] { "universal" }, state.KitNames);
		Structure model = Model(Assert.Single(state.ModelGuids));
		// LastStructure 1 is carried over as the last used model.
		Assert.Equal(state.LastUsedModelGuid, model.Guid);
		Assert.Equal(new[] { Kit.Torso, Kit.Head }, model.Parts.Select(p => p.PartName));
		Assert.Equal(new[] { 1, -1, -1, -1, -1 }, model.Parts[0].JointConnectedParts);
		Assert.Equal(0.9f, model.Parts[1].Position.Y);
		DisplacerLayer textured = Assert.Single(model.Parts[0].DisplacerData);
		Assert.Equal(new[] { 7, 8 }, textured.TileIDs);
		Assert.Equal(new[] { 1, 2 }, textured.TileXs);
		Assert.Equal(new[] { 3, 4 }, textured.TileYs);
		Assert.Equal(2, model.SkyIndex);
	}

	[Fact]
	public void LegacyMigrationSkipsMissingAndEmptyModelsAndReadsRotationsWhateverTheCulture()
	{
		string data = App.NewDataFolder();
		Directory.CreateDirectory(data);
		File.WriteAllText(Path.Combine(data, "localstate"), "{\"Structures\":[\"universal\",\"cr1\",\"cr2\",\"cr3\"],\"LastStructure\":1}");
		// The rotation is written with dot decimals, and cr2 is empty while cr3 has no file at
		// all.
		File.WriteAllText(Path.Combine(data, "cr1"), "{\"Other\":{\"environmentRotations\":[\"(0.0, 0.7, 0.0, 0.7)\"]},\"Structure\":["
			+ LegacyPart.Replace("%N", Kit.Torso).Replace("%Y", "0").Replace("%J", "").Replace("%S", "").Replace("%D", "") + "]}");
		File.WriteAllText(Path.Combine(data, "cr2"), "");
		App.Launch(typeof(PersistenceTests), nameof(LegacyUnderCommaDecimals), data);
	}

	public static void LegacyUnderCommaDecimals(string data)
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// German culture writes decimals with a comma, so the "0.7" in cr1 must still read as 0.7
		// under it.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Start(data);
			Assert.False(File.Exists(Path.Combine(data, "localstate")));
			Assert.True(File.Exists(Path.Combine(data, "localstate.bak")));
			Structure model = Model(ProtoLoader.loadObjectFromPath<SelectorState>("localstate.bin").LastUsedModelGuid);
			Assert.Equal(Kit.Torso, Assert.Single(model.Parts).PartName);
			Assert.Equal(0.7f, Assert.Single(model.EnvironmentRotations).Y);
		}
		finally
		{
			// The culture is restored even when an assertion throws, so later code in the process
			// reads numbers as before.
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void GalleryListsTheModelsInTheirSavedOrderScrollsSnapsAndSwitchesTabs()
	{
		App.Launch(typeof(PersistenceTests), nameof(Gallery), App.NewDataFolder());
	}

	public static void Gallery(string data)
	{
		Start(data);
		var order = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(data, "SelectorPositions")));
		Assert.Equal(order.OrderBy(e => (long)e.Value).Select(e => e.Key), Entries().Select(e => e.Structure.Guid));
		// each default model shows its parts, the kit's prefabs
		Assert.All(Entries(), e => Assert.Equal(Model(e.Structure.Guid).Parts.Select(p => p.PartName), e.Model.GetComponentsInChildren<PartControl>().Select(p => p.PartID)));
		Assert.Same(Entries()[0], Focus());

		// A 60 pixel drag held 10 frames: the table follows the finger, and after the 40 frames it
		// settles back on the first entry.
		Drag(new Vector2(700, 300), new Vector2(640, 300), 10);
		Assert.InRange(OnScreen(Entries()[0]).x, 400, 450);
		App.Frames(40);
		Assert.Same(Entries()[0], Focus());
		// A 150 pixel drag let go at once moves the focus to the next entry.
		Drag(new Vector2(700, 300), new Vector2(550, 300), 0);
		App.Frames(40);
		Assert.Same(Entries()[1], Focus());
		// a tap on the model beside brings it forward, not yet open
		TapModel(Entries()[0]);
		Assert.Same(Entries()[0], Focus());
		Assert.Equal(Modes.selectorView, Mode);

		Player.Press("BlueprintGalleryTab");
		App.Frames(5);
		// The blueprint tab lists blueprint 14 for characters and 11 once the jewellery category
		// is chosen.
		Assert.Equal(new[] { 14 }, Entries().Select(e => e.Structure.blueprintID));
		Player.Press("JewelleryCategory");
		App.Frames(5);
		Assert.Equal(new[] { 11 }, Entries().Select(e => e.Structure.blueprintID));
		Player.Press("UserGalleryTab");
		App.Frames(5);
		// The user tab counts only entries with a guid, the two default models.
		Assert.Equal(2, Entries().Count(e => !string.IsNullOrEmpty(e.Structure.Guid)));
	}

	[Fact]
	public void AGalleryOrderFileCutShortStillListsTheModelsOnTheNextStart()
	{
		string data = App.NewDataFolder();
		App.Launch(typeof(PersistenceTests), nameof(FirstRun), data);
		// The order file is cut off inside its JSON, so it cannot be read on the next start.
		File.WriteAllText(Path.Combine(data, "SelectorPositions"), "{\"");
		App.Launch(typeof(PersistenceTests), nameof(GalleryWithoutOrder), data);
	}

	public static void GalleryWithoutOrder(string data)
	{
		Start(data);
		// Sorted on both sides, since no saved order is left to compare against.
		Assert.Equal(Index().OrderBy(g => g), Entries().Select(e => e.Structure.Guid).OrderBy(g => g));
		Assert.Same(Entries()[0], Focus());
		Drag(new Vector2(700, 300), new Vector2(550, 300), 0);
		App.Frames(40);
		Assert.Same(Entries()[1], Focus());
	}

	[Fact]
	public void NewCharacterAndJewelleryAreWrittenIndexedAndOpened()
	{
		App.Launch(typeof(PersistenceTests), nameof(NewModels), App.NewDataFolder());
	}

	public static void NewModels(string data)
	{
		Start(data);
		// Escape after each model returns to the selector before the next is made.
		foreach (var category in new[] { Structure.StructureCategory.Character, Structure.StructureCategory.Jewelry })
		{
			Player.Press("AddNewTab");
			Player.Press(category == Structure.StructureCategory.Character ? "NewCharacter" : "NewJewelry");
			App.Frames(40);
			BotControl bot = Managers<ModelPersistence>().activeBotControl;
			Structure model = Model(bot.ModelID);
			// A new model is written empty and indexed as soon as it opens.
			Assert.Empty(model.Parts);
			Assert.Equal(category, model.Category);
			Assert.Contains(model.Guid, Index());
			Assert.Equal(Modes.modelEditing, Mode);
			Assert.True(bot.IsEmpty && bot.gameObject.activeInHierarchy);
			Input.PressKey(KeyCode.Escape);
			App.Frames(60);
		}
	}

	[Fact]
	public void TappingAModelOpensItAndABlueprintStartsAConstruction()
	{
		App.Launch(typeof(PersistenceTests), nameof(Open), App.NewDataFolder());
	}

	public static void Open(string data)
	{
		Start(data);
		Structure model = Model(Focus().Structure.Guid);
		TapModel(Focus());
		BotControl bot = Managers<ModelPersistence>().activeBotControl;
		Assert.Equal(Modes.modelEditing, Mode);
		Assert.Equal(model.Guid, bot.ModelID);
		Assert.Equal(model.Parts.Select(p => p.PartName), bot.Parts.Select(p => p.PartID));
		Assert.All(bot.Parts, p => Assert.True(p.transform.IsChildOf(bot.transform)));
		// Opening a model removes every gallery entry.
		Assert.Empty(Object.FindObjectsOfType<SelectorEntry>());

		Input.PressKey(KeyCode.Escape);
		App.Frames(60);
		Player.Press("BlueprintGalleryTab");
		App.Frames(20);
		TapModel(Focus());
		bot = Managers<ModelPersistence>().activeBotControl;
		Assert.Equal(Modes.constructionView, Mode);
		Assert.True(bot.InConstruction);
		// The blueprint starts a new user model beside the two defaults, with blueprint 14.
		Assert.Equal(3, Index().Count);
		Assert.Contains(bot.ModelID, Index());
		Assert.Equal(14, Model(bot.ModelID).blueprintID);
		Assert.All(bot.Parts, p => Assert.True(p.blueprint));

		// the kit's torso pulled from the part drawer onto the first step's ghost is built, and the next step shows
		PartControl torso = bot.Parts[0];
		Assert.Equal(0, bot.currentStep);
		// The first item of the part drawer's third level is dragged onto the torso ghost and held
		// 5 frames there.
		Drag(Managers<GUIController>().partDrawer.levels[2].GetItems()[0].GetRect().center, OnScreen(torso), 5);
		App.Frames(10);
		Assert.Equal(1, bot.currentStep);
		Assert.False(torso.blueprint);
		Assert.True(bot.Parts[1].gameObject.activeSelf && bot.Parts[1].blueprint);
		// The file marks the first part built and the second still a ghost.
		Assert.Equal(new[] { false, true }, Model(bot.ModelID).Parts.Take(2).Select(p => p.IsBlueprint));
	}

	[Fact]
	public void AnEditIsSavedAndUndoAndRedoRewriteTheModelThroughTheHistory()
	{
		App.Launch(typeof(PersistenceTests), nameof(UndoRedo), App.NewDataFolder());
	}

	public static void UndoRedo(string data)
	{
		Start(data);
		TapModel(Focus());
		ModelPersistence persistence = Managers<ModelPersistence>();
		string guid = persistence.activeBotControl.ModelID;
		Vector2 head = Camera.main.WorldToScreenPoint(persistence.activeBotControl.Parts[1].transform.position);
		// The head is dragged 250 pixels left and 150 up, off the model, and the file marks it
		// floating.
		Drag(head, head + new Vector2(-250f, 150f), 5);
		Assert.True(Model(guid).Parts.Single(p => p.PartName == Kit.Head).Floating);

		Tap(new Vector2(404f, 42f)); // undo
		App.Frames(10);
		Assert.DoesNotContain(Model(guid).Parts, p => p.Floating);
		Assert.Empty(persistence.activeBotControl.FloatingParts);
		// Undo puts the head back, so the model has its 6 parts and none floating.
		Assert.Equal(6, persistence.activeBotControl.Parts.Count);
		Tap(new Vector2(476f, 42f)); // redo
		App.Frames(10);
		Assert.True(Model(guid).Parts.Single(p => p.PartName == Kit.Head).Floating);
		Assert.Equal(Kit.Head, persistence.activeBotControl.FloatingParts.Single().PartID);
	}

	[Fact]
	public void DuplicateAndDeleteFollowTheFilesAndTheIndex()
	{
		App.Launch(typeof(PersistenceTests), nameof(DuplicateAndDelete), App.NewDataFolder());
	}

	public static void DuplicateAndDelete(string data)
	{
		Start(data);
		SelectorEntry source = Focus();
		TapButton(source, "DuplicateButton");
		// The copy comes first in the entries' order.
		SelectorEntry copy = Entries()[0];
		Assert.NotSame(source, copy);
		Assert.Equal(3, Index().Count);
		Assert.Equal(Model(source.Structure.Guid).Parts.Select(p => p.PartName), Model(copy.Structure.Guid).Parts.Select(p => p.PartName));

		// With the second alert answer the delete is not carried out, and the three entries stay.
		NativeUtil.AlertAnswer = NativeUtilListeners.OnAlertStatus.ONALERT2;
		TapButton(Focus(), "DeleteButton");
		Assert.Equal(3, Entries().Length);
		// The first answer confirms it: entry, index guid and file are all gone.
		NativeUtil.AlertAnswer = NativeUtilListeners.OnAlertStatus.ONALERT1;
		string deleted = Focus().Structure.Guid;
		TapButton(Focus(), "DeleteButton");
		Assert.Equal(2, Entries().Length);
		Assert.DoesNotContain(deleted, Index());
		Assert.False(File.Exists(Path.Combine(data, "Models", deleted + ".bin")));
		Assert.Equal(2, Directory.GetFiles(Path.Combine(data, "Models")).Length);
	}

	[Fact]
	public void TheSceneIsSavedAndRestoredOnTheNextStart()
	{
		string data = App.NewDataFolder();
		App.Launch(typeof(PersistenceTests), nameof(SceneEdited), data);
		App.Launch(typeof(PersistenceTests), nameof(SceneRestored), data);
	}

	public static void SceneEdited(string data)
	{
		Start(data);
		TapModel(Focus());
		Tap(new Vector2(620f, 42f)); // the scene-mode button
		App.Frames(40);
		// in the environment drawer: the ocean ground, then the backgrounds and the planet among them, the skies and the red one
		foreach (string icon in new[] { "ocean", "bg", "planet", "sky", "red" })
			TapIcon(icon);
		// the prop drawer opened from its corner, its block pulled out onto the floor
		Tap(new Vector2(5f, 5f));
		App.Frames(10);
		Drag(Managers<GUIController>().propDrawer.levels[1].GetItems()[0].GetRect().center, new Vector2(500f, 250f), 0);
		App.Frames(10);
		TelretorData.Scene scene = ProtoLoader.loadObjectFromPath<TelretorData.Scene>("Scenes/scene_" + Managers<ModelPersistence>().activeBotControl.ModelID + ".bin");
		// Ground 1 is the ocean, and the backgrounds are a bit mask with bit 1 for the planet; red
		// is sky 3.
		Assert.Equal(new[] { 1, 1 << 1, 3 }, new[] { scene.ForegroundIndex, scene.BackgroundIndex, scene.SkyIndex });
		Assert.Equal(32, scene.EnvironmentPositions.Count);
		Assert.Equal("Props/Block", Assert.Single(scene.Props).ResourceLocation);
	}

	public static void SceneRestored(string data)
	{
		Start(data);
		TapModel(Focus());
		BotControl bot = Managers<ModelPersistence>().activeBotControl;
		TelretorData.Scene scene = ProtoLoader.loadObjectFromPath<TelretorData.Scene>("Scenes/scene_" + bot.ModelID + ".bin");
		GameObject grid = GameObject.FindWithTag(Tags.GRID_CUBE);
		EnvironmentTransition environment = grid.GetComponent<EnvironmentTransition>();
		Assert.True(bot.ActiveForeground == 1 && environment.activeForeground == 1);
		// The bit mask comes back both in the model and in the grid's background swapper.
		Assert.True(bot.ActiveBackground == 1 << 1 && environment.backgroundSwapper.objectActive == 1 << 1);
		Assert.True(bot.ActiveSky == 3 && environment.activeSky == 3);
		Assert.Equal(32, bot.ActiveBackgroundPositions.Length);
		Assert.Equal(scene.rootPosition.Y, grid.transform.Find("RootReference").localPosition.y);
		PropControl prop = Assert.Single(bot.props);
		Assert.Equal("Props/Block", prop.m_resourcePath);
		// A prop sits in a holder object, and the holder hangs under the grid.
		Assert.Same(grid.transform, prop.transform.parent.parent);
		// The holder's local position is the one saved.
		Assert.Equal(new Vector3(scene.Props[0].Position.X, scene.Props[0].Position.Y, scene.Props[0].Position.Z), prop.transform.parent.localPosition);
	}

	[Fact]
	public void ASceneEditIsUndoneToTheGroundShownBeforeAndRedone()
	{
		App.Launch(typeof(PersistenceTests), nameof(SceneUndo), App.NewDataFolder());
	}

	public static void SceneUndo(string data)
	{
		Start(data);
		TapModel(Focus());
		BotControl bot = Managers<ModelPersistence>().activeBotControl;
		Tap(new Vector2(620f, 42f)); // the scene-mode button
		App.Frames(40);
		int ground = bot.ActiveForeground;
		// The start's ground is not the ocean, so undoing the ocean has a ground to go back to.
		Assert.NotEqual(1, ground);
		TapIcon("ocean");
		Assert.Equal(1, bot.ActiveForeground);
		Tap(new Vector2(404f, 42f)); // undo
		App.Frames(10);
		Assert.Equal(ground, bot.ActiveForeground);
		// Undo rewrites the scene file too, not just the view.
		Assert.Equal(ground, ProtoLoader.loadObjectFromPath<TelretorData.Scene>("Scenes/scene_" + bot.ModelID + ".bin").ForegroundIndex);
		Tap(new Vector2(476f, 42f)); // redo
		App.Frames(10);
		Assert.Equal(1, bot.ActiveForeground);
	}

	[Fact]
	public void BackToTheGalleryDropsEmptyCreationsAndComesBackOnTheModel()
	{
		App.Launch(typeof(PersistenceTests), nameof(Back), App.NewDataFolder());
	}

	public static void Back(string data)
	{
		Start(data);
		// The focus moves to the second entry first, so coming back must land on it rather than on
		// the first.
		Drag(new Vector2(700, 300), new Vector2(550, 300), 0);
		App.Frames(40);
		string guid = Focus().Structure.Guid;
		TapModel(Focus());
		Input.PressKey(KeyCode.Escape);
		App.Frames(60);
		Assert.Equal(Modes.selectorView, Mode);
		Assert.Equal(guid, Focus().Structure.Guid);

		Player.Press("AddNewTab");
		Player.Press("NewCharacter");
		App.Frames(40);
		string empty = Managers<ModelPersistence>().activeBotControl.ModelID;
		Input.PressKey(KeyCode.Escape);
		App.Frames(60);
		// The empty new model is dropped on the way back: no file, no index entry, and still two
		// entries.
		Assert.False(File.Exists(Path.Combine(data, "Models", empty + ".bin")));
		Assert.DoesNotContain(empty, Index());
		Assert.Equal(2, Entries().Length);

		// a construction left unbuilt: back on its blueprint, and gone from the user's gallery
		Player.Press("BlueprintGalleryTab");
		App.Frames(20);
		TapModel(Focus());
		string unbuilt = Managers<ModelPersistence>().activeBotControl.ModelID;
		Input.PressKey(KeyCode.Escape);
		App.Frames(60);
		// Escape from the unbuilt construction returns to the blueprint gallery on blueprint 14.
		Assert.Equal(14, Focus().Structure.blueprintID);
		Player.Press("UserGalleryTab");
		App.Frames(5);
		// The construction's file is deleted, and the user gallery keeps its two models.
		Assert.False(File.Exists(Path.Combine(data, "Models", unbuilt + ".bin")));
		Assert.Equal(2, Entries().Length);
	}

	// The start with the kit's part prefabs; the terms accepted
	private static void Start(string data)
	{
		App.Start(data);
		App.Frames(2);
		Player.Press("Accept");
		// Two frames bring up the terms, and 30 more after Accept bring up the main scene.
		App.Frames(30);
	}

	private static T Managers<T>() where T : Component
	{
		// Every manager component lives on the one object tagged MANAGERS.
		return GameObject.FindWithTag(Tags.MANAGERS).GetComponent<T>();
	}

	private static Modes Mode
	{
		get { return Managers<StateControl>().mode; }
	}

	private static Structure Model(string guid)
	{
		return ProtoLoader.loadObjectFromPath<Structure>("Models/" + guid + ".bin");
	}

	private static List<string> Index()
	{
		// The guid index the selector state holds, read from localstate.bin.
		return ProtoLoader.loadObjectFromPath<SelectorState>("localstate.bin").ModelGuids;
	}

	// The gallery's entries in their order on the table, and the one in front of the camera
	private static SelectorEntry[] Entries()
	{
		// Ordered by their Index, which follows the table, not the order of the scene's objects.
		return Object.FindObjectsOfType<SelectorEntry>().OrderBy(e => e.Index).ToArray();
	}

	private static SelectorEntry Focus()
	{
		// The entry whose centre is within a pixel of the screen's middle; Single throws unless
		// exactly one matches, so callers wait for the table to settle first.
		return Entries().Single(e => Mathf.Abs(OnScreen(e).x - Screen.width / 2) < 1f);
	}

	private static Vector3 OnScreen(Component c)
	{
		return Camera.main.WorldToScreenPoint(c.transform.position);
	}

	private static void TapModel(SelectorEntry entry)
	{
		// The centre of the model's first renderer's bounds, so the tap lands on the model itself.
		Tap(Camera.main.WorldToScreenPoint(entry.Model.GetComponentInChildren<Renderer>().bounds.center));
		App.Frames(40);
	}

	// A drawer's icon, by the name of its texture
	private static void TapIcon(string icon)
	{
		// Icons are matched by the prefix before "_" in their texture's name, and Single needs
		// that prefix unique among the icons shown.
		Tap(Object.FindObjectsOfType<GUITexture>().Single(g => g.name == "icon" && g.texture.name.StartsWith(icon + "_")).pixelInset.center);
		App.Frames(30);
	}

	private static void TapButton(SelectorEntry entry, string button)
	{
		Tap(OnScreen(entry.SelectionIndicator.transform.Find(button)));
		App.Frames(20);
	}

	// A finger down at a screen point and lifted in the next frame
	private static void Tap(Vector2 at)
	{
		var touch = new Touch { fingerId = 1, position = at, phase = TouchPhase.Began };
		// Began is shown for one frame and Ended for the next, so each phase reaches one update.
		Input.SetTouches(touch);
		App.Frames(1);
		touch.phase = TouchPhase.Ended;
		Input.SetTouches(touch);
		App.Frames(1);
		// Cleared so that later frames see no touch.
		Input.SetTouches();
	}

	// A finger drawn from one point to another over ten frames, held there some frames, then lifted
	private static void Drag(Vector2 from, Vector2 to, int hold)
	{
		var touch = new Touch { fingerId = 1, position = from, phase = TouchPhase.Began };
		Input.SetTouches(touch);
		App.Frames(1);
		for (int i = 1; i <= 10; i++)
		{
			touch.phase = TouchPhase.Moved;
			// Each step moves a tenth of the way, and the tenth step lands on the end point: from
			// (700,300) to (550,300) is 15 pixels a frame.
			touch.position = from + (to - from) * (i / 10f);
			Input.SetTouches(touch);
			App.Frames(1);
		}
		// Stationary frames hold the finger still before it is lifted, or none when hold is 0.
		touch.phase = TouchPhase.Stationary;
		for (int i = 0; i < hold; i++)
		{
			Input.SetTouches(touch);
			App.Frames(1);
		}
		touch.phase = TouchPhase.Ended;
		Input.SetTouches(touch);
		App.Frames(1);
		Input.SetTouches();
	}
}

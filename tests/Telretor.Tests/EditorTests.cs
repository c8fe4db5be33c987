using System.IO;
using System.Linq;
using TelretorData;
using UnityEngine;
using Xunit;

/// <summary>The editor with a model open: the camera, the scene editor, the drawers, props, painting and snapshots.</summary>
public class EditorTests
{
	private static StateControl State { get { return GameObject.FindWithTag(Tags.MANAGERS).GetComponent<StateControl>(); } }

	// Start, accept the terms and open a new model of the category ("NewCharacter" or "NewJewelry") in the editor
	private static void OpenNew(string data, string category = "NewCharacter")
	{
		App.Start(data);
		App.Frames(2);
		Player.Press("Accept");
		App.Frames(5);
		Player.Press("AddNewTab");
		Player.Press(category);
		App.Frames(40);
	}

	// Fingers down at their start points, moved by their steps frame by frame, then lifted
	private static void Drag(int frames, params Vector2[] startAndStep)
	{
		var touches = new Touch[startAndStep.Length / 2];
		for (int i = 0; i < touches.Length; i++)
			touches[i] = new Touch { fingerId = i + 1, position = startAndStep[2 * i], phase = TouchPhase.Began };
		for (int f = 0; f <= frames + 1; f++)
		{
			Input.SetTouches(touches);
			App.Frames(1);
			for (int i = 0; i < touches.Length; i++)
			{
				touches[i].phase = f < frames ? TouchPhase.Moved : TouchPhase.Ended;
				if (f < frames)
					touches[i].position += startAndStep[2 * i + 1];
			}
		}
		Input.SetTouches();
		App.Frames(1);
	}

	[Fact]
	public void CameraOrbitsTiltsZoomsAndPans()
	{
		BuildTests.Made(typeof(EditorTests), nameof(Camera), new Structure { Category = Structure.StructureCategory.CHARACTER, Parts = {
			ModelFiles.FilePart(Kit.Torso, Vector3.zero, joints: new[] { 1, -1, -1, -1, -1 }), ModelFiles.FilePart(Kit.Head, new Vector3(0f, 0.9f, 0f), sockets: new[] { 0 }) } });
	}

	public static void Camera(string data)
	{
		BotControl bot = BuildTests.Open(data);
		Transform grid = bot.gridCube.transform, torso = bot.RootPart.transform;
		float degreesPerPixel = Time.deltaTime * 12000f / 1024; // CameraController's rotate rate on a 1024 wide screen
		// one finger: 50 pixels right orbits the view, then 50 up tilts it, the model turning with the grid
		Drag(5, new Vector2(100, 600), new Vector2(10, 0));
		Quaternion orbit = Quaternion.AngleAxis(-50 * degreesPerPixel, Vector3.up);
		Assert.True(Quaternion.Angle(orbit, grid.rotation) < 0.01f && Quaternion.Angle(orbit, torso.rotation) < 0.01f);
		Drag(5, new Vector2(100, 600), new Vector2(0, 10));
		Quaternion tilt = Quaternion.AngleAxis(50 * degreesPerPixel, Vector3.right) * orbit;
		Assert.True(Quaternion.Angle(tilt, grid.rotation) < 0.1f && Quaternion.Angle(tilt, torso.rotation) < 0.1f);
		// two fingers spreading 20 pixels a frame about the centre zoom in, the wheel too: the model comes toward the camera
		float z = bot.transform.position.z;
		Drag(5, new Vector2(112, 384), new Vector2(-10, 0), new Vector2(912, 384), new Vector2(10, 0));
		Assert.Equal(z - 5 * CameraConstants.pinchSpeed * (20f / 1024) * Time.deltaTime, bot.transform.position.z, 3);
		z = bot.transform.position.z;
		Input.SetMouse(new Vector3(512, 384, 0), false);
		Input.SetScroll(0.1f);
		App.Frames(1);
		Assert.Equal(z - CameraConstants.pinchSpeed * 0.045f * Time.deltaTime, bot.transform.position.z, 3);
		// two fingers moving together pan: the model follows them on the screen
		Vector2 at = BuildTests.Screen(bot.transform.position);
		Drag(5, new Vector2(112, 184), new Vector2(10, 5), new Vector2(912, 184), new Vector2(10, 5));
		Assert.True(Vector2.Distance(at + new Vector2(50, 25), BuildTests.Screen(bot.transform.position)) < 0.1f);
		Assert.Equal(z - CameraConstants.pinchSpeed * 0.045f * Time.deltaTime, bot.transform.position.z, 3);
		Assert.True(Quaternion.Angle(tilt, grid.rotation) < 0.1f);
	}

	[Fact]
	public void SnapshotIsTakenSavedToTheGalleryAndMailed()
	{
		App.Launch(typeof(EditorTests), nameof(Snapshot), App.NewDataFolder());
	}

	public static void Snapshot(string data)
	{
		OpenNew(data);
		BuildTests.Tap(new Vector2(330, 40)); // the snapshot button
		App.Frames(20);
		SnapshotPane pane = Object.FindObjectOfType<SnapshotPane>();
		string shot = Assert.Single(Directory.GetFiles(Path.Combine(data, "Snapshots")));
		Assert.True(pane.open);
		Assert.Matches("^[0-9A-Z]{6}\\.png$", Path.GetFileName(shot));
		Texture2D image = new Texture2D(2, 2);
		image.LoadImage(File.ReadAllBytes(shot));
		Assert.Equal(new[] { 512, 384 }, new[] { image.width, image.height }); // the screen's view at half size, shown in the pane
		Assert.Equal(new[] { 512, 384 }, new[] { pane.snapshot.texture.width, pane.snapshot.texture.height });

		BuildTests.Tap(new Vector2(340, 180)); // save: to the device's pictures
		App.Frames(5);
		string saved = Assert.Single(Directory.GetFiles(Path.Combine(NativeUtil.GetExternalStorageDirectory(), "ThingMakerDesign")));
		Assert.Equal(new[] { "permissions: granted", "media store: " + saved, "toast: " + TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_ALERT_SAVED_MESSAGE") }, NativeUtil.Shown);
		Assert.Equal(new[] { shot }, Directory.GetFiles(Path.Combine(data, "Snapshots")));

		BuildTests.Tap(new Vector2(260, 180)); // mail: the snapshot attached
		Assert.EndsWith("<" + shot + ">", NativeUtil.Shown.Last());
		Application.SetReachability(NetworkReachability.NotReachable);
		BuildTests.Tap(new Vector2(260, 180));
		Assert.Equal("alert: ThingMaker Design: Internet connection is not available. [OK]", NativeUtil.Shown.Last());
		Assert.Equal(new[] { "screenshot_taken", "screenshot_saved", "screenshot_share_attempt" }, Upsight.Recorded.Select(e => e.Split(' ')[0]).Where(e => e.StartsWith("screenshot")));
	}

	// A tap on an item of an open drawer level where it is shown (on the screen's part of it)
	private static void TapItem(DrawerRoot drawer, int level, int index)
	{
		Rect r = drawer.levels[level].GetItems()[index].GetRect();
		BuildTests.Tap(new Vector2(Mathf.Min(r.center.x, Screen.width - 2), Mathf.Min(r.center.y, Screen.height - 2)));
		App.Frames(10);
	}

	[Fact]
	public void EnvironmentDrawerSetsGroundBackgroundsSkyAndKitAndSavesTheScene()
	{
		App.Launch(typeof(EditorTests), nameof(Environment), App.NewDataFolder());
	}

	public static void Environment(string data)
	{
		OpenNew(data);
		BotControl bot = BuildTests.Bot;
		DrawerRoot drawer = GameObject.FindWithTag(Tags.MANAGERS).GetComponent<GUIController>().environDrawer;
		BuildTests.Tap(new Vector2(620, 42)); // the scene-mode button: the environment drawer opens on the grounds, the first one set
		App.Frames(30);
		System.Func<TelretorData.Scene> saved = () => ProtoLoader.loadObjectFromPath<TelretorData.Scene>("Scenes/scene_" + bot.ModelID + ".bin");
		TapItem(drawer, 2, 1); // ground: ocean
		TapItem(drawer, 1, 1); // backgrounds: moon, stars, the moon again off
		TapItem(drawer, 2, 0);
		TapItem(drawer, 2, 2);
		TapItem(drawer, 2, 0);
		TapItem(drawer, 1, 2); // skies (the first one set), then red
		TapItem(drawer, 2, 3);
		Assert.Equal(new[] { 1, 1 << 2, 3 }, new[] { bot.ActiveForeground, bot.ActiveBackground, bot.ActiveSky });
		Assert.Equal(new[] { 1, 1 << 2, 3 }, new[] { saved().ForegroundIndex, saved().BackgroundIndex, saved().SkyIndex });
		TapItem(drawer, 0, 1); // kits: desert (its ground, its sky, no background)
		TapItem(drawer, 1, 4);
		Assert.Equal(new[] { 4, 0, 1 }, new[] { bot.ActiveForeground, bot.ActiveBackground, bot.ActiveSky });
		Assert.Equal(new[] { 4, 0, 1 }, new[] { saved().ForegroundIndex, saved().BackgroundIndex, saved().SkyIndex });
		Assert.Equal(new[] { "foregrounds none True", "foregrounds ocean True", "backgrounds moon True", "backgrounds stars True", "backgrounds moon False", "skies green True", "skies red True", "kits desert True" },
			Upsight.Recorded.Where(e => e.StartsWith("environment_modified")).Select(e => string.Join(" ", ((System.Collections.IDictionary)MiniJSON.Json.Deserialize(e.Substring(e.IndexOf(' ')))).Values.Cast<object>())));
	}

	[Fact]
	public void SceneEditorToggleMovesTheGridBetweenTheModelsAndTheScenesViews()
	{
		App.Launch(typeof(EditorTests), nameof(SceneToggle), App.NewDataFolder());
	}

	public static void SceneToggle(string data)
	{
		OpenNew(data);
		Transform grid = GameObject.FindWithTag(Tags.GRID_CUBE).transform, root = GameObject.FindWithTag(Tags.ROOT).transform;
		GridCube cube = grid.GetComponent<GridCube>();
		SceneModelSelector toggle = Object.FindObjectOfType<SceneModelSelector>();
		int gridLayers = LayerMask.GetMask("Grid", "Extends");
		Vector3 modelRoot = root.position;
		Player.Press("SceneEditorButton");
		App.Frames(40);
		Assert.Equal(Modes.sceneEditing, State.mode);
		Assert.True(toggle.sceneSelectButton.interactable && !toggle.modelSelectButton.interactable); // only the way back takes a press
		// at the transition's end the scene camera draws the grid, not the grid's own camera
		Assert.Equal(gridLayers, cube.m_defaultCamera.cullingMask & gridLayers);
		Assert.Equal(0, cube.m_gridCamera.cullingMask & gridLayers);
		// the view zoomed in the scene editor (the model stood on the floor there); the model editor's view comes back with
		// the model where it stands on the grid, and the scene's view when it is entered again
		Input.SetMouse(new Vector3(512, 384, 0), false);
		Input.SetScroll(0.1f);
		App.Frames(1);
		Vector3 sceneRoot = root.position, sceneGrid = grid.position;
		Assert.True(sceneRoot.z < modelRoot.z - 0.5f);
		Player.Press("ModelEditorButton");
		App.Frames(5);
		Assert.Equal(Modes.modelEditing, State.mode);
		Assert.True(root.position.z > sceneRoot.z && root.position.z < modelRoot.z);
		App.Frames(15);
		Assert.True(Vector3.Distance(modelRoot, root.position) < 1e-4f && Vector3.Distance(sceneRoot - sceneGrid, root.position - grid.position) < 1e-4f);
		Assert.Equal(0, cube.m_defaultCamera.cullingMask & gridLayers);
		Assert.Equal(gridLayers, cube.m_gridCamera.cullingMask & gridLayers);
		Player.Press("SceneEditorButton");
		App.Frames(20);
		Assert.True(Vector3.Distance(sceneRoot, root.position) < 1e-4f && Vector3.Distance(sceneGrid, grid.position) < 1e-4f);
	}

	[Fact]
	public void PartDrawerOpensLevelByLevelShowsUnownedKitsAndGivesAFreePart()
	{
		BuildTests.Made(typeof(EditorTests), nameof(PartDrawer), new Structure { Category = Structure.StructureCategory.CHARACTER, Parts = { ModelFiles.FilePart(Kit.Torso, Vector3.zero) } });
	}

	public static void PartDrawer(string data)
	{
		BotControl bot = BuildTests.Open(data);
		DrawerRoot drawer = GameObject.FindWithTag(Tags.MANAGERS).GetComponent<GUIController>().partDrawer;
		System.Func<int, string[]> shown = level => drawer.levels[level].GetItems().Select(i => i.GetIdentifier() + (i.selected ? "*" : "")).ToArray();
		System.Func<string[]> parts = () => drawer.levels[2].GetItems().Select(i => i.GetIdentifier()).ToArray();
		// the figure's types, the torso's parts
		Assert.Equal(new[] { "head", "torso*", "waist", "limb", "terminal", "gadget", "weapon", "connector" }, shown(1));
		Assert.Equal(new[] { Kit.Torso }, parts());
		TapItem(drawer, 1, 0);
		Assert.Equal(new[] { Kit.Head }, parts());
		// the figure kits: all but the starter kit are kits to buy, whose parts show once bought
		TapItem(drawer, 0, 2);
		Assert.Equal(new[] { "universal" }, drawer.levels[1].GetItems().Where(i => !(i is KitItem)).Select(i => i.GetIdentifier()));
		TapItem(drawer, 1, 0);
		Assert.Empty(parts());
		InventoryPermissions.PurchaseCompleted("samurai");
		TapItem(drawer, 1, 0);
		Assert.Equal(new[] { Kit.LongLeg }, parts());
		// back to the types: the head pulled out of the drawer and let go aside is a free part of the model
		TapItem(drawer, 0, 0);
		Assert.Equal(new[] { Kit.Head }, parts());
		BuildTests.Drag(drawer.levels[2].GetItems()[0].GetRect().center, new Vector2(250, 300), 20);
		PartControl head = Assert.Single(bot.FloatingParts);
		Assert.Equal(new[] { Kit.Head, Kit.Head }, new[] { head.PartID, parts()[0] });
		Assert.Equal(DrawerSource.Character_Parts, head.DrawerSource);
		Assert.True(head.Floating && !head.InDrawer && head.gameObject.layer == 0 && head.transform.localScale == Vector3.one);
		Structure saved = ProtoLoader.loadObjectFromPath<Structure>("Models/" + bot.ModelID + ".bin");
		Assert.Equal(new[] { Kit.Torso, Kit.Head }, saved.Parts.Select(p => p.PartName));
		Assert.Equal(new[] { false, true }, saved.Parts.Select(p => p.Floating));
	}

	// A torso with a head and an arm on it
	private static Structure Displaced()
	{
		return new Structure { Category = Structure.StructureCategory.CHARACTER, Parts = {
			ModelFiles.FilePart(Kit.Torso, Vector3.zero, joints: new[] { 1, 2, -1, -1, -1 }), ModelFiles.FilePart(Kit.Head, new Vector3(0f, 0.9f, 0f), sockets: new[] { 0 }),
			ModelFiles.FilePart(Kit.Arm, new Vector3(-0.9f, 0.45f, 0f), sockets: new[] { 0 }) } };
	}

	// Opens the model made before (BuildTests.Made) from the selector; the kit's arm takes textures and details (a
	// Displacer of 4x4 tiles on its mesh, subdivided twice), their displacement images the blank placeholders of absent art
	private static BotControl OpenDisplaced(string data)
	{
		App.Start(data);
		App.Frames(2);
		Player.Press("Accept");
		App.Frames(5);
		return BuildTests.Reopen(File.ReadAllText(Path.Combine(data, "new-model")));
	}

	// The context wheel's items shown, and a tap on one of them
	private static string[] Wheel() { return Object.FindObjectsOfType<SpriteRenderer>().Select(s => s.sprite.name).ToArray(); }

	private static void TapWheel(string item)
	{
		BuildTests.Tap(BuildTests.Screen(Object.FindObjectsOfType<SpriteRenderer>().Single(s => s.sprite != null && s.sprite.name == item).transform.position));
	}

	[Fact]
	public void ContextWheelDeletesAPartAndOpensTheDetailViewAndBack()
	{
		BuildTests.Made(typeof(EditorTests), nameof(ContextWheel), Displaced());
	}

	public static void ContextWheel(string data)
	{
		BotControl bot = OpenDisplaced(data);
		PartControl torso = bot.Parts[0], head = bot.Parts[1], arm = bot.Parts[2];
		// the head: Duplicate and Delete (Modify for parts with variants: BuildTests); deleted, the model is saved without it
		BuildTests.Tap(BuildTests.Screen(head.transform.position));
		Assert.Equal(new[] { "Duplicate", "Delete" }, Wheel());
		TapWheel("Delete");
		App.Frames(30);
		Assert.True(head == null);
		Assert.Equal(new[] { torso, arm }, bot.Parts);
		Assert.Null(torso.JointConnections[0]);
		Assert.Equal(new[] { Kit.Torso, Kit.Arm }, ProtoLoader.loadObjectFromPath<Structure>("Models/" + bot.ModelID + ".bin").Parts.Select(p => p.PartName));
		// the arm takes details: its Detail flies it before the camera, the rest see-through, the modify drawer on the textures
		Vector3 botAt = bot.transform.position;
		Quaternion botTurn = bot.transform.rotation;
		BuildTests.Tap(BuildTests.Screen(arm.transform.position));
		Assert.Equal(new[] { "Duplicate", "Delete", "Detail" }, Wheel());
		TapWheel("Detail");
		App.Frames(30);
		Assert.Equal(Modes.detailView, State.mode);
		Assert.True(Vector2.Distance(new Vector2(512, 384), BuildTests.Screen(arm.Center)) < 10f); // the fly-in ends a little short
		Assert.True(arm.transform.position.z < botAt.z - 5f);
		Assert.True(torso.IsTransparent() && !arm.IsTransparent());
		Assert.Equal(LayerMask.NameToLayer("Displacer"), arm.Displacer.gameObject.layer);
		Assert.NotNull(arm.Displacer.GetComponent<MeshCollider>());
		ModDrawerRoot modify = (ModDrawerRoot)GameObject.FindWithTag(Tags.MANAGERS).GetComponent<GUIController>().modifyDrawer;
		Assert.Equal(1, modify.GetSelectedLayer());
		// back: the model returns where it was
		BuildTests.Tap(new Vector2(50, 718));
		App.Frames(60);
		Assert.Equal(Modes.modelEditing, State.mode);
		Assert.True(Vector3.Distance(botAt, bot.transform.position) < 0.05f && Quaternion.Angle(botTurn, bot.transform.rotation) < 0.1f);
		Assert.False(torso.IsTransparent());
		Assert.Null(arm.Displacer.GetComponent<MeshCollider>());
		Assert.Equal(0, arm.Displacer.gameObject.layer);
	}

	[Fact]
	public void PropsArePlacedMovedTurnedRaisedDuplicatedSnappedAndDeletedAndTheSceneSaved()
	{
		App.Launch(typeof(EditorTests), nameof(Props), App.NewDataFolder());
	}

	public static void Props(string data)
	{
		OpenNew(data);
		BotControl bot = BuildTests.Bot;
		System.Func<Vector3, Vector2> at = BuildTests.Screen;
		System.Func<TelretorData.Scene> saved = () => ProtoLoader.loadObjectFromPath<TelretorData.Scene>("Scenes/scene_" + bot.ModelID + ".bin");
		float floor = GameObject.Find("PlacementGrid").transform.position.y;
		Player.Press("SceneEditorButton");
		App.Frames(30);
		// the prop drawer opened from its corner, its block pulled out onto the floor: focused, its wheel open
		DrawerRoot drawer = GameObject.FindWithTag(Tags.MANAGERS).GetComponent<GUIController>().propDrawer;
		BuildTests.Tap(new Vector2(5, 5));
		App.Frames(10);
		BuildTests.Drag(drawer.levels[1].GetItems()[0].GetRect().center, new Vector2(500, 250), 20);
		Transform a = Assert.Single(bot.props).transform.parent;
		Assert.Same(a.gameObject, Object.FindObjectOfType<PlacementControl>().GetFocus());
		Assert.Equal(0.5f, a.position.y - floor, 3);
		Assert.Equal(new[] { "Delete", "Duplicate" }, Wheel());
		Assert.Equal("Props/Block", Assert.Single(saved().Props).ResourceLocation);
		// moved by its pad on the floor, turned by the ring around it a quarter turn (in 5 degree steps), raised by its knob
		Vector3 from = a.position;
		BuildTests.Drag(at(from + new Vector3(0f, -0.5f, -0.8f)), at(from + new Vector3(1f, -0.5f, -0.8f)));
		Assert.True(Vector3.Distance(from + Vector3.right, a.position) < 0.01f);
		BuildTests.Drag(at(a.position + new Vector3(1.5f, -0.5f, 0f)), at(a.position + new Vector3(-0.05f, -0.5f, -1.5f)));
		Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), a.rotation) < 0.1f);
		Vector2 seen = at(a.position);
		BuildTests.Drag(seen, seen + new Vector2(0f, 60f));
		Assert.True(Vector2.Distance(seen + new Vector2(0f, 60f), at(a.position)) < 1f);
		// duplicated beside it; the copy pushed a little off and let go snaps socket to socket again
		TapWheel("Duplicate");
		Transform b = bot.props[1].transform.parent;
		Assert.True(Vector3.Distance(a.position + a.right * -1f, b.position) < 1e-3f);
		Vector3 pad = new Vector3(b.position.x, floor, b.position.z - 0.8f);
		BuildTests.Drag(at(pad), at(pad + new Vector3(0.3f, 0f, 0f)));
		Assert.True(Vector3.Distance(a.Find("SocketLeft").position, b.Find("SocketRight").position) < 1e-4f);
		Assert.Equal(2, saved().Props.Count);
		// the copy deleted by its wheel: the scene keeps the first where it was put
		TapWheel("Delete");
		App.Frames(2);
		Assert.True(b == null);
		Assert.Equal(new[] { a }, bot.props.Select(p => p.transform.parent));
		TelretorData.Prop kept = Assert.Single(saved().Props);
		Assert.True(Vector3.Distance(a.localPosition, new Vector3(kept.Position.X, kept.Position.Y, kept.Position.Z)) < 1e-4f);
		Assert.Equal(90f, new Quaternion(kept.Rotation.X, kept.Rotation.Y, kept.Rotation.Z, kept.Rotation.W).eulerAngles.y, 2);
		// a block let go low on the screen, below the floor: it still gets the focus, its wheel and the placement controls
		BuildTests.Drag(drawer.levels[1].GetItems()[0].GetRect().center, new Vector2(500, 20), 20);
		Transform c = bot.props[1].transform.parent;
		Assert.True(c.position.y < floor);
		Assert.Same(c.gameObject, Object.FindObjectOfType<PlacementControl>().GetFocus());
		Assert.True(PlacementControl.GetControlsActive());
		Assert.Equal(new[] { "Delete", "Duplicate" }, Wheel());
	}

	[Fact]
	public void ModifyDrawerPaintsAPartAndItsStrokesOfTextureAndDetailAreSavedLoadedAndErased()
	{
		string data = App.NewDataFolder();
		App.Launch(typeof(BuildTests), nameof(BuildTests.NewModel), data);
		Structure model = Displaced();
		model.Guid = File.ReadAllText(Path.Combine(data, "new-model"));
		File.WriteAllBytes(Path.Combine(data, "Models", model.Guid + ".bin"), ProtoLoader.serializeProtoObject(model));
		App.Launch(typeof(EditorTests), nameof(Paint), data);
		App.Launch(typeof(EditorTests), nameof(Erase), data);
	}

	// The modify drawer's level 0 (paints, textures, details) and 1 (their choices), open in the detail view of the arm
	private static ModDrawerRoot Detail(BotControl bot)
	{
		BuildTests.Tap(BuildTests.Screen(bot.Parts[2].transform.position));
		TapWheel("Detail");
		App.Frames(30);
		return (ModDrawerRoot)GameObject.FindWithTag(Tags.MANAGERS).GetComponent<GUIController>().modifyDrawer;
	}

	// A finger stroke across the middle of the part shown in the detail view, over the frames
	private static void Stroke(PartControl part, int frames)
	{
		Vector2 middle = BuildTests.Screen(part.Center);
		Drag(frames, middle - new Vector2(40f, 0f), new Vector2(80f / frames, 0f));
	}

	// The weights and images of the tiles of the part's displacement map layers
	private static string DispMapState(PartControl part)
	{
		return string.Join(" / ", part.Displacer.DispMap.layers.Select(l => string.Join(",", l.weights.Select(w => w.ToString("0.000"))) + " ids " + string.Join(",", l.tiles.Select(t => t.itemID))));
	}

	// The arm's displaced mesh, and the heights the displacement map gives it
	private static Vector3[] Shown(PartControl arm) { return arm.Displacer.GetComponent<MeshFilter>().sharedMesh.vertices; }

	private static float Highest(PartControl arm) { return arm.Displacer.DispMap.pixes.Max(); }

	public static void Paint(string data)
	{
		BotControl bot = OpenDisplaced(data);
		PartControl arm = bot.Parts[2];
		ModDrawerRoot modify = Detail(bot);
		// the paints, red, and a tap on the arm
		TapItem(modify, 0, 0);
		TapItem(modify, 1, 1);
		BuildTests.Tap(BuildTests.Screen(arm.Center));
		Assert.Equal(Kit.Red, arm.OrigMaterial.name);
		// the textures (the first after the eraser chosen): a stroke lays it on the tiles it crosses, which the mesh shows
		TapItem(modify, 0, 1);
		Stroke(arm, 10);
		ImageLayer texture = arm.Displacer.DispMap.layers[0], detail = arm.Displacer.DispMap.layers[1];
		int[] crossed = Enumerable.Range(0, 16).Where(t => texture.tiles[t].itemID != 0).ToArray();
		Assert.NotEmpty(crossed);
		Assert.All(crossed, t => Assert.True(texture.tiles[t].itemID == 1 && texture.weights[t] >= 0.1f));
		Vector3[] textured = Shown(arm);
		Assert.True(Highest(arm) > 0f);
		// the details: the same stroke lays the first detail on its own layer
		TapItem(modify, 0, 2);
		Stroke(arm, 10);
		Assert.All(crossed, t => Assert.True(detail.tiles[t].itemID == 3 && detail.weights[t] >= 0.3f));
		Vector3[] detailed = Shown(arm);
		Assert.NotEqual(textured, detailed);
		// back: the model is saved with the paint and the map
		BuildTests.Tap(new Vector2(50, 718));
		App.Frames(60);
		Part saved = ProtoLoader.loadObjectFromPath<Structure>("Models/" + bot.ModelID + ".bin").Parts[2];
		Assert.Equal(Kit.Red, saved.PaintMaterial);
		Assert.NotEmpty(saved.LegacyDisplacerData);
		File.WriteAllText(Path.Combine(data, "dispmap"), DispMapState(arm) + " " + arm.Displacer.DispMap.HashString());
	}

	public static void Erase(string data)
	{
		BotControl bot = OpenDisplaced(data);
		PartControl arm = bot.Parts[2];
		// the next start: the arm as it was saved, paint and map (its layers' blending too)
		Assert.Equal(Kit.Red, arm.OrigMaterial.name);
		Assert.Equal(File.ReadAllText(Path.Combine(data, "dispmap")), DispMapState(arm) + " " + arm.Displacer.DispMap.HashString());
		// the modify drawer opened from its corner on the second texture and closed: the detail view keeps that choice
		ModDrawerRoot modify = (ModDrawerRoot)GameObject.FindWithTag(Tags.MANAGERS).GetComponent<GUIController>().modifyDrawer;
		BuildTests.Tap(new Vector2(1019, 5));
		// red tapped on the head in the model editor: it takes the paint, and the model is saved with it
		TapItem(modify, 0, 0);
		TapItem(modify, 1, 1);
		BuildTests.Tap(BuildTests.Screen(bot.Parts[1].transform.position));
		Assert.Equal(Kit.Red, bot.Parts[1].OrigMaterial.name);
		Assert.Equal(Kit.Red, ProtoLoader.loadObjectFromPath<Structure>("Models/" + bot.ModelID + ".bin").Parts[1].PaintMaterial);
		TapItem(modify, 0, 1);
		TapItem(modify, 1, 2);
		BuildTests.Tap(new Vector2(1019, 5));
		Detail(bot);
		Assert.Equal(new[] { 1, 2 }, new[] { modify.GetSelectedLayer(), modify.GetSelectedPosition() });
		// the eraser: a slow stroke over the same tiles takes both layers off them
		Vector3[] detailed = Shown(arm);
		TapItem(modify, 1, 0);
		Stroke(arm, 120);
		Assert.All(arm.Displacer.DispMap.layers, l => Assert.True(l.weights.All(w => w == 0f) && l.tiles.All(t => t.itemID == 0)));
		Assert.Equal(0f, Highest(arm));
		Assert.NotEqual(detailed, Shown(arm));
	}
}

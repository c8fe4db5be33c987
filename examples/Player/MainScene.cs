using System.Collections.Generic;
using Telretor;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// "TelretorMain": the objects the app's code looks up (by tag, name or type) with the app's components on them and the
/// fields the editor had set, and the prefabs it loads by path. The legacy GUI is laid out on a 1024x768 virtual screen.
/// Art is absent: materials, textures and meshes are blank.
/// </summary>
public static partial class Scenes
{
	private static void BuildMain()
	{
		// Tagged so the app can find it by tag; the grid camera below hangs under it.
		GameObject camera = Scene.Object("Main Camera", null, Tags.MAIN_CAMERA);
		Camera view = camera.AddComponent<Camera>();
		camera.transform.position = new Vector3(0f, 2.3f, -7f);
		// the grid's own camera: draws the grid (layers Grid, Extends) in the model editor
		Camera gridView = Scene.Object("Grid Camera", camera).AddComponent<Camera>();
		// Draws only these two layers.
		gridView.cullingMask = LayerMask.GetMask("Grid", "Extends");
		GameObject skyboxCamera = Scene.Object("Skybox Camera");
		skyboxCamera.AddComponent<Camera>();
		Skybox skybox = skyboxCamera.AddComponent<Skybox>();
		// Set before Environment reads skybox.material as the sky swapper's source.
		skybox.material = new Material();

		GameObject sun = Scene.Object("Sun");
		Scene.Add<Sun>(sun).maxBounceIntensity = 0.5f;
		Scene.Object("SunLight", sun, Tags.SUN_LIGHT).AddComponent<Light>();
		Scene.Object("SunBounce", sun, Tags.SUN_BOUNCE).AddComponent<Light>();

		GameObject managers = Scene.Object("Managers", null, Tags.MANAGERS);
		Scene.Add<Inv.Inventory>(managers);
		Scene.Add<StateControl>(managers);
		ModelPersistence persistence = Scene.Add<ModelPersistence>(managers);
		GUIController gui = Scene.Add<GUIController>(managers);
		CameraController cameraController = Scene.Add<CameraController>(managers);
		TouchControl touch = Scene.Add<TouchControl>(managers);
		PartController partController = Scene.Add<PartController>(managers);
		TexPaint texPaint = Scene.Add<TexPaint>(managers);
		MusicPlayer music = Scene.Add<MusicPlayer>(managers);
		music.songs = new[] { new AudioClip(), new AudioClip() };
		music.musicVolume = 0.5f;
		music.songPause = 2f;
		Scene.Add<Interpolator>(managers);
		Scene.Add<GCHack>(managers);
		URLInvoker urlInvoker = Scene.Add<URLInvoker>(managers);

		GameObject audio = Scene.Object("Audio", null, Tags.AUDIO);
		audio.AddComponent<AudioSource>();
		Scene.Add<GUIAudio>(audio);

		persistence.floatingHolder = Scene.Object("FloatingHolder");

		GameObject gridCube = Scene.Object("GridCube", null, Tags.GRID_CUBE);
		GridCube grid = Scene.Add<GridCube>(gridCube);
		grid.m_gridCamera = gridView;
		grid.m_defaultCamera = view;
		gridCube.AddComponent<Animator>();
		// the floor the model and the props stand on, its forward pointing down into it
		GameObject floor = Scene.Object("PlacementGrid", gridCube);
		floor.transform.localPosition = new Vector3(0f, -1.5f, 0f);
		floor.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
		Scene.Object("RootReference", gridCube);
		Scene.Add<BorderCylinder>(Scene.Object("BorderCylinder", gridCube));
		EnvironmentTransition environment = Environment(gridCube, skybox);

		PlacementControl placement = Placement(gridCube);
		// The same PlacementControl goes to the part controller here and to the prop drawer below.
		partController.placementController = placement;

		MusicButton musicButton = BuildSelector();
		Spark(urlInvoker);

		GameObject overlay = Scene.Object("Overlay", null, Tags.OVERLAY);
		Scene.Add<OverlayComponent>(overlay).overlayPrefab = Scene.Prefab("OverlayTexture", go => go.AddComponent<GUITexture>());

		SettingsPane settings = Settings();
		// SettingsPane and RealizerPane refer to each other: the realizer is built with settings,
		// and settings gets the realizer afterwards.
		settings.urlInvoker = urlInvoker;
		musicButton.m_settings = settings;

		RealizerPane realizer = Realizer(settings, skyboxCamera);
		settings.realizerPane = realizer;

		SnapshotPane snapshot = Snapshot(skyboxCamera);

		gui.realizerGUI = realizer;
		gui.settingsGUI = settings;
		gui.snapshotPane = snapshot;
		// Legacy GUI places y up from the bottom: 678 + 80 = 758 puts the back button 10 px below
		// the top and 10 px from the left.
		gui.backButton = Pane<ButtonPane>("BackButton", null, 10, 678, 80, 80);
		BottomCenterButtons bottom = BottomButtons(realizer, snapshot);
		SceneModelSelector sceneModel = Scene.Add<SceneModelSelector>(Scene.Object("SceneModelSelector"));
		// the button usable while the model is edited leads to the scene editor, and the other way round
		sceneModel.modelSelectButton = Scene.Button("SceneEditorButton", sceneModel.gameObject, sceneModel.EnterSceneEditor);
		sceneModel.sceneSelectButton = Scene.Button("ModelEditorButton", sceneModel.gameObject, sceneModel.EnterModelEditor);

		// The drawers take the screen corners: parts and environment top right from 270, modify
		// bottom right from 0, pose and props bottom left from 90.
		gui.partDrawer = Drawer<PartDrawerRoot>("PartDrawer", DrawerRoot.AnchorPosition.TopRight, 270f);
		Scene.Set(gui.partDrawer, "jewelryIcon", Scene.Object("JewelryIcon", gui.partDrawer.gameObject));
		Scene.Set(gui.partDrawer, "characterIcon", Scene.Object("CharacterIcon", gui.partDrawer.gameObject));
		ModDrawerRoot modifyDrawer = Drawer<ModDrawerRoot>("ModifyDrawer", DrawerRoot.AnchorPosition.BotRight, 0f);
		// the paints, and the kit's displacement images (Kits/0/DispMaps/<id>) of the textures and details; the first is the eraser
		modifyDrawer.paintMaterials = System.Array.ConvertAll(new[] { "White", "Red", "AcidGreen" },
			paint => Resources.Load<Material>(Const.COLOR_MATERIALS_PATH + "/" + Const.COLOR_MATERIALS_PREFIX + paint));
		modifyDrawer.textureIDs = new[] { 0, 1, 2 };
		modifyDrawer.detailIDs = new[] { 0, 3, 4 };
		gui.modifyDrawer = modifyDrawer;
		EnvironDrawerRoot environDrawer = Drawer<EnvironDrawerRoot>("EnvironDrawer", DrawerRoot.AnchorPosition.TopRight, 270f);
		environDrawer.gameObject.tag = Tags.ENV_DRAWER;
		environDrawer.environmentTransition = environment;
		environDrawer.kitBackgrounds = new int[6]; // the background field of each of the six environment kits: none
		gui.environDrawer = environDrawer;
		PoseDrawerRoot poseDrawer = Drawer<PoseDrawerRoot>("PoseDrawer", DrawerRoot.AnchorPosition.BotLeft, 90f);
		// the saved-pose icons are composited at the snapshot's size
		poseDrawer.selectionMask = new Texture2D(120, 120);
		poseDrawer.selectedOverlay = new Texture2D(120, 120);
		poseDrawer.unselectedOverlay = new Texture2D(120, 120);
		gui.poseDrawer = poseDrawer;
		// the scene editor's: in the corner the pose drawer leaves then (the back button holds the top left one)
		PropDrawerRoot propDrawer = Drawer<PropDrawerRoot>("PropDrawer", DrawerRoot.AnchorPosition.BotLeft, 90f);
		propDrawer.m_pControl = placement;
		// Must match the path registered just below, under which the block prefab is loaded.
		propDrawer.propResources = new[] { "Props/Block" };
		// a prop: a block whose sockets, one a side, snap to another block's
		Resources.Register("Props/Block", Scene.Prefab("Block", go =>
		{
			GameObject block = Scene.Object("Prop", go);
			Shape(block);
			block.AddComponent<BoxCollider>();
			Scene.Add<PropControl>(block);
			foreach (float side in new[] { -0.5f, 0.5f })
			{
				// The sockets sit on the prefab root, 0.5 either side of the centre, each with a
				// trigger sphere of radius 0.2.
				GameObject socket = Scene.Object(side < 0f ? "SocketLeft" : "SocketRight", go, Tags.PROP_SOCKET);
				socket.transform.localPosition = new Vector3(side, 0f, 0f);
				SphereCollider trigger = socket.AddComponent<SphereCollider>();
				trigger.isTrigger = true;
				trigger.radius = 0.2f;
				Scene.Add<PropSocket>(socket).m_lightningMat = new Material();
			}
		}));
		gui.propDrawer = propDrawer;
		// Needs gui.modifyDrawer, assigned above.
		texPaint.selWheel_ = gui.modifyDrawer;

		// highest priority first; the drawers and panes put themselves after the GUIController
		touch.startControllers = new Controller[] { gui, bottom, texPaint, partController, cameraController };

		// the print view's height marks: a plate above and below the model, the height between them;
		// the bottom mark is the top one turned over, so the same height above its centre lies below the model
		Resources.Register("Prefabs/DimensionEffect", Scene.Prefab("DimensionEffect", go =>
		{
			Scene.Object("Center", go).AddComponent<TextMesh>();
			foreach (string end in new[] { "Top", "Bottom" })
				Scene.Object("plate", Scene.Object("plate", Scene.Object(end, go)));
			// Found by the name the loop gives; renaming Bottom there breaks this lookup.
			go.transform.Find("Bottom").localRotation = Quaternion.Euler(180f, 0f, 0f);
		}));
		Resources.Register("Root", Scene.Prefab("Root", go =>
		{
			go.tag = Tags.ROOT;
			BotControl bot = Scene.Add<BotControl>(go);
			bot.defaultMaterial = new Material();
			bot.transparentMaterial0 = new Material();
			bot.transparentMaterial1 = new Material();
			bot.lightningMaterial = new Material();
			// the model is no prop to move about: its PropControl takes no touches
			Scene.Add<PropControl>(go).m_registerTouch = false;
			// the model's height, shown beside it in the print view
			Scene.Add<DisplayDimensions>(Scene.Object("Dimensions", go));
			PoseAnalyzer poseAnalyzer = Scene.Add<PoseAnalyzer>(go);
			poseAnalyzer.splinePrefab = Scene.Prefab("Spline", spline =>
			{
				// as the pose files' splines (GeneralizedChain)
				CardinalHermiteSplineComponent component = Scene.Add<CardinalHermiteSplineComponent>(spline);
				component.tension = 0.5f;
				component.endPointModifier = 0.5f;
			});
			poseAnalyzer.animate = true;
			poseAnalyzer.animateTime = 1f;
		}));
		BuildPosing();
	}

	// The environment on the grid cube: background props, foreground, sky and ambient light, swapped by index.
	// Their lists name art prefabs and skies, absent here: they are empty.
	private static EnvironmentTransition Environment(GameObject gridCube, Skybox skybox)
	{
		EnvironmentTransition environment = Scene.Add<EnvironmentTransition>(gridCube);
		environment.defaultForeground = 5; // the grid: a scene's ground until one is chosen (TelretorData.Scene's default)
		GameObject background = Scene.Object("BackgroundSwapper", gridCube);
		environment.backgroundSwapper = Scene.Add<EnvironmentMultiSwapper>(background);
		environment.backgroundSwapper.holder = background.transform;
		GameObject foreground = Scene.Object("ForegroundSwapper", gridCube);
		foreground.AddComponent<Animator>();
		environment.foregroundSwapper = Scene.Add<EnvironmentSwapper>(foreground);
		environment.foregroundSwapper.holder = foreground.transform;
		GameObject sky = Scene.Object("SkySwapper", gridCube);
		sky.AddComponent<Animator>();
		EnvironmentSkySwapper skySwapper = Scene.Add<EnvironmentSkySwapper>(sky);
		skySwapper.targetSkybox = skybox;
		skySwapper.transitionSkybox = new Material();
		// The skybox's material as set in BuildMain, kept as the source before any swap.
		skySwapper.sourceSkyboxMat = skybox.material;
		environment.skyboxSwapper = skySwapper;
		GameObject ambient = Scene.Object("AmbientTransition", gridCube);
		environment.ambientAnim = ambient.AddComponent<Animator>();
		environment.ambientTransition = Scene.Add<AmbientTransition>(ambient);
		return environment;
	}

	// The prop placement controls (tag PlacementControl): move on the grid, lift, turn
	private static PlacementControl Placement(GameObject gridCube)
	{
		GameObject go = Scene.Object("PlacementControl", null, Tags.PLACEMENTCONTROL);
		PlacementControl placement = Scene.Add<PlacementControl>(go);
		GameObject planarObject = Scene.Object("PlanarPlacement", go);
		Shown<MeshRenderer>(planarObject);
		planarObject.AddComponent<BoxCollider>().size = new Vector3(2f, 0.1f, 2f); // a pad on the floor under the prop
		PlanarPlacement planar = Scene.Add<PlanarPlacement>(planarObject);
		planar.m_pControl = placement;
		planar.m_gridCube = gridCube;
		GameObject verticalObject = Scene.Object("VerticalPlacement", go);
		Shown<LineRenderer>(verticalObject).SetVertexCount(2);
		verticalObject.AddComponent<SphereCollider>().radius = 0.3f; // a knob to lift it
		GameObject knob = Scene.Object("Button", verticalObject);
		Shown<MeshRenderer>(knob);
		Scene.Add<YawTowardsCamera>(knob);
		Scene.Add<VerticalPlacement>(verticalObject).m_pControl = placement;
		GameObject rotationObject = Scene.Object("RotationPlacement", go);
		Shown<MeshRenderer>(rotationObject);
		rotationObject.AddComponent<BoxCollider>().size = new Vector3(4f, 0.1f, 4f); // a ring around the pad
		Scene.Object("DegreeDisp", rotationObject);
		Shown<MeshRenderer>(Scene.Object("InnerCircle", rotationObject));
		RotationPlacement rotation = Scene.Add<RotationPlacement>(rotationObject);
		rotation.m_pControl = placement;
		rotation.m_gridCube = gridCube;
		return placement;
	}

	// The selector: the table of models (TableSelectorController) and its canvas (tabs, categories, new model, About)
	private static MusicButton BuildSelector()
	{
		GameObject table = Scene.Object("Table");
		// The table is tilted 30 degrees about x.
		table.transform.rotation = Quaternion.Euler(30f, 0f, 0f);
		TableSelectorController selector = Scene.Add<TableSelectorController>(Scene.Object("TableSelector"));
		selector.tableObject = table;
		selector.RowSpacing = 2f;
		selector.cameraFocusOffset = new Vector3(0f, 0f, 5f);
		selector.sweepDistance = 10f;
		selector.sweepTime = 0.5f;
		selector.EntryActionDuration = 0.3f;
		selector.riseTime = 0.5f;
		selector.selectorDragSpeed = 10f;
		selector.focusSnapSpeed = 0.3f;
		selector.inertia = 3f;
		selector.stopVelocity = 0.01f;
		selector.forceFocusThreshold = 0.05f;
		selector.forceFocusDelay = 0f; // a tap on a model beside the focused one adds a single frame to the timer: it forces the focus at once
		Scene.Set(selector, "gridObject", Scene.Object("SelectorGrid"));
		Scene.Set(selector, "selectorModelBoxSize", new Vector3(1.5f, 1.5f, 1.5f));
		Scene.Set(selector, "selectorModelMaxScale", 1f);
		Scene.Set(selector, "SelectorIndexOffset", 2);
		// by SelectorFilter.FilterType: the user's models (from the data folder), figure kits, jewellery kits
		Scene.Set(selector, "SelectorFilterPaths", new[] { "", "SaveData/blueprints/kits", "SaveData/blueprints/bling" });
		Scene.Set(selector, "EntryPrefab", Scene.Prefab("SelectorEntry", go =>
		{
			SelectorEntry entry = Scene.Add<SelectorEntry>(go);
			Scene.Set(entry, "LoadingModelIndicatorPrefab", Scene.Prefab("LoadingModelIndicator"));
			Scene.Set(entry, "UserSelectionIndicatorPrefab", SelectionIndicator("UserSelectionIndicator", true));
			Scene.Set(entry, "BlueprintSelectionIndicatorPrefab", SelectionIndicator("BlueprintSelectionIndicator", false));
		}).GetComponent<SelectorEntry>());

		GameObject canvas = Scene.Object("SelectorCanvas", null, Tags.SELECTOR_CANVAS);
		canvas.AddComponent<CanvasGroup>();
		TableSelectorCanvasController controller = Scene.Add<TableSelectorCanvasController>(canvas);
		Scene.Set(selector, "SelectorCanvas", controller);

		GameObject tabs = Container("Tabs", canvas);
		// Container adds the RectTransform this lookup needs.
		Scene.Set(controller, "TabsContainer", tabs.GetComponent<RectTransform>());
		Scene.Set(controller, "UserGalleryTabButton", Scene.Button("UserGalleryTab", tabs, controller.UserGalleryTabHandler));
		Scene.Set(controller, "BlueprintGalleryTabButton", Scene.Button("BlueprintGalleryTab", tabs, controller.BlueprintGalleryTabHandler));
		Button addNew = Scene.Button("AddNewTab", tabs, controller.AddNewTabHandler);
		addNew.gameObject.AddComponent<Image>();
		Scene.Set(controller, "AddNewTabButton", addNew);
		GameObject categories = Container("Categories", canvas);
		Scene.Set(controller, "CategoryContainer", categories.GetComponent<RectTransform>());
		Scene.Set(controller, "FigureGalleryCategoryButton", Scene.Button("FigureCategory", categories, controller.FigureGalleryCategoryHandler));
		Scene.Set(controller, "JewelleryGalleryCategoryButton", Scene.Button("JewelleryCategory", categories, controller.JewelleryGalleryCategoryHandler));
		GameObject newCategories = Container("NewCategories", canvas);
		Scene.Set(controller, "NewCategoryContainer", newCategories.GetComponent<RectTransform>());
		Scene.Button("NewCharacter", newCategories, controller.AddNewCharacterHandler);
		Scene.Button("NewJewelry", newCategories, controller.AddNewJewleryHandler);
		Button background = Scene.Button("Background", canvas, controller.BackgroundHandler);
		Scene.Set(controller, "Background", background);

		GameObject about = About(canvas);
		Scene.Set(controller, "About", about);
		GameObject utilPanel = Scene.Object("UtilPanel", canvas);
		Scene.Set(controller, "m_utilPanel", utilPanel);
		// the About button's persistent calls: About.SetActive(true), Background.SetActive(true)
		Scene.Button("AboutButton", utilPanel, () => { about.SetActive(true); background.gameObject.SetActive(true); });
		GameObject music = Scene.Object("MusicButton", utilPanel);
		music.AddComponent<Image>();
		MusicButton musicButton = Scene.Add<MusicButton>(music);
		musicButton.m_onIcon = new Sprite();
		musicButton.m_offIcon = new Sprite();
		// ToggleMusic is added as a runtime listener.
		music.AddComponent<Button>().onClick.AddListener(musicButton.ToggleMusic);
		return musicButton;
	}

	private static GameObject Container(string name, GameObject parent)
	{
		GameObject go = Scene.Object(name, parent);
		// The GetComponent<RectTransform> lookups on the containers rely on this.
		go.AddComponent<RectTransform>();
		return go;
	}

	// The buttons in front of an entry's model: a user's model has delete, edit and duplicate, a blueprint edit only
	private static SelectionIndicator SelectionIndicator(string name, bool user)
	{
		return Scene.Prefab(name, go =>
		{
			SelectionIndicator indicator = Scene.Add<SelectionIndicator>(go);
			if (user)
			{
				// Delete on the left at -0.6, duplicate on the right at 0.6, edit centred; all 1
				// in front along z.
				Scene.Set(indicator, "DeleteButton", EntryButton("DeleteButton", go, -0.6f));
				Scene.Set(indicator, "DuplicateButton", EntryButton("DuplicateButton", go, 0.6f));
			}
			Scene.Set(indicator, "EditButton", EntryButton("EditButton", go, 0f));
		}).GetComponent<SelectionIndicator>();
	}

	// A button sprite (blank) on the table, in front of the model
	private static SpriteRenderer EntryButton(string name, GameObject parent, float x)
	{
		SpriteRenderer button = Shown<SpriteRenderer>(Scene.Object(name, parent));
		// A blank 40x40 texture with its pivot at the centre.
		button.sprite = Sprite.Create(new Texture2D(40, 40), new Rect(0f, 0f, 40f, 40f), new Vector2(0.5f, 0.5f));
		button.transform.localPosition = new Vector3(x, 0f, 1f);
		return button;
	}

	// The About dialog: credits and trademarks, or the EULA page by page; the FAQ button; the data-collection switch.
	// The credit and trademark texts are absent: their lists are empty.
	private static GameObject About(GameObject canvas)
	{
		GameObject dialog = Scene.Object("About", canvas);
		// Hidden until the About button shows it.
		dialog.SetActive(false);
		AboutDialogController about = Scene.Add<AboutDialogController>(dialog);
		Toggle dataCollection = Scene.Object("DataCollection", dialog).AddComponent<Toggle>();
		// Turned on before the listener is added, so the handler isn't called for this start
		// value.
		dataCollection.isOn = true;
		dataCollection.onValueChanged.AddListener(about.DataCollectionToggleHandler);
		Scene.Set(about, "DataCollectionToggle", dataCollection);
		Scene.Set(about, "EULAButton", Scene.Button("EULA", dialog, about.EULAButtonHandler));
		Scene.Set(about, "TrademarkButton", Scene.Button("Trademarks", dialog, about.TrademarkButtonHandler));
		Scene.Button("Support", dialog, about.SupportButtonHandler);
		GameObject scrollView = Scene.Object("ScrollView", dialog);
		Scene.Set(about, "ScrollView", scrollView.AddComponent<ScrollRect>());
		Scene.Set(about, "ScrollViewContainer", Scene.Object("Content", scrollView));
		// Two pages, the same list for both stores.
		var eula = new List<TextAsset> { Resources.Load<TextAsset>("Legal/EULA_1"), Resources.Load<TextAsset>("Legal/EULA_2") };
		Scene.Set(about, "AppleEULA", eula);
		Scene.Set(about, "GoogleEULA", eula);
		GameObject pages = Scene.Object("Pages", dialog);
		Scene.Set(about, "PageContainer", pages);
		Scene.Set(about, "NextEULAButton", Scene.Button("NextPage", pages, about.NextEULAPageButtonHandler));
		Scene.Set(about, "PreviousEULAButton", Scene.Button("PreviousPage", pages, about.PreviousEULAPageButtonHandler));
		Scene.Set(about, "PageIndicator", Scene.Text("PageIndicator", pages));
		Scene.Set(about, "LegalPageFieldPrefab", Scene.Prefab("LegalPageField", go => go.AddComponent<Text>()).GetComponent<Text>());
		return dialog;
	}

	// A renderer with its (blank) material
	private static T Shown<T>(GameObject go) where T : Renderer
	{
		T renderer = go.AddComponent<T>();
		renderer.sharedMaterial = new Material();
		return renderer;
	}

	// A mesh (blank) and its renderer
	private static void Shape(GameObject go)
	{
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		Shown<MeshRenderer>(go);
	}

	// A legacy GUI element placed by its pixelInset (at the screen origin, scale 0)
	private static GUITexture Gui(string name, GameObject parent, float x, float y, float width, float height)
	{
		GameObject go = Scene.Object(name, parent);
		go.transform.localScale = Vector3.zero;
		GUITexture texture = go.AddComponent<GUITexture>();
		texture.pixelInset = new Rect(x, y, width, height);
		return texture;
	}

	private static GUIText Label(string name, GameObject parent, float x, float y)
	{
		GameObject go = Scene.Object(name, parent);
		GUIText text = go.AddComponent<GUIText>();
		text.pixelOffset = new Vector2(x, y);
		text.fontSize = 20;
		return text;
	}

	private static T Pane<T>(string name, GameObject parent, float x, float y, float width, float height) where T : SlidePane
	{
		T pane = Scene.Add<T>(Gui(name, parent, x, y, width, height).gameObject);
		// All panes lay out in this 1024x768 virtual space.
		pane.virtualWidth = 1024;
		pane.virtualHeight = 768;
		return pane;
	}

	// The print settings: the fields (Fld*) where the pane draws its controls, printer maker and model, size and units,
	// output, the local web server's port (in its own group, shown for that output), the connect button and messages
	private static SettingsPane Settings()
	{
		// Centred: 212 + 600 + 212 = 1024 and 134 + 500 + 134 = 768.
		SettingsPane settings = Pane<SettingsPane>("SettingsPane", null, 212, 134, 600, 500);
		GameObject go = settings.gameObject;
		Scene.Add<OAuthServer>(go);
		// Right edge 802 and top 624, 10 px inside the pane's 812 and 634.
		settings.CloseButton = Gui("CloseButton", go, 762, 584, 40, 40);
		Gui("FldPrintMaker", go, 232, 574, 170, 40);
		Gui("FldPrintName", go, 412, 574, 170, 40);
		Gui("FldOutput", go, 592, 574, 150, 40);
		string[] sizes = { "FldWidth", "FldDepth", "FldHeight" };
		for (int i = 0; i < 3; i++)
		{
			// Fields at x 232, 302 and 372, each 60 wide with 10 px gaps; their units labels sit
			// 10 px lower.
			Gui(sizes[i], go, 232 + 70 * i, 504, 60, 40);
			Label("TextUnits" + i, go, 232 + 70 * i, 494);
		}
		Label("TextDepth", go, 302, 464);
		Label("TextHeight", go, 372, 464);
		Gui("FldUnits0", go, 442, 504, 60, 40);
		Gui("FldUnits1", go, 512, 504, 60, 40);
		GameObject localWeb = Scene.Object("LocalWeb", go);
		// FldPort and WebMessageArea share the rectangles of ConnectButton and OauthMessageArea;
		// they sit in LocalWeb so the group can be switched as one.
		Gui("FldPort", localWeb, 592, 504, 150, 40);
		Gui("WebMessageArea", localWeb, 232, 154, 560, 60);
		Gui("ConnectButton", go, 592, 504, 150, 40);
		Gui("OauthMessageArea", go, 232, 154, 560, 60);
		return settings;
	}

	// The bottom bar: undo, redo, play, realize, scene mode, center camera, snapshot
	private static BottomCenterButtons BottomButtons(RealizerPane realizer, SnapshotPane snapshot)
	{
		GameObject go = Scene.Object("BottomCenterButtons");
		BottomCenterButtons bottom = Scene.Add<BottomCenterButtons>(go);
		// Snapshot and center camera share x 300; the rest follow every 72 px (64 wide, 8 px gaps)
		// up to 660.
		bottom.snapshotButton = Pane<ButtonPane>("SnapshotButton", go, 300, 10, 64, 64);
		bottom.centerCameraButton = Pane<ButtonPane>("CenterCameraButton", go, 300, 10, 64, 64);
		bottom.undoButton = Pane<UndoGUI>("UndoButton", go, 372, 10, 64, 64);
		// Only the undo button sets undo; the redo button keeps the default.
		bottom.undoButton.undo = true;
		bottom.redoButton = Pane<UndoGUI>("RedoButton", go, 444, 10, 64, 64);
		bottom.realizeButton = Pane<ButtonPane>("RealizeButton", go, 516, 10, 64, 64);
		bottom.sceneModeButton = Pane<ButtonPane>("SceneModeButton", go, 588, 10, 64, 64);
		bottom.playButton = Pane<PlayButton>("PlayButton", go, 660, 10, 64, 64);
		bottom.realizerGUI = realizer;
		bottom.snapshotPane = snapshot;
		return bottom;
	}

	private static SnapshotPane Snapshot(GameObject skyboxCamera)
	{
		// The same centred rectangle as the settings pane.
		SnapshotPane pane = Pane<SnapshotPane>("SnapshotPane", null, 212, 134, 600, 500);
		GameObject go = pane.gameObject;
		pane.snapshot = Gui("Snapshot", go, 232, 234, 560, 380);
		pane.mailButton = Gui("MailButton", go, 232, 154, 64, 64);
		pane.saveButton = Gui("SaveButton", go, 312, 154, 64, 64);
		pane.shareButton = Gui("ShareButton", go, 392, 154, 64, 64);
		pane.fbButton = Gui("FbButton", go, 472, 154, 64, 64);
		pane.twitterButton = Gui("TwitterButton", go, 552, 154, 64, 64);
		pane.skyboxCamera = skyboxCamera;
		// Full screen, with no parent.
		GUITexture flash = Gui("Flash", null, 0, 0, 1024, 768);
		pane.flash = Scene.Add<FlashComponent>(flash.gameObject);
		return pane;
	}

	// The print view: the panes (layout, download, upload), the Ferris wheel of build plates, the web server
	private static RealizerPane Realizer(SettingsPane settings, GameObject skyboxCamera)
	{
		GameObject go = Scene.Object("RealizerPane");
		RealizerPane realizer = Scene.Add<RealizerPane>(go);
		Scene.Add<WebServer>(go);
		realizer.settings = settings;
		realizer.skyboxCamera = skyboxCamera;
		realizer.partMaterial = new Material();
		realizer.plateMaterial = new Material();
		realizer.partScale = 1f / Const.PRINT_SIZE_RATIO; // plate millimetres to the wheel's units, as the parts' own
		realizer.makeButtonGrayed = new Texture2D(1, 1);
		GameObject wheel = Scene.Object("FerrisWheel");
		wheel.transform.position = new Vector3(3f, 2.3f, 0f);
		wheel.AddComponent<BoxCollider>();
		realizer.ferrisWheel = Scene.Add<FerrisWheel>(wheel);
		GameObject plate = Scene.Object("Plate", wheel);
		Shape(plate);
		plate.SetActive(false);
		// the help's close button: its persistent call PrintModeHelp.SetActive(false)
		GameObject help = Scene.Object("PrintModeHelp", go);
		Scene.Button("ClosePrintHelp", help, () => help.SetActive(false));
		// Hidden after its close button is made, so it starts closed.
		help.SetActive(false);
		Scene.Set(realizer, "printModeHelp", help);
		// the sprue screen's controls: its toggle, Print sprues, and a label, slider and value field for each setting
		realizer.sprueUIPrefab = Scene.Prefab("SprueUI", ui =>
		{
			SprueUI sprueUI = Scene.Add<SprueUI>(ui);
			sprueUI.uiToggle = Scene.Object("SprueToggle", ui).AddComponent<Toggle>();
			sprueUI.printSprueButton = Scene.Object("PrintSprues", ui).AddComponent<Button>();
			SmartPartUIManager controls = Scene.Add<SmartPartUIManager>(ui);
			// Twelve settings; the loop below fills each array to this length.
			controls.labels = new Text[12];
			controls.sliders = new Slider[12];
			controls.valueFields = new InputField[12];
			for (int i = 0; i < 12; i++)
			{
				controls.labels[i] = Scene.Text("SprueLabel" + i, ui);
				controls.sliders[i] = Scene.Object("SprueSlider" + i, ui).AddComponent<Slider>();
				controls.valueFields[i] = Scene.Object("SprueValue" + i, ui).AddComponent<InputField>();
			}
		});

		// A bar along the bottom of the screen, 100 high, holding the buttons below.
		SlidePane layout = Pane<SlidePane>("LayoutPane", go, 0, 0, 1024, 100);
		Gui("MakeButton", layout.gameObject, 900, 10, 80, 80);
		Gui("SplitByColor", layout.gameObject, 20, 10, 80, 80);
		Gui("AllParts", layout.gameObject, 110, 10, 80, 80);
		Gui("NoParts", layout.gameObject, 200, 10, 80, 80);
		Gui("Help", layout.gameObject, 710, 10, 80, 80);
		Gui("Settings", layout.gameObject, 800, 10, 80, 80);
		Scene.Add<AnimGUITexture>(Gui("SplitByColorAnimation", layout.gameObject, 20, 10, 80, 80).gameObject);
		Label("TimeText", layout.gameObject, 400, 60);
		Label("WeightText", layout.gameObject, 600, 60);
		SlidePane download = Pane<SlidePane>("DownloadPane", go, 212, 234, 600, 300);
		// The download and upload panes share a rectangle; each cancel button is centred, 472 + 40
		// = 512.
		Gui("CancelButton", download.gameObject, 472, 254, 80, 80);
		Label("URLText", download.gameObject, 232, 480);
		SlidePane upload = Pane<SlidePane>("UploadPane", go, 212, 234, 600, 300);
		Gui("CancelButton", upload.gameObject, 472, 254, 80, 80);
		Label("Text", upload.gameObject, 232, 480);
		Label("ProgPercent", upload.gameObject, 232, 420);
		// All three start hidden.
		foreach (SlidePane pane in new[] { layout, download, upload })
			pane.gameObject.SetActive(false);
		return realizer;
	}

	// A drawer: a wheel of items in a screen corner whose levels (DrawerLevel) open around it; its items are laid from arcStart
	// (degrees clockwise from up) a quarter turn counterclockwise (negative arc and spacing), across the screen's corner
	private static T Drawer<T>(string name, DrawerRoot.AnchorPosition anchor, float arcStart) where T : DrawerRoot
	{
		GameObject go = Scene.Object(name);
		// One unit ahead of the main camera's z of -7.
		go.transform.position = new Vector3(0f, 0f, -6f);
		Shape(go);
		T drawer = Scene.Add<T>(go);
		drawer.anchor = anchor;
		drawer.arcStart = arcStart;
		drawer.arc = -90f;
		drawer.rootRadius = 0.08f;
		drawer.levelWidth = 0.06f;
		drawer.itemScale = 0.8f; // of a level's width
		drawer.itemSpacing = -0.05f;
		drawer.arcOffset = new Vector3(0f, 0f, -0.001f);
		drawer.openTime = 0.3f;
		drawer.closeTime = 0.3f;
		drawer.shrinkTime = 0.2f;
		drawer.fadeTime = 0.3f;
		drawer.maxValue = 2f;
		drawer.hangTime = 3f;
		// The prefab names carry the drawer's name, so each drawer gets its own level and overlay
		// prefabs.
		drawer.levelObject = Scene.Prefab(name + "Level", level =>
		{
			Shape(level);
			Scene.Add<DrawerLevel>(level);
		});
		drawer.overlayObject = Scene.Prefab(name + "Overlay", overlay =>
		{
			Shape(overlay);
		});
		return drawer;
	}
}

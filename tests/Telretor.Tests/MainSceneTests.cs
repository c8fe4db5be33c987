/*
 * Drives the main scene after the terms are accepted, through presses, taps and keys, and checks
 * the mode StateControl keeps and which buttons are open. The selector comes first, with one entry
 * per indexed model and the editor's buttons closed, and a new model switches to model editing.
 * About pages the licence, opens the FAQ only while reachable, and stops recording events once
 * tracking is opted out. Back and Escape step out one mode at a time, and Escape in the selector
 * asks to quit.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The main scene as a person meets it after accepting the terms: the selector, the About dialog, touches and back.</summary>
public class MainSceneTests
{
	[Fact]
	public void SelectorComesFirstAndTheButtonsFollowTheMode()
	{
		App.Launch(typeof(MainSceneTests), nameof(SelectorAndEditor), App.NewDataFolder());
	}

	public static void SelectorAndEditor(string data)
	{
		App.StartMain(data);
		StateControl state = GameObject.FindWithTag(Tags.MANAGERS).GetComponent<StateControl>();
		ButtonPane back = GameObject.FindWithTag(Tags.MANAGERS).GetComponent<GUIController>().backButton;
		BottomCenterButtons bar = Object.FindObjectOfType<BottomCenterButtons>();
		Assert.Equal(Modes.selectorView, state.mode);
		// One gallery entry for each guid in the selector state's index.
		Assert.Equal(FileControl.SelectorState.ModelGuids.Count, Object.FindObjectsOfType<SelectorEntry>().Length);
		Assert.False(back.open || bar.undoButton.open || bar.snapshotButton.open || bar.realizeButton.open || bar.sceneModeButton.open);

		Player.Press("AddNewTab");
		Player.Press("NewCharacter");
		App.Frames(40);
		Assert.Equal(Modes.modelEditing, state.mode);
		Assert.True(back.open && bar.undoButton.open && bar.redoButton.open && bar.snapshotButton.open && bar.realizeButton.open && bar.sceneModeButton.open);
		// Play and centre-camera stay closed while a model is edited.
		Assert.False(bar.playButton.open || bar.centerCameraButton.open);
	}

	[Fact]
	public void AboutPagesTheEulaOpensTheFaqAndStopsTracking()
	{
		App.Launch(typeof(MainSceneTests), nameof(About), App.NewDataFolder());
	}

	public static void About(string data)
	{
		App.StartMain(data);
		Player.Press("AboutButton");
		App.Frames(1);
		Player.Press("EULA");
		App.Frames(1);
		Text page = GameObject.Find("PageIndicator").GetComponent<Text>();
		Assert.Equal("1/2", page.text);
		Player.Press("NextPage");
		App.Frames(1);
		Assert.Equal("2/2", page.text);
		Assert.Equal(Resources.Load<TextAsset>("Legal/EULA_2").text, GameObject.Find("Content").GetComponentInChildren<Text>().text);

		Player.Press("Support");
		Application.SetReachability(NetworkReachability.NotReachable);
		Player.Press("Support");
		// Support is pressed twice, the second time unreachable: one URL is opened, and the second
		// press shows the connection alert instead.
		Assert.Equal(new[] { Const.FaqUri.ToString() }, Engine.OpenedURLs);
		Assert.Contains(NativeUtil.Shown, s => s.Contains("Internet connection is not available"));

		Player.Press("DataCollection");
		Assert.True(UserSettings.Instance.OptOutOfTracking);
		Assert.NotEmpty(PlayerPrefs.GetString("prefs_player_settings_pb"));
		int recorded = Upsight.Recorded.Count;
		Player.Press("Background");
		Player.Press("BlueprintGalleryTab");
		App.Frames(5);
		Assert.Null(GameObject.Find("About"));
		// After the opt-out, closing About and switching tabs leave the event count unchanged.
		Assert.Equal(recorded, Upsight.Recorded.Count);
	}

	[Fact]
	public void TouchesReachTheButtonsAndBackAndEscapeGoBack()
	{
		App.Launch(typeof(MainSceneTests), nameof(TouchesAndBack), App.NewDataFolder());
	}

	public static void TouchesAndBack(string data)
	{
		App.StartMain(data);
		StateControl state = GameObject.FindWithTag(Tags.MANAGERS).GetComponent<StateControl>();
		Player.Press("AddNewTab");
		Player.Press("NewCharacter");
		App.Frames(40);
		BuildTests.Tap(new Vector2(620, 42)); // the scene-mode button
		Assert.Equal(Modes.sceneEditing, state.mode);
		BuildTests.Tap(new Vector2(50, 718)); // back
		Assert.Equal(Modes.modelEditing, state.mode);
		BuildTests.Tap(new Vector2(50, 718));
		// The second back leaves the editor, and its transition needs these 60 frames.
		App.Frames(60);
		Assert.Equal(Modes.selectorView, state.mode);
		Assert.False(GameObject.FindWithTag(Tags.MANAGERS).GetComponent<GUIController>().backButton.open);

		Player.Press("AddNewTab");
		Player.Press("NewJewelry");
		App.Frames(40);
		Input.PressKey(KeyCode.Escape);
		App.Frames(60);
		Assert.Equal(Modes.selectorView, state.mode);
		Input.PressKey(KeyCode.Escape);
		App.Frames(1);
		// Escape in the selector asks the engine to quit.
		Assert.True(Engine.QuitRequested);
	}
}

/*
 * Runs the app's start on a fresh data folder and checks what it writes and records. FirstLaunch
 * and NextLaunch are two launches on one folder, so the second sees the state the first left.
 * TermsGate pages the terms, checks that declining alerts and keeps the intro scene, and checks
 * that accepting stores the choice and loads the main scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class IntroTests
{
	[Fact]
	public void StartupLogsTheStartOnlyAfterTheFirstLaunchWasLogged()
	{
		string data = App.NewDataFolder();
		// Both launches share the folder; NextLaunch relies on FirstLaunch having run on it first.
		App.Launch(typeof(IntroTests), nameof(FirstLaunch), data);
		App.Launch(typeof(IntroTests), nameof(NextLaunch), data);
	}

	public static void FirstLaunch(string data)
	{
		App.StartMain(data);
		Assert.True(Startup.Complete);
		Assert.Equal(data, Const.PersistentDataPath);
		Assert.Equal(2, ((System.Collections.IDictionary)MiniJSON.Json.Deserialize(System.IO.File.ReadAllText(System.IO.Path.Combine(data, "SelectorPositions")))).Count);
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(data, "localstate.bin")));
		// Selector visits are filtered out, so only the start sequence is compared, in order.
		Assert.Equal(new[] { "first_launch", "tos_shown", "tos_accepted" }, Upsight.Recorded.Select(e => e.Split(' ')[0]).Where(e => e != "selector_entered"));
	}

	public static void NextLaunch(string data)
	{
		App.Start(data);
		App.Frames(5);
		// The first launch was already recorded, so this start records "startup" as its first
		// event.
		Assert.Equal("startup", Upsight.Recorded[0].Split(' ')[0]);
		Assert.Equal(Scenes.Main, Application.loadedLevelName);
	}

	[Fact]
	public void TermsGateHoldsTheMainSceneUntilAccepted()
	{
		App.Launch(typeof(IntroTests), nameof(TermsGate), App.NewDataFolder());
	}

	public static void TermsGate(string data)
	{
		App.Start(data);
		App.Frames(3);
		Assert.True(GameObject.Find("TermsDialog").activeSelf);
		var page = GameObject.Find("PageIndicator").GetComponent<UnityEngine.UI.Text>();
		Assert.Equal("1/2", page.text);
		Player.Press("NextPage");
		Assert.Equal("2/2", page.text);
		Player.Press("PreviousPage");
		Assert.Equal("1/2", page.text);

		Player.Press("Decline");
		App.Frames(10);
		Assert.Contains(NativeUtil.Shown, s => s.StartsWith("alert: License Agreement"));
		Assert.Equal(Scenes.Intro, Application.loadedLevelName);
		Assert.Equal(0, PlayerPrefs.GetInt("terms_conditions_saved_option"));

		Player.Press("Accept");
		App.Frames(3);
		Assert.Equal(1, PlayerPrefs.GetInt("terms_conditions_saved_option"));
		Assert.Equal(Scenes.Main, Application.loadedLevelName);
	}
}

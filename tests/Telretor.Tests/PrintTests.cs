using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The print view, its settings and the music switch saved with them.</summary>
public class PrintTests
{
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

/*
 * Runs the player from its command-line arguments for twenty frames with an Accept press, then
 * checks that it exits with 0 after loading the main scene and completing startup.
 */
using UnityEngine;
using Xunit;

public class PlayerTests
{
	[Fact]
	public void PlayerRunsTheIntroAndEndsByItself()
	{
		string data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "telretor-tests", "player");
		// Deleting the folder first means each run starts with no data left by an earlier run.
		if (System.IO.Directory.Exists(data))
			System.IO.Directory.Delete(data, true);
		Debug.Echo = false;

		int result = Player.Run(new[] { "--frames", "20", "--data", data, "--press", "Accept@5" });

		Assert.Equal(0, result);
		Assert.Equal(20, Engine.FrameCount);
		Assert.Equal(Scenes.Main, Application.loadedLevelName);
		Assert.True(Startup.Complete);
	}
}

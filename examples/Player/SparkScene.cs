using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Spark, the online gallery, in "TelretorMain": its sign-in (Spark.Auth), gallery and publishing (Spark.Drive) and their
/// screen (SparkUI) on the selector canvas: the status line, the sign-in popup, the Log in/Log out button, the legacy
/// New, Delete and Copy buttons whose textures it swaps; and the selector's Publish button.
/// </summary>
public static partial class Scenes
{
	private static void Spark(URLInvoker urlInvoker)
	{
		GameObject canvas = GameObject.Find("SelectorCanvas");
		GameObject go = Scene.Object("Spark", canvas);
		Spark.Auth auth = Scene.Add<Spark.Auth>(go);
		auth.urlInvoker = urlInvoker;
		Scene.Add<Spark.Drive>(go);
		SparkUI ui = Scene.Add<SparkUI>(go);
		GameObject status = Scene.Object("SparkStatus", go);
		GameObject popup = Scene.Object("SparkPopup", go);
		status.SetActive(false);
		popup.SetActive(false);
		// the sign-in button; its persistent call: Spark.Auth.Login
		Button login = Scene.Button("SparkLogin", go, auth.Login);
		Scene.Text("Label", login.gameObject);
		Scene.Set(ui, "statusPanel", status);
		Scene.Set(ui, "popupPanel", popup);
		Scene.Set(ui, "logoutButton", login);
		foreach (string name in new[] { "NewButton", "DeleteButton", "CopyButton" })
		{
			GameObject button = Scene.Object(name, go);
			button.AddComponent<GUITexture>().texture = new Texture2D(64, 64);
			Scene.Set(ui, name, button);
		}
		TableSelectorController selector = Object.FindObjectOfType<TableSelectorController>();
		Scene.Button("Publish", GameObject.Find("UtilPanel"), selector.PublishButtonHandler);
	}
}

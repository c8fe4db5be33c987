/*
 * Registers the intro and main scenes with the engine under their names, each with the method that
 * builds it. The intro build adds the startup object, a camera tagged MainCamera and a canvas
 * whose controller gets a hidden terms dialog. The dialog's scroll view, page list, buttons and
 * prefabs are handed to their controllers through Scene.Set by field name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The app's two scenes as the player loads them: the intro scene, which starts the app and holds the terms
/// dialog, and "TelretorMain", which the intro loads.
/// </summary>
public static partial class Scenes
{
	public const string Intro = "Intro";
	public const string Main = "TelretorMain";

	public static void Register()
	{
		Engine.RegisterScene(Intro, BuildIntro);
		Engine.RegisterScene(Main, BuildMain);
	}

	private static void BuildIntro()
	{
		Scene.Object("Startup").AddComponent<Startup>();
		Scene.Object("Intro Camera", null, "MainCamera").AddComponent<Camera>();

		GameObject canvas = Scene.Object("IntroCanvas");
		canvas.AddComponent<CanvasGroup>();
		var intro = canvas.AddComponent<IntroCanvasController>();

		GameObject dialog = Scene.Object("TermsDialog", canvas);
		// Built inactive; the intro controller receives it as TermsDialog at the end.
		dialog.SetActive(false);
		var terms = dialog.AddComponent<TermsAndConditions>();
		GameObject scrollView = Scene.Object("ScrollView", dialog);
		GameObject content = Scene.Object("Content", scrollView);
		// One two-page list serves both the Apple and the Google EULA fields, so either platform
		// gets EULA_1 and then EULA_2.
		var eula = new List<TextAsset> { Resources.Load<TextAsset>("Legal/EULA_1"), Resources.Load<TextAsset>("Legal/EULA_2") };
		Scene.Set(terms, "ScrollView", scrollView.AddComponent<ScrollRect>());
		Scene.Set(terms, "ScrollViewContainer", content);
		Scene.Set(terms, "AppleEULA", eula);
		Scene.Set(terms, "GoogleEULA", eula);
		Scene.Set(terms, "PageContainer", scrollView);
		Scene.Set(terms, "NextEULAButton", Scene.Button("NextPage", dialog, terms.NextEULAPageButtonHandler));
		Scene.Set(terms, "PreviousEULAButton", Scene.Button("PreviousPage", dialog, terms.PreviousEULAPageButtonHandler));
		Scene.Set(terms, "PageIndicator", Scene.Text("PageIndicator", dialog));
		Scene.Set(terms, "LegalPageFieldPrefab", Scene.Prefab("LegalPageField", go => go.AddComponent<Text>()).GetComponent<Text>());
		// Accept and Decline go to the intro controller rather than the dialog, while the paging
		// buttons stay with the dialog.
		Scene.Button("Accept", dialog, intro.AcceptTermsButtonHandler);
		Scene.Button("Decline", dialog, intro.DeclineTermsButtonHandler);

		Scene.Set(intro, "TermsDialog", dialog);
		Scene.Set(intro, "LoadingIndicatorPrefab", Scene.Prefab("LoadingIndicator"));
	}
}

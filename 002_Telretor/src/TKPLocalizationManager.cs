using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The app's texts by key, in English: the KEY=text lines of Resources/Localization/en. A text may hold the
/// string.Format places ({0} …) its callers fill.
/// </summary>
public class TKPLocalizationManager
{
	private static readonly TKPLocalizationManager instance = new TKPLocalizationManager("Localization/en");

	private readonly Dictionary<string, string> translations = new Dictionary<string, string>();

	public static TKPLocalizationManager Instance {
		get { return instance; }
	}

	private TKPLocalizationManager(string resourcePath)
	{
		TextAsset asset = Resources.Load<TextAsset>(resourcePath);
		foreach (string line in asset.text.Split('\n')) {
			int split = line.IndexOf('=');
			if (split > 0)
				translations[line.Substring(0, split)] = line.Substring(split + 1).TrimEnd('\r');
		}
	}

	// The key itself when it has no text.
	public string GetTranslationForKey(string key)
	{
		string text;
		return translations.TryGetValue(key, out text) ? text : key;
	}
}

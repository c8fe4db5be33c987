using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

/// <summary>
/// The purchase check of the part drawer: which kits, and so which parts, the user may build with.
/// A kit is the user's when the store has sold it to them (PurchaseCompleted, the store's purchase-complete path; the
/// store plug-in is absent here, so every kit is unpaid until that is called) or when it is one of the starter kits the
/// app gives every new user (FileControl.AddDefaultModels puts the universal figure and the heart necklace into the
/// gallery). The other names the drawer asks about are part types ("head", "links"...), no kits: nothing to buy.
/// A part is permitted when the part list of a kit the user has names it.
/// </summary>
public static class InventoryPermissions
{
	// The kits of the part drawer (PartDrawerRoot) by ring: a kit's part list is PartFilters/<ring>/<kit>/partlist
	private static readonly Dictionary<string, string> kitRings = new Dictionary<string, string> {
		{ "samurai", "character_kit" }, { "girl", "character_kit" }, { "raptor", "character_kit" }, { "elf", "character_kit" },
		{ "scorpion", "character_kit" }, { "skeleton", "character_kit" }, { "spider", "character_kit" }, { "mermaid", "character_kit" },
		{ "goggles", "character_kit" }, { "cobra", "character_kit" }, { "ninja", "character_kit" }, { "universal", "character_kit" },
		{ "heartnecklace", "jewelry_kit" }, { "idbracelet", "jewelry_kit" }, { "diamondring", "jewelry_kit" },
		{ "bracelet", "jewelry_kit" }, { "skullring", "jewelry_kit" }, { "necklace", "jewelry_kit" }
	};

	private static readonly string[] starterKits = { "universal", "heartnecklace" };

	private static readonly HashSet<string> purchasedKits = new HashSet<string>();

	public static bool IsKitPermitted(string name)
	{
		return !kitRings.ContainsKey(name) || Array.IndexOf(starterKits, name) >= 0 || purchasedKits.Contains(name);
	}

	public static bool IsPartPermitted(string partID)
	{
		foreach (KeyValuePair<string, string> kit in kitRings) {
			if (!IsKitPermitted(kit.Key))
				continue;
			TextAsset partList = Resources.Load<TextAsset>("PartFilters/" + kit.Value + "/" + kit.Key + "/partlist");
			if (partList == null)
				continue;
			List<object> parts = (Json.Deserialize(partList.text) as Dictionary<string, object>)["Parts"] as List<object>;
			foreach (object p in parts) {
				if (string.Empty + p == partID)
					return true;
			}
		}
		return false;
	}

	// The store's purchase-complete path: the kit is the user's from now on
	public static void PurchaseCompleted(string kitId)
	{
		purchasedKits.Add(kitId);
	}
}

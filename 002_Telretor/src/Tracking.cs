using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Analytics: every event of the app goes through here to Upsight, unless the user opted out in the About dialog.
/// The first event ever sent is preceded by the first-launch event; from then on Startup logs each start.
/// </summary>
public static class Tracking
{
	private const string FIRST_LAUNCH_LOGGED_KEY = "tracking_first_launch_logged";

	private static void Send(string eventName, Dictionary<string, object> properties = null)
	{
		// The opt-out is checked first, so while it holds nothing is sent, first launch included.
		// The first-launch event then goes out before the first event sent after opting back in.
		if (UserSettings.Instance.OptOutOfTracking)
			return;
		// GetInt answers 0 for a missing key, so a fresh install takes this branch.
		if (PlayerPrefs.GetInt(FIRST_LAUNCH_LOGGED_KEY) != 1)
		{
			// Stored before the event is recorded, so first_launch isn't repeated even if
			// recording throws.
			PlayerPrefs.SetInt(FIRST_LAUNCH_LOGGED_KEY, 1);
			Upsight.recordAnalyticsEvent("first_launch");
		}
		Upsight.recordAnalyticsEvent(eventName, properties);
	}

	private static Dictionary<string, object> Props(params object[] keyValues)
	{
		var properties = new Dictionary<string, object>();
		// Read as key, value pairs. A trailing key without a value is dropped, a repeated key
		// keeps its last value, and a key that isn't a string throws InvalidCastException.
		for (int i = 0; i + 1 < keyValues.Length; i += 2)
			properties[(string)keyValues[i]] = keyValues[i + 1];
		return properties;
	}

	public static void LogStartup() { Send("startup"); }
	public static void LogTOSShown() { Send("tos_shown"); }
	public static void LogTOSAccepted() { Send("tos_accepted"); }
	public static void LogTOSDeclined() { Send("tos_declined"); }
	public static void LogAnalyticsCollectionSwitched(string state) { Send("analytics_collection_switched", Props("state", state)); }
	public static void LogOpenPrintSettings() { Send("print_settings_opened"); }
	public static void LogClosePrintSettings() { Send("print_settings_closed"); }
	public static void LogEnterPrintView() { Send("print_view_entered"); }
	public static void LogLocalPrintHelpShown() { Send("local_print_help_shown"); }
	public static void LogPrinterTypeSelected(string maker, string type) { Send("printer_type_selected", Props("maker", maker, "type", type)); }
	public static void LogPrinterMenuClicks(string maker) { Send("printer_menu_click", Props("maker", maker)); }
	public static void LogOutputTypeSelected(string output) { Send("output_type_selected", Props("output", output)); }
	public static void LogAuthenticationSuccessful(string service) { Send("authentication_successful", Props("service", service)); }

	public static void LogUploadStarted(bool splitByColor, string maker, string type, string output, int partCount)
	{
		Send("upload_started", Props("split_by_color", splitByColor, "maker", maker, "type", type, "output", output, "parts", partCount));
	}

	/// <summary>
	/// Same event name as the overload above; this one adds plates, weight, time and scale.
	/// </summary>
	public static void LogUploadStarted(bool splitByColor, string maker, string type, string output, int plateCount, int partCount, string weight, string time, string scale)
	{
		Send("upload_started", Props("split_by_color", splitByColor, "maker", maker, "type", type, "output", output, "plates", plateCount, "parts", partCount, "weight", weight, "time", time, "scale", scale));
	}

	public static void LogUploadCompleted(bool splitByColor, string maker, string type, string output, int filesGenerated)
	{
		Send("upload_completed", Props("split_by_color", splitByColor, "maker", maker, "type", type, "output", output, "files", filesGenerated));
	}

	/// <summary>
	/// The enum goes by its name.
	/// </summary>
	public static void LogPartAddedFromScratch(string partID, bool connected, DrawerSource source) { Send("part_added_from_scratch", Props("part", partID, "connected", connected, "source", source.ToString())); }
	public static void LogPartAddedFromBlueprint(string blueprint, string partID, bool connected) { Send("part_added_from_blueprint", Props("blueprint", blueprint, "part", partID, "connected", connected)); }
	public static void PartFailedToConnect(string partID) { Send("part_failed_to_connect", Props("part", partID)); }
	public static void LogPartTrashed() { Send("part_trashed"); }
	public static void LogPartSwapped(string fromPart, string toPart) { Send("part_swapped", Props("from", fromPart, "to", toPart)); }
	public static void LogRotationGizmoUsed() { Send("rotation_gizmo_used"); }
	public static void LogContextWheelOpen() { Send("context_wheel_opened"); }
	public static void LogContextMenuClick(string item) { Send("context_menu_click", Props("item", item)); }
	/// <summary>
	/// selection is sent as passed, whatever its type.
	/// </summary>
	public static void LogTexturesApplied(string layer, object selection, bool inViewMode = false) { Send("textures_applied", Props("layer", layer, "selection", selection, "view_mode", inViewMode)); }
	public static void LogTexturesErased() { Send("textures_erased"); }
	public static void LogEnvironmentModified(string category, string name, bool applied) { Send("environment_modified", Props("category", category, "name", name, "applied", applied)); }
	public static void LogSceneModeEntered() { Send("scene_mode_entered"); }
	public static void LogSceneModeLeft() { Send("scene_mode_left"); }
	public static void LogSceneModeButtonPressed(string button, string mode) { Send("scene_mode_button", Props("button", button, "mode", mode)); }
	public static void LogEditModeButtonPressed(string button, string mode) { Send("edit_mode_button", Props("button", button, "mode", mode)); }
	public static void LogContructionButtonPressed(string button, string mode) { Send("construction_button", Props("button", button, "mode", mode)); }
	public static void LogSelectorEntered(string fromMode) { Send("selector_entered", Props("from", fromMode)); }
	public static void LogSelectorEntryModelButtonClicked(string button) { Send("selector_entry_button", Props("button", button)); }
	public static void LogSelectorDeleteConfirmed() { Send("selector_delete_confirmed"); }
	public static void LogSelectorItemDeleted() { Send("selector_item_deleted"); }
	public static void LogSelectorItemDuplicated() { Send("selector_item_duplicated"); }
	public static void LogSelectorItemCreated(string category) { Send("selector_item_created", Props("category", category)); }
	public static void LogSelectorNewCharacterClicked() { Send("selector_new_character"); }
	public static void LogSelectorNewJewelleryClicked() { Send("selector_new_jewellery"); }
	public static void LogEditorEntered() { Send("editor_entered"); }
	public static void LogConstructionModeEntered(string blueprint) { Send("construction_entered", Props("blueprint", blueprint)); }
	public static void LogConstructionModeResumed(string blueprint) { Send("construction_resumed", Props("blueprint", blueprint)); }
	public static void LogEnterDetailMode(string partID) { Send("detail_mode_entered", Props("part", partID)); }
	public static void LogSelectorTabClick(string tab) { Send("selector_tab_click", Props("tab", tab)); }
	public static void LogMaximumModelCountReached() { Send("maximum_model_count_reached"); }
	public static void LogScreenshotTaken() { Send("screenshot_taken"); }
	public static void LogScreenshotSaved() { Send("screenshot_saved"); }
	public static void LogScreenshotShareAttempt(string channel) { Send("screenshot_share_attempt", Props("channel", channel)); }
}

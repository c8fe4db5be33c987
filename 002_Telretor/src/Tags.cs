/// <summary>
/// The tags of the scene objects the app looks up (GameObject.FindWithTag) or tests (collider tag).
/// </summary>
public static class Tags
{
	public const string MANAGERS = "Managers";
	public const string AUDIO = "Audio";
	public const string MAIN_CAMERA = "MainCamera";
	public const string GRID_CUBE = "GridCube";
	public const string ROOT = "Root";
	public const string OVERLAY = "Overlay";
	public const string SELECTOR_CANVAS = "SelectorCanvas";
	public const string ENV_DRAWER = "EnvDrawer";
	public const string PLACEMENTCONTROL = "PlacementControl";
	public const string PROP_SOCKET = "PropSocket";
	public const string SUN_LIGHT = "SunLight";
	public const string SUN_BOUNCE = "SunBounce";
}

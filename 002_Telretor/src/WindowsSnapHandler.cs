/// <summary>
/// Whether the app is squeezed into a Windows Store snap view (StateControl shows its pause screen then). No snap view
/// exists on this platform, so it is never paused.
/// </summary>
public static class WindowsSnapHandler
{
	public static bool paused = false;
}

namespace Inv
{
	/// <summary>
	/// How Inventory.GetPart is asked for a part's mesh.
	/// </summary>
	[System.Flags]
	public enum PartFlags
	{
		ForPrint = 1,	// wanted now, for a print file: built at once if not yet cached
		Async = 2		// wanted soon, for the display: null until built (a part a frame), see IsPartReady
	}
}

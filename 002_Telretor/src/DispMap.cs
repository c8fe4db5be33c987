/// <summary>
/// A displacement image of the inventory (SimpleInventory.GetDispMap): a square of numTiles x numTiles tiles,
/// tileDim pixels each, heights 0..1 in pixes, row by row from the bottom (v = 0) up.
/// </summary>
public class DispMap
{
	public float[] pixes;
	public int numTiles;	// tiles in a row
}

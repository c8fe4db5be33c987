/// <summary>
/// A part and the index of one of its connectors (PartControl's open joints and sockets).
/// </summary>
public struct PartIndexPair
{
	public PartControl part;
	public int index;
}

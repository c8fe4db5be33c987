namespace Telretor
{
	/// <summary>
	/// One property (position, direction, transform …) of each of a part's connectors of one kind, by index.
	/// </summary>
	public interface IConnectorProperties<P>
	{
		int Length { get; }
		P this[int i] { get; set; }
		P PropertyAtIndex(int i);
	}
}

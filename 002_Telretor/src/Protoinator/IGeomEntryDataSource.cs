namespace Protoinator
{
	/// <summary>
	/// Reads what a printable part's file entry needs (GeomEntryBuilder) from a part of type T: saved data or a live part.
	/// </summary>
	public interface IGeomEntryDataSource<in T>
	{
		int PartID(T source);
		DisplacementMap DispMap(T source);
	}
}

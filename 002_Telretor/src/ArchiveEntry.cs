using System.Collections;
using System.Text;

/// <summary>
/// One file of a zip archive (ArchiveStreamer), its bytes made only when the archive is written.
/// </summary>
public abstract class ArchiveEntry
{
	public string entryName;
	public bool done;

	protected ArchiveEntry(string entryName)
	{
		this.entryName = entryName;
	}

	// The file's bytes, or null to leave it out.
	public abstract byte[] GetData();

	// The file written into sb (base64 text) step by step; sets done at the end.
	public abstract IEnumerator GetDataCoroutine(StringBuilder sb);

	public virtual bool HasDispMap { get { return false; } }
}

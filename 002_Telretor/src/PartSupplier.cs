using UnityEngine;

/// <summary>
/// The part prefabs, by part name (the part id, e.g. "00332"; an instance is named after it plus "(Clone)").
/// They live in Resources under the app's kit, Kits/0 (beside its models, Kits/0/Models), as Kits/0/Prefabs/&lt;name&gt;:
/// a prefab whose root has the PartControl. Null for a name that is no part.
/// </summary>
public static class PartSupplier
{
	private const string PREFAB_PATH = "Kits/0/Prefabs/";

	public static GameObject GetPart(string partName)
	{
		PartControl part = Resources.Load<PartControl>(PREFAB_PATH + partName);
		return part != null ? part.gameObject : null;
	}
}

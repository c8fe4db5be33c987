using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The base of the app's inventory (Inv.Inventory): the displacement images the texture layers tile parts with, by kit
/// and item, and the loading of part prefabs a frame at a time. A kit's images are the Resources textures
/// Kits/&lt;kit&gt;/DispMaps/&lt;item&gt;, read as grey heights; item 0 is no image (flat).
/// </summary>
public class SimpleInventory : MonoBehaviour
{
	/// <summary>
	/// Loads a part prefab a frame later, so that StructureLoader builds a structure part by part over frames.
	/// </summary>
	public class AsyncInventoryPartLoadingOperation
	{
		private readonly string partName;

		public GameObject Result { get; private set; }

		public AsyncInventoryPartLoadingOperation(string partName)
		{
			this.partName = partName;
		}

		public IEnumerator Start()
		{
			yield return null;
			Result = PartSupplier.GetPart(partName);
		}
	}

	private readonly Dictionary<long, DispMap> dispMaps = new Dictionary<long, DispMap>();

	// The image of a kit's item with tiles of 2^tileDimLog pixels: the texture's width in such tiles, resampled to them
	public DispMap GetDispMap(short kitID, short itemID, int tileDimLog)
	{
		long key = ((long)kitID << 40) | ((long)(ushort)itemID << 8) | (uint)tileDimLog;
		DispMap dispMap;
		if (dispMaps.TryGetValue(key, out dispMap))
			return dispMap;

		Texture2D image = itemID == 0 ? null : Resources.Load<Texture2D>("Kits/" + kitID + "/DispMaps/" + itemID);
		dispMap = new DispMap();
		dispMap.numTiles = image != null ? Mathf.Max(1, image.width >> tileDimLog) : 1;
		int side = dispMap.numTiles << tileDimLog;
		dispMap.pixes = new float[side * side];
		if (image != null) {
			for (int y = 0; y < side; y++) {
				for (int x = 0; x < side; x++) {
					dispMap.pixes[y * side + x] = image.GetPixelBilinear((x + 0.5f) / side, (y + 0.5f) / side).grayscale;
				}
			}
		}
		dispMaps[key] = dispMap;
		return dispMap;
	}
}

using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class DisplacementMap {
	/*
	** Displacement map data class within the Telretor code.
	** Once upon a time this class was a component just like any other.
	** Now it's pure data, no MonoBehaviour or anything special at all.
	**
	** Add new toplevel fields in the constructor.
	** Top level fields used to be Displacer member variables, globals.
	** They belong with the DisplacementMap concept, which is the data.
	** Displacer.cs is a UnityEngine.MonoBehaviour that uses DisplacementMap
	*/
	public int hTiles;
	public int wTiles;
	public ImageLayer [] layers;
	public int tileDim;
	public int height;
	public int width;
	public float [] pixes;
	string _hashString;
	bool [] dirty;
	bool someDirty;
	bool sharing;
	
	public DisplacementMap(int wTiles, int hTiles, int tileDim) {
		this.hTiles = hTiles;
		this.wTiles = wTiles;
		this.tileDim = tileDim;
		Initialize();
	}
	
	static public Dictionary<string, float[]> dispCache = new Dictionary<string, float[]>();

	static public bool IsValidDispmapSize(int width, int height) {
		return width >= 1 && width <= 64 && Mathf.IsPowerOfTwo(width) &&
		       height >= 1 && height <= 64 && Mathf.IsPowerOfTwo(height);
	}

	public void SetJSON(Dictionary<string, object> j_this) {
		int nlay = 0;
		List<object> j_layers = null;
		
		if (j_this.ContainsKey("layers")) {
			j_layers = (List<object>)j_this["layers"];
			nlay = j_layers.Count;
		} else {
			throw new Exception("No layers in Displacer JSON data");
		}
		
		if (nlay > 0) { // Got some layers. Use the dimensions from the first layer for this map.
			// actually it would be better for each layer to be responsible for checking its own tiling from a common texel tiling. whatever!
			Dictionary<string, object> layer0 = (Dictionary<string, object>)j_layers[0];
			int fileHTiles = Convert.ToInt32(layer0["tileRows"]);
			int fileWTiles = Convert.ToInt32(layer0["tileColumns"]);
	
			if (!IsValidDispmapSize(fileHTiles, fileWTiles)) {
				throw new Exception("Invalid tile rows and/or columns in Displacer JSON data");
			}
	
			wTiles = fileWTiles;
			hTiles = fileHTiles;
			Initialize();
			
			layers = new ImageLayer[nlay];
			for (int i = 0; i < nlay; i++) {
				layers[i] = new ImageLayer(0, 0, Inventory.global);
				layers[i].SetJSON((Dictionary<string, object>)j_layers[i]);
			}
			
			Cache();
		} else { // no layers
			Initialize();
		}
	}
	
	public Dictionary<string, object> GetJSON() {
		Dictionary<string, object> j_this = new Dictionary<string, object>(1);
		List<object> j_layers = new List<object>(this.layers.Length);
		for (int i = 0; i < this.layers.Length; i++) {
			j_layers.Add(this.layers[i].GetJSON());
		}
		j_this["layers"] = j_layers;
		return j_this;
	}
	
	public void Cache() {
		if (!Displacer.cacheDispMaps || IsEmpty()) {
			return;
		}
		string hash = HashString();
		if (!dispCache.TryGetValue(hash, out pixes)) {
			Update();
			dispCache[hash] = pixes;
		} else {
			SetDirty(false);
		}
		sharing = true;
	}
	
	public string HashString() {
	  if (_hashString != null) {
		return _hashString;
	  }
	  _hashString = (new Hasher()).Hash(hTiles).Hash(wTiles).Hash(tileDim).Hash(layers.Length).hashCode.ToString();
	  for (int i = 0; i < layers.Length; i++) {
		_hashString += layers[i].HashString();
	  }
	  return _hashString;
	}

	public void MarkDirty(int tx, int ty) {
		for (int j = ty - 1; j <= ty + 1; j++) {
			for (int i = tx - 1; i <= tx + 1; i++) {
				if (i >= 0 && i < wTiles && j >= 0 && j < hTiles) {
					dirty[j * wTiles + i] = someDirty = true;
				}
			}
		}
		_hashString = null;
	}
	
	public void SetDirty(bool setDirty) {
		for (int i = 0; i < dirty.Length; i++) {
			dirty[i] = setDirty;
		}
		someDirty = setDirty;
		_hashString = null;
	}
	
	public bool IsDirty() {
		return someDirty;
	}
	
	public bool IsDirty(int tx, int ty) {
		return dirty[ty * wTiles + tx];
	}
	
	public bool IsEmpty() {
		return (layers.Length == 0);
	}

	public void Reset() {
		Initialize();
	}
	
	public bool Update() { // reconstruct pixes array from layers, return false if nothing to be done
		if (!someDirty && pixes != null) {
			return false;
		}
		if (sharing || pixes == null) {
			if (pixes != null) {
				GCHack.Free();
			}
			pixes = new float[height * width];
			SetDirty(true);
			sharing = false;
		}

		for (int ty = 0; ty < hTiles; ty++) {
			for (int tx = 0; tx < wTiles; tx++) {
				int tileIdx = ty * wTiles + tx;
				if (dirty[tileIdx]) {
					dirty[tileIdx] = false;
					int tileDim = this.tileDim;
					int orgX = ty * tileDim * width + tx * tileDim;
					// Clear the tile to zero
					for (int y = 0; y < tileDim; y++) {
						int idx = orgX + y * width;
						for (int x = 0; x < tileDim; x++) {
							pixes[idx + x] = 0.0f;
						}
					}
					
					// Blend each layer into it
					for (int i = 0; i < layers.Length; i++) {
						ImageLayer layer = layers[i];
						layer.blendParam1 = (i == 0) ? 0.0f : layers[i-1].Weight(tx, ty);
						layer.DrawTile(pixes, (uint)tx, (uint)ty, tileDim);
					}
				}
			}
		}
		someDirty = false;
		return true;
	}

	public Vector3[] Displace(PartMesh part, float amount) {
		if (IsEmpty()) {
			return null;
		}
		if (pixes == null) {
			Debug.Log("Called Displace() on a DisplacementMap with no pixes (need to call Update?)");
			return null;
		}
		
		Vector3 [] vertices = part.verts;
		int n = vertices.Length;
		Vector2 [] uvs = part.uvs;
		Vector3 [] norms = part.dnorms; // displacer normal
		Vector3 [] displaced = new Vector3[part.verts.Length];

		for (int i = 0; i < n; i++) {
			int px = (int)(uvs[i][0] * width);
			int py = (int)(uvs[i][1] * height);
			if (px >= 0 && px < width && py >= 0 && py < height) {
				float v = pixes[py * width + px];
				Vector3 delta = amount * v * norms[i];
				// Keep displaced vertices from poking through the side of the part underfoot:
				// the z-value is not allowed to drop below 0.
				Vector3 displacedV = vertices[i] + delta;
				if (displacedV.z < 0) {
					displacedV.z = 0;
				}
				displaced[i] = displacedV;
			} else {
				displaced[i] = vertices[i];
			}
		}
		
		// Make movements jointwise
		int[] mvList = part.mvList;
		int l = mvList.Length;
		int j = 0;
		while (j < l) {
			int num = mvList[j++];
			float den = 1.0f / num;
			Vector3 sum = new Vector3(0.0f, 0.0f, 0.0f);
			int k = j;
			for (int i = 0; i < num; i++) {
				sum += displaced[mvList[k++]] * den;
			}
			for (int i = 0; i < num; i++) {
				displaced[mvList[j++]] = sum;
			}
		}
		
		GCHack.BigFree();
		
		return displaced;
	}
	
	public static void ClearCache() {
		GCHack.FreeTimes(dispCache.Count / 2);
		dispCache.Clear();
	}

	private void Initialize() {
		this.height = hTiles * tileDim;
		this.width = wTiles * tileDim;
		layers = new ImageLayer[0];
		dirty = new bool[hTiles * wTiles];
		sharing = false;
		pixes = null;
		SetDirty(true);
	}
}

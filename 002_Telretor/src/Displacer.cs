using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class Displacer : MonoBehaviour {

  // Serialized fields
	// References to a part using partID and geometry subdivision level
	[Tooltip("Initial number of tiles horizontally (tile columns), small powers of 2 only")]
	public int wTiles = 4;
	[Tooltip("Initial number of tiles vertically (tile rows), small powers of 2 only")]
	public int hTiles = 4;

	
	public int partID;
	public int subdivLevel;
	public float weight; // of blend between map and its underlay
	public float time; // of animation simulation

  // The Displacer is just a bridge between Unity and final Telretor code.
	private DisplacementMap dispMap;
	private int lastEffSubdivLevel;
	private int stateHash = -1;
	private string dispHash = string.Empty;

  public DisplacementMap DispMap {
		get {
			return dispMap;
		}
	}

	// Runtime state
	const string REFSTR = "_refs ";

	private MeshFilter mf;
	private PartMesh part;
	private bool waitingForPart;
	private Vector3 meshSize = Vector3.zero;
	private float timeLastChanged; // used to throw away old PartMesh after a while

	// Experimental global settings

	// Options for optimization and testing
	/// Set to true to disable all displacement, a nuke switch for testing
	public static bool totalNerf = false;
	/// cacheDispMaps make sure displacement textures loaded, created, modified, and cached.
	public static bool cacheDispMaps = true;
	/// Set to true to enable mesh caching, false to disable
	/// mesh caching and deferred destruction
	public static bool cacheMeshes = true;
	/// Whether or not to calculate normals.
	public static bool bumpMap = false;

	/// Size of displacement maps made from screenshots
	public static int SCREEN_TILEDIM = 32;
	/// How much of a grid square to displace by full scale of an effect layer
	private static float DISPLACE_AMOUNT = 1.0f;
	/// Flags to use when querying Inventory class for PartMeshes
	private static Inv.PartFlags GETPART_FLAGS = Inv.PartFlags.Async;

  public static Dictionary<string, Mesh> meshCache = new Dictionary<string, Mesh>();
  
  /// How long displacer should wait after changing the mesh before recalculating normals.
	public static float MAXDIRTYTIME = 0.1f;
	/// A placeholder for waiting when the mesh cache hasn't been primed with the Displacee that we need to wait for.
	public static Mesh WAITPROXY = new Mesh();
	public static bool immediateDestroy = true;
	
	public static float GetDisplacementAmount(Vector3 meshSize) {
		float size = meshSize.x + meshSize.y + meshSize.z;
		// Example: a size of (2,1,1) sums to 4, giving 1.0 * 0.04 = 0.04.
		return DISPLACE_AMOUNT * (0.01f * size);
	}
	
	public void SetJSON(Dictionary<string, object> j_this) {
		if (!enabled) {
			Debug.Log("Warning: call to SetJSON on disabled Displacer was ignored");
			return;
		}
		
	  dispMap.SetJSON(j_this);
	  Cache();
		
		if (this.dispMap.wTiles != this.wTiles || this.dispMap.hTiles != this.hTiles) {
		  // The warning is skipped when both dimensions are 0.
		  if (this.wTiles != 0 || this.hTiles != 0) {
			  Debug.Log("Warning: tile dimensions from JSON don't match Displacer, in part " + partID);
		  }
		}
	}
	
	public Dictionary<string, object> GetJSON() {
		return dispMap.GetJSON();
	}
	
	public void Cache() {
		if (!cacheMeshes || !enabled || dispMap == null) return;
		dispMap.Cache();
		string thisMesh = HashString();
		Mesh meshHit = null;
		bool hitCache = meshCache.TryGetValue(thisMesh, out meshHit);
		
		if (!hitCache || meshHit == null) {
			if (!dispMap.IsEmpty()) {
  				Update();
  				if (waitingForPart) {
					// WAITPROXY in the cache tells other Displacers with the same hash that a part
					// is already loading. They then wait instead of building their own mesh.
					meshCache[thisMesh] = WAITPROXY;
				} else {
					meshCache[thisMesh] = mf.sharedMesh;
				}
			}
		} else if (meshHit == WAITPROXY) {
			waitingForPart = true;
		} else {
			ShareExistingMesh(meshHit);
		}
	}

	public string HashString() {
		return HashCode().ToString() + "/" + dispMap.HashString();
	}

	int HashCode() { // does not include displacement map state; that goes separately.
		return (new Hasher()).Hash(wTiles).Hash(hTiles).Hash(partID).Hash(effectiveSubdivLevel).hashCode;
	}
	
	public static void SetImmediateDestroy(bool immediate) {
		immediateDestroy = immediate;
	}
	
	public static bool IsImmediateDestroy() {
		return immediateDestroy;
	}
	
	public static bool ImmediateDestroy {
		get  { return immediateDestroy; }
		set { immediateDestroy = value; }
	}

	public static void ClearCaches() {
		DisplacementMap.ClearCache();
		DestroyUnusedMeshes();
		meshCache.Clear();
	}

	// Convention: refcount as a 'suffix' to the mesh name buried somewhere in the the other copies of the mesh name, along with a distinguishing prefix
	// which should never end with a number (unless you want the number to be a refcount).
	// When a mesh reference count reaches zero, with ImmediateDestroy enabled, the mesh is immediately destroyed upon removing the last reference
	
	// REF COUNT > 0 INVARIANT:  An in-flight mesh whose reference count is zero will be destroyed.  With ImmediateDestroy disabled, it is put in the cache so that it does
	// not cause a GC spike at request time.  When ImmediateDestroy is on, this method causes the mesh to be destroyed.
	public static void DestroyUnusedMeshes() {
		List<string> zeroRefs = new List<string>(meshCache.Count);
		string k = null;
		foreach (string curK in meshCache.Keys) {
		  k = curK;
			if (RefCount(meshCache[k]) == 0)
				zeroRefs.Add(k);
		}
		// Keys are collected first because removing from a Dictionary while enumerating its Keys
		// throws.
		foreach (string curZeroK in zeroRefs) {
	    k = curZeroK;
			UnityEngine.Object.Destroy(meshCache[k]);
			meshCache.Remove(k);
		}
	}

	public void Awake() {
		if (totalNerf) {
			enabled = false;
			return;
		}
		
		mf = GetComponent<MeshFilter>();
		if (mf == null) {
			Debug.Log("No MeshFilter component, nothing to displace");
			enabled = false;
			return;
		}
		if (RefCount(mf.sharedMesh) >= 0) {
			AddRef();
		}

    awoke = true;
		if (DisplacementMap.IsValidDispmapSize(wTiles, hTiles)) {
        dispMap = new DisplacementMap(wTiles, hTiles, SCREEN_TILEDIM);  
		} else {
			if (wTiles > 0 && hTiles > 0) {
				Debug.Log("Invalid wTiles and/or hTiles (must be a smallish power of two)");
			}
			// A 1x1 map keeps HashString and Cache working on a disabled Displacer.
			dispMap = new DisplacementMap(1, 1, SCREEN_TILEDIM); // hack so that mesh caching works
			enabled = false;
		}
	}

	private float effectiveSubdivLevel {
		get {
		  if (dispMap == null) {
		    return 0; // Not even initialized!
		  }
			return (dispMap.layers.Length > 0 && enabled && wTiles > 0 && hTiles > 0 && !bumpMap) ? subdivLevel : 0;
		}
	}

	float dirtyTime;
	bool awoke;

	public void Update() {

		float now = Time.time;
		
		// The PartMesh is released 5 seconds after the last mesh change. A later change fetches it
		// again through GetPartAtLevel.
		if (part != null && now - timeLastChanged > 5.0f) {
			part = null;
		}

		// if not dirty and there are no updates, skip
		if (effectiveSubdivLevel == 0.0f && lastEffSubdivLevel == 0) {
			return;
		}
		
		// when effective subdiv level has gone from 0 we care, so use last level
		lastEffSubdivLevel = (int)effectiveSubdivLevel;

		string lastHash = stateHash.ToString() + "/" + dispHash;
		int hashCode = HashCode();
		bool stateChange = !(hashCode == stateHash);
		stateHash = hashCode;
		
		// determine if any update needed
		
		string hashString = dispMap.HashString();
		bool dispChange = (hashString != dispHash);
		dispHash = hashString;
    if (dispChange) {
      dispMap.Update();
    }
		
		// && binds tighter than ||, so this reads as stateChange || (dispChange && part == null).
		if (stateChange || dispChange && part == null) {
			GetPartAtLevel((int)effectiveSubdivLevel);
		}
		
		if (waitingForPart) {
			if (Inventory.global.IsPartReady(0, partID, (int)effectiveSubdivLevel)) {
				timeLastChanged = now;
				string thisHash = HashString();
				
				Mesh meshHit = null;
				bool hitCache = meshCache.TryGetValue(thisHash, out meshHit);
				
				if (hitCache && meshHit != null && meshHit != WAITPROXY) { // if this is a repeated call to this code and it turns out we have the mesh in memory another way, back out early without allocation
					ShareExistingMesh(meshHit);
				} else {

					GetPartAtLevel((int)effectiveSubdivLevel); // updates PartMesh from inventory
					CreateMeshFromPart();
					// Only an existing entry, such as WAITPROXY, is overwritten here. A miss adds
					// nothing.
					if (hitCache) { // if repeated call, avoid new allocation
						meshCache[thisHash] = mf.sharedMesh;
					}
				}
				waitingForPart = false;
			}
			return;
		}

		if ((stateChange || dispChange) && part != null) { // something changed our mesh
			timeLastChanged = now;
			if (stateChange) {
				CreateMeshFromPart();
			} else { // new displacement map, but otherwise the same mesh
				BreakSharing(lastHash);
			}
			mf.sharedMesh.vertices = DisplacedVertices();
			// Set only at the first change of a burst, so normals are recalculated MAXDIRTYTIME
			// after that first change, not after the last one.
			if (dirtyTime == 0.0f) {
				dirtyTime = Time.time;
			}
		}

		if (dirtyTime > 0.0f && Time.time - dirtyTime >= MAXDIRTYTIME) {
			mf.sharedMesh.RecalculateNormals();
			dirtyTime = 0.0f;
		}
	}

	private void GetPartAtLevel(int level) {
		// Only levels 0 through 6 are accepted.
		if (level < 0 || level > 6) {
			Debug.Log("Invalid displacement level");
			return;
		}

		if (partID == 0) {
			waitingForPart = false;
			Debug.Log("No partID, no subdivision");
			return;
		}
		if (Inventory.global == null) {
			Debug.Log("No Inventory.global (Inventory script needs to be attached to some global GameObject)");
			return;
		}
		part = Inventory.global.GetPart(0, partID, level, GETPART_FLAGS);
		// A null part is treated as not ready, and Update then polls IsPartReady.
		waitingForPart = (part == null);
	}

	private void BreakSharing(string oldHash) {
		string meshName = mf.sharedMesh.name;
		if (meshName.StartsWith(REFSTR)) { // handle sharing
			// The mesh name "_refs N" holds the count of Displacers sharing it. When N is 1 no
			// other Displacer sees the mesh, so it is displaced in place and only its old cache
			// key is dropped, because that key no longer describes the contents.
			int refs = System.Convert.ToInt32(meshName.Substring(REFSTR.Length));
			if (refs == 1) { // not shared, mesh should be reused
				meshCache.Remove(oldHash);
				return;
			}
		}
		CreateMeshFromPart(); // make new mesh, old one might get destroyed eventually
	}
	
	private void ShareExistingMesh(Mesh mesh) {
		if (mf.sharedMesh == mesh) { // no change needed
			return;
		}
		// RemoveRef and AddRef act on whatever mf.sharedMesh is at the time of the call. The old
		// mesh must lose its reference before the swap, and the new one gains it after.
		RemoveRef();
		mf.sharedMesh = mesh;
		AddRef();
		stateHash = HashCode();
		dispHash = dispMap.HashString();
		UpdateMeshSize();
		dirtyTime = 0.0f;
	}

	private void CreateMeshFromPart() {
		RemoveRef();
		Mesh mesh = new Mesh();
		mesh.name = REFSTR + "1";
		UpdateMeshSize();
		mesh.vertices = DisplacedVertices();
		mesh.triangles = part.tids;
		mesh.uv = part.uvs;
		mesh.RecalculateNormals();
		dirtyTime = 0.0f;
        mf.sharedMesh = mesh;
	}

	private void UpdateMeshSize() {
		var partData = Inventory.global.GetPartData(0, partID);
		if (partData != null) {
			meshSize = partData.maxBounds - partData.minBounds;
		} else {
			Debug.Log("Unexpected, no PartData, cannot update meshsize");
		}
	}

	private void AddRef() {
		int refCount = RefCount(mf.sharedMesh);
		if (refCount >= 0) {
			mf.sharedMesh.name = REFSTR + (refCount + 1);
		}
	}

	private void RemoveRef() {
		int refCount = RefCount(mf.sharedMesh);
		if (refCount >= 1) {
			refCount--;
			mf.sharedMesh.name = REFSTR + refCount;
			if (refCount == 0) {
				if (immediateDestroy) {
					UnityEngine.Object.Destroy(mf.sharedMesh);
				} else {
					// With deferred destruction the unreferenced mesh stays under the current hash
					// until DestroyUnusedMeshes or a later cache hit.
					meshCache[HashString()] = mf.sharedMesh; // keep it around in case we're about to get it again real fast
				}
			}
		} else if (refCount == 0) {
			Debug.Log("Warning: reference count already 0 at RemoveRef!");
		}
	}
	
	// n.b., refcount continuously reported as -1 at exit. I don't know why, but it seems stable.
	static private int RefCount(Mesh mesh) {
		// Any mesh whose name lacks the prefix, such as an imported asset, or a null mesh, counts
		// as -1. Such meshes are never counted or destroyed here. Example: "_refs 3" gives 3.
		if (mesh != null && mesh.name.StartsWith(REFSTR)) {
			return System.Convert.ToInt32(mesh.name.Substring(REFSTR.Length));
		}
		return -1;
	}

	// Return the displaced vertices from map state, or original vertices if no maps.
	private Vector3[] DisplacedVertices(){
			return dispMap.IsEmpty() ? part.verts : dispMap.Displace(part, GetDisplacementAmount(meshSize));
	}
	
	/// Fix for preventing Unity from throwing exceptions when destroying
	/// the game while a PartMesh is in NativeHelpers as a mesh.
	/// This function handles destroying a mesh if it is shared
	public void OnDestroy() {
		// RemoveRef needs mf, and awoke stays false when Awake returned early because of totalNerf
		// or a missing MeshFilter.
		if (awoke) RemoveRef(); // call callee unless never awoke
	}

	// True if this Displacer has something to do.
	public bool CanDisplace() {
		return (hTiles != 0 && wTiles != 0);
	}
}

// The app's scripts name the inventory bare, without `using Inv` (StateControl, Displacer, DisplacementMap, TexPaint),
// and RealizerPane through its alias of Inv.Inventory: both are this one class.
global using Inv;

using System.Collections.Generic;
using UnityEngine;

namespace Inv
{
	/// <summary>
	/// The inventory of kit parts: their meshes as PartMeshes, for displacing parts on screen (Displacer) and for the
	/// print files (RealizerPane), each at a subdivision level, and their bounds. Level 0 is the mesh of the part
	/// prefab's MeshFilter; level n is level 0 after n passes of Geometry.Tesselate. Built meshes are kept until Timeout
	/// lets go of the unused ones. It sits on the managers object (StateControl); Inventory.global is it.
	/// </summary>
	public class Inventory : SimpleInventory
	{
		public class PartData
		{
			public Vector3 minBounds;
			public Vector3 maxBounds;
		}

		private class CachedPart
		{
			public int kit, partID, level;
			public PartMesh mesh;
			public float lastUsed;
		}

		// Subdivided as prints are (GeomFileEntry): edges over 0.5 mm at print size (part units x50) are split where the
		// displacement normals are long enough, one pass a level, within the vertex and triangle room of a print
		private const float MAX_EDGE_LENGTH = 0.5f / 50;
		private const float MIN_NORMAL_LENGTH = 0.01f;
		private const int MAX_VERTS = 120000;
		private const int MAX_TIDS = 600000;

		public static Inventory global;

		private readonly Dictionary<long, CachedPart> parts = new Dictionary<long, CachedPart>();
		private readonly Dictionary<long, PartData> partData = new Dictionary<long, PartData>();
		private readonly Queue<CachedPart> loading = new Queue<CachedPart>();

		public Inventory Instance { get { return global; } }

		public void Awake()
		{
			global = this;
		}

		// Builds one of the parts asked for with PartFlags.Async each frame
		public void Update()
		{
			if (loading.Count > 0) {
				CachedPart cached = loading.Dequeue();
				if (cached.mesh == null)
					Build(cached);
			}
		}

		private static long Key(int kit, int partID, int level)
		{
			return ((long)kit << 40) | ((long)(uint)partID << 8) | (uint)level;
		}

		// The prefab of a part. The app has one kit, 0, whose parts PartSupplier gives by name: the id in five digits
		public PartControl GetPartObject(int partID)
		{
			GameObject prefab = PartSupplier.GetPart(partID.ToString("00000"));
			return prefab != null ? prefab.GetComponent<PartControl>() : null;
		}

		public PartMesh GetPart(int kit, int partID, int level, PartFlags flags)
		{
			long key = Key(kit, partID, level);
			CachedPart cached;
			if (!parts.TryGetValue(key, out cached)) {
				cached = new CachedPart { kit = kit, partID = partID, level = level };
				parts[key] = cached;
			}
			cached.lastUsed = Time.time;
			if (cached.mesh == null) {
				if ((flags & PartFlags.Async) != 0) {
					if (!loading.Contains(cached))
						loading.Enqueue(cached);
				} else {
					Build(cached);
				}
			}
			return cached.mesh;
		}

		public bool IsPartReady(int kit, int partID, int level)
		{
			CachedPart cached;
			return parts.TryGetValue(Key(kit, partID, level), out cached) && cached.mesh != null;
		}

		// The bounds of a part's mesh, null if there is no such part
		public PartData GetPartData(int kit, int partID)
		{
			long key = Key(kit, partID, 0);
			PartData data;
			if (!partData.TryGetValue(key, out data)) {
				PartMesh mesh = GetPart(kit, partID, 0, PartFlags.ForPrint);
				if (mesh == null)
					return null;
				data = new PartData();
				data.minBounds = data.maxBounds = mesh.numVerts > 0 ? mesh.verts[0] : Vector3.zero;
				for (int i = 1; i < mesh.numVerts; i++) {
					data.minBounds = Vector3.Min(data.minBounds, mesh.verts[i]);
					data.maxBounds = Vector3.Max(data.maxBounds, mesh.verts[i]);
				}
				partData[key] = data;
			}
			return data;
		}

		public void Timeout(int count)
		{
			Timeout(count, Time.time);
		}

		// Lets go of up to count meshes last asked for before time (not those waiting to be built)
		public void Timeout(int count, float time)
		{
			List<long> unused = new List<long>();
			foreach (KeyValuePair<long, CachedPart> entry in parts) {
				if (unused.Count < count && entry.Value.lastUsed < time && !loading.Contains(entry.Value))
					unused.Add(entry.Key);
			}
			foreach (long key in unused)
				parts.Remove(key);
		}

		private void Build(CachedPart cached)
		{
			cached.mesh = cached.level == 0 ? FromPrefab(cached.partID) : Subdivide(GetPart(cached.kit, cached.partID, 0, PartFlags.ForPrint), cached.level);
		}

		// Level 0: the mesh of the part prefab's MeshFilter, its normals the displacement normals
		private PartMesh FromPrefab(int partID)
		{
			PartControl prefab = GetPartObject(partID);
			GameObject meshObject = prefab != null ? prefab.gameObject.GetMeshFilterChild() : null;
			if (meshObject == null)
				return null;
			Mesh mesh = meshObject.GetComponent<MeshFilter>().sharedMesh;
			PartMesh part = new PartMesh();
			part.verts = mesh.vertices;
			part.numVerts = part.verts.Length;
			part.tids = mesh.triangles;
			part.numTids = part.tids.Length;
			part.uvs = mesh.uv;
			part.dnorms = mesh.normals;
			part.masterMap = Geometry.CreateMasterMap(part.verts);
			part.enMap = new int[part.numTids];
			Geometry.CreateEdgeNeighborMap(ref part);
			part.mvList = Geometry.CreateMultiVertexList(part.masterMap);
			return part;
		}

		// Level n: level 0 after n passes of tesselation
		private static PartMesh Subdivide(PartMesh basePart, int level)
		{
			if (basePart == null)
				return null;
			int allocVerts = Mathf.Max(basePart.numVerts, Mathf.Min(MAX_VERTS, basePart.numVerts << (2 * level)));
			int allocTids = Mathf.Max(basePart.numTids, Mathf.Min(MAX_TIDS, basePart.numTids << (2 * level)));
			PartMesh part = new PartMesh().DeepCopyFrom(basePart, allocVerts, allocTids, 1, false);
			Geometry.Tesselate(part, MAX_EDGE_LENGTH, MIN_NORMAL_LENGTH, level);
			part.ShrinkToFit();
			part.mvList = Geometry.CreateMultiVertexList(part.masterMap);
			return part;
		}
	}
}

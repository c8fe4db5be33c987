using UnityEngine;
using System.Collections.Generic;

public class MeshUtils : MonoBehaviour {

	public MeshUtils() {
	}

	/// <summary>
	/// Longest triangle edge over all submeshes; 0 for a mesh with no triangles.
	/// </summary>
	public static float MaxEdgeLength(Mesh mesh) {
		Vector3[] v 	= mesh.vertices;
		int[] tris 		= mesh.triangles;
		
		float maxLen	= 0.0f;
		for(int i = 2; i < tris.Length; i+=3) {
			// compute edge lengths
			Vector3 e0	= v[tris[i-2]];
			Vector3 e1	= v[tris[i-1]];
			Vector3 e2	= v[tris[i]];
			float d0	= (e0 - e1).magnitude;
			float d1	= (e1 - e2).magnitude;
			float d2	= (e2 - e0).magnitude;
			maxLen 		= Mathf.Max(maxLen, d0);
			maxLen 		= Mathf.Max(maxLen, d1);
			maxLen 		= Mathf.Max(maxLen, d2);
		}
		return maxLen;
	}


// --------- VERTEX MANIPULATION CODE -------------
	// copy internal data between meshes
	public static void CopyMesh(Mesh fromMesh, Mesh toMesh) {
		// Clearing first avoids clashes between the new vertices and the old triangle indices.
		// Only positions, normals, the first UV set and submesh triangles carry over.
		toMesh.Clear();
		toMesh.vertices 		= fromMesh.vertices;
		toMesh.normals 			= fromMesh.normals;
		toMesh.uv 				= fromMesh.uv;
		toMesh.subMeshCount 	= fromMesh.subMeshCount;
		for(int i = 0; i < fromMesh.subMeshCount; ++i) {
			toMesh.SetTriangles(fromMesh.GetTriangles(i), i);
		}
	}

	// @return: how many triangles make up the mesh, over all submeshes
	public static int MeshNumTriangles(Mesh mesh) {
		int count	= 0;
		for(int i = 0; i < mesh.subMeshCount; ++i) { // for each sub-mesh
			count 	+= mesh.GetTriangles(i).Length;
		}
		// For example, submeshes with 36 and 6 indices give 42 / 3 = 14.
		return count / 3;
	}

	// @param mesh: the mesh to compute area and volume for
	// @param scale: scale the mesh before computing area and volume
	// @return: an array where element 0 is the area and 1 is the volume
	public static float[] MeshAreaAndVolume(Mesh mesh, float scale) {
		float area 				= 0f;
		float volume 			= 0f;
		Vector3[] vertices 		= mesh.vertices;
		int[] triangles 		= mesh.triangles;
		for(int i = 2; i < triangles.Length; i += 3 ){
			// compute volume
			Vector3 p1			= vertices[triangles[i-2]] * scale;
			Vector3 p2			= vertices[triangles[i-1]] * scale;
			Vector3 p3			= vertices[triangles[i]] * scale;
			// Each term is six times the signed volume of the tetrahedron from the origin to the
			// triangle, so the sum is a true volume only for a closed mesh, and its sign follows
			// the winding order.
			volume 				+= Vector3.Dot(Vector3.Cross(p1, p2), p3);
			// compute area
			Vector3 side1 		= p2 - p1;
		    Vector3 side2 		= p3 - p1;
		    // The cross product's magnitude is twice the triangle's area: (0,0,0), (1,0,0),
		    // (0,1,0) gives 1, halved to 0.5. Area grows with scale squared, volume with scale
		    // cubed.
		    area 				+= Vector3.Cross(side1, side2).magnitude;
		}
		
		return new float[]{ area / 2.0f, volume / 6.0f };
	}



	// replace existing mesh's data with arguments. It's assumed the number of triangles is unchanged
	// but the triangles may be shuffled / duplicated among different submeshes
	public static void UpdateMesh(Mesh mesh, Vector3[] nv, List<int[]> newTris, Vector2[] nu, Vector3[] nn) {
		int numSubMeshes 				= newTris.Count;
		// Clearing before setting vertices, and setting subMeshCount before SetTriangles, keeps
		// indices from referencing a vertex array of the wrong size; uv and normals need nv.Length
		// entries.
		mesh.Clear();
		// set new vertex data
		mesh.vertices					= nv;
		mesh.subMeshCount 				= numSubMeshes;
		for(int j = 0; j < numSubMeshes; ++j) {
			mesh.SetTriangles(newTris[j], j);
		}
		mesh.uv 						= nu;
		mesh.normals					= nn;
	}

	public static float MaxSize(Mesh mesh) {
		Bounds b 						= mesh.bounds;
		Vector3 bSize					= b.size;
		// Largest side of the local-space bounding box.
		return Mathf.Max(bSize.x, Mathf.Max(bSize.y, bSize.z));
	}

	public static Rect UVExtents(Vector2[] UVs, int[] tris) {
		float minX 						= Mathf.Infinity, maxX = Mathf.NegativeInfinity, minZ = Mathf.Infinity, maxZ = Mathf.NegativeInfinity;
		// Only UVs referenced by tris count; an empty tris gives an infinite position and a
		// negative infinite size.
		foreach(int i in tris) {
			Vector2 uv 					= UVs[i];
			minX 						= Mathf.Min(uv.x, minX);
			maxX 						= Mathf.Max(uv.x, maxX);
			minZ 						= Mathf.Min(uv.y, minZ);
			maxZ 						= Mathf.Max(uv.y, maxZ);
		}
		return new Rect(minX, minZ, maxX-minX, maxZ-minZ);
	}

	public static bool BoundUVs(Mesh mesh, bool log) {
		bool changed 									= false;
		// mesh.uv returns a copy, so changes take effect only when written back.
		Vector2[] newUV									= mesh.uv;
		for(int i = 0; i < newUV.Length; ++i) {
			if(newUV[i][0] < 0.0f) {
				newUV[i][0]								= 0.0f;
				changed 								= true;
			} else if(newUV[i][0] > 0.9999f) {
				newUV[i][0]								= 0.9999f;
				changed 								= true;
			}
			if(newUV[i][1] < 0.0f) {
				newUV[i][1]								= 0.0f;
				changed 								= true;
			} else if(newUV[i][1] > 0.9999f) {
				newUV[i][1]								= 0.9999f;
				changed 								= true;
			}
		}
		if(changed) mesh.uv 							= newUV;
		return changed;
	}

	// workaround for Unity bug where welded vertices necessitated sharing across submeshes
	public static void RemoveVertexSharing(Mesh mesh, bool log) {
		// Gives each vertex to the first submesh that references it; later submeshes get their own
		// copy appended at the end. For example, with 10 vertices shared by submeshes 0 and 1 at
		// vertex 5, submesh 1's references move to new vertex 10.
		Vector3[] existingV								= mesh.vertices;
		int numAllVerts 								= existingV.Length * 2; // arbitrarily set to double - we can't know worst case
		Vector2[] existingUV 							= mesh.uv;
		Vector3[] existingN 							= mesh.normals;
		Vector3[] newV 									= new Vector3[numAllVerts];
		Vector2[] newUV									= new Vector2[numAllVerts];
		Vector3[] newN									= new Vector3[numAllVerts];
		int numVerts 									= 0;
		for(numVerts = 0; numVerts < existingV.Length; ++numVerts) { // copy all original vertices without change
			newV[numVerts]								= existingV[numVerts];
			// The mesh must have a UV and a normal for every vertex, or this index throws.
			newUV[numVerts] 							= existingUV[numVerts];
			newN[numVerts]								= existingN[numVerts];
		}
		int numExistingVerts							= numVerts;		
		int[] vertexMembership 							= new int[numVerts];
		for(int l = 0; l < numVerts; ++l) vertexMembership[l] = -1;
		int numSubMeshes 								= mesh.subMeshCount;
		List<int[]> newTris 							= new List<int[]>(numSubMeshes);
		// build up mapping data
		for(int submesh = 0; submesh < numSubMeshes; ++submesh) { // for each sub-mesh
			int[] tris 									= mesh.GetTriangles(submesh);
			// Kept per submesh, so repeated references within one submesh share a single copy.
			Dictionary<int, int> remapped				= new Dictionary<int, int>();
			for(int elt = 0, numElts = tris.Length; elt < numElts; ++elt) { // for each triangle edge
				int vertexIdx 							= tris[elt];
				int subMeshMembership					= vertexMembership[vertexIdx];
				if(subMeshMembership == -1) { // claim for this submesh
					vertexMembership[vertexIdx]			= submesh;
				} else if(subMeshMembership != submesh) { // conflict, reallocate vertex
					int remappedIdx;
					if(remapped.TryGetValue(vertexIdx, out remappedIdx)) {
						tris[elt]						= remappedIdx;
						continue;
					}
					// Grows by doubling once the preallocated space fills.
					if(numVerts == newV.Length) {
						System.Array.Resize(ref newV, numVerts * 2);
						System.Array.Resize(ref newUV, numVerts * 2);
						System.Array.Resize(ref newN, numVerts * 2);
					}
					remapped[vertexIdx]					= numVerts;
					newV[numVerts]						= existingV[vertexIdx];
					newUV[numVerts]						= existingUV[vertexIdx];
					newN[numVerts]						= existingN[vertexIdx];
					tris[elt] 							= numVerts;
					++numVerts;
				}
			}
			newTris.Add(tris);
		}

		// The mesh is rewritten only when copies were added; the arrays are trimmed first so
		// UpdateMesh gets exact lengths.
		if(numVerts != numExistingVerts) {
			System.Array.Resize(ref newV, numVerts);
			System.Array.Resize(ref newUV, numVerts);
			System.Array.Resize(ref newN, numVerts);
			UpdateMesh(mesh, newV, newTris, newUV, newN);
			if(log) Debug.Log("Removed sharing of " + (numVerts - numExistingVerts) + " vertices");
		}
	}

	/// <summary>
	/// Keeps RGB and replaces alpha outright.
	/// </summary>
	public static Color AlphaColor(Color c, float a) {
		return new Color(c.r, c.g, c.b, a);
	}
}

using UnityEngine;
using System;
using System.Collections.Generic;


public static class Geometry
{
	public static PartMesh hacky_part = null;

	// Index offsets for stepping between the corners of a triangle
	private static readonly int[] PlusOneMod3 = {1, 2, 0};
	private static readonly int[] LessOneMod3 = {2, 0, 1};
	private static readonly int[] OffsetHiMod3 = {1, 1, -2};

	/// <summary>
	/// Given an array of vertices, create a master map for it, i.e. an array that
	/// for each vertex i at index try(i) contains the index(es) of all vertices
	/// that share the same position and are linked in a circular way to form
	/// a "master" list.
	/// 
	/// Example: given vertices with the following positions at following indices:
	///   (1.5, 1.5) (0.5, 1.5) (1.5, 0.5) (0.5, 0.5) (1.5, 1.5) (1.5, 0.5)
	///   0          1          2          3          4          5    
	///   
	/// The resulting master map will be:
	///   [4, 1, 5, 3, 0, 2]
	/// 
	/// Which translates to:
	/// 
	///                                    <----+          +--->
	///                                   /     |         /
	///           (1.5, 1.5)       (0.5, 1.5)   |  (0.5, 0.5)
	///         0  ----->  4     1  ----->  1  |  3  ----->  3
	///                    +---------------------+
	///                   /
	///           (1.5, 0.5)
	///         2  ----->  5 
	///              \                 /
	///               +---------------+
	/// 
	/// Vertices circularly linked in this way share a single position and are
	/// treated as one "metavertex".
	/// </summary>
	/// <param name="verts">An array of vertex positions</param>
	/// <returns>A "master" map (try(i) in comments above)</returns>
	public static int[] CreateMasterMap(Vector3[] verts)
	{
		// Point positions mapped to their indices
		Dictionary<Vector3, int> posMap = new Dictionary<Vector3, int>();

		// Master map array [try(i)]
		int[] mmap = new int[verts.Length];

		// Fill map positions with the entry position as index by default
		// (so each index points to itself if no other vertices occupy
		//  the same position). Overridden if there are other vertices at
		// the same position.
		for(int i = 0; i < verts.Length; i++)
		{
			Vector3 pos = verts[i];
			int index;

			if(posMap.TryGetValue(pos, out index))
			{
				// A map entry already exists for this position. Insert the
				// vertex being processed into its circular list, right after
				// that entry.
				int prev = mmap[index];

				mmap[i] = prev;
				mmap[index] = i;
			}
			else
			{
				// The first vertex found at a position is the one kept in
				// the position map, so later vertices are linked after it
				posMap[pos] = mmap[i] = i;
			}
		}

		return mmap;
	}

	/// <summary>
	/// Verifies whether a particular mastermap is actually a valid masterMap.
	///
	/// Namely:
	///  1) The number of elements in mmap is equal to the number of verts in meshes.
	///  2) Every item in the mmap is within range of the number of verts.
	///  3) Every entry belongs to exactly one group (linked list that forms a circle).
	/// </summary> 
	/// <returns><c>true</c>, if masterMap was valid, <c>false</c> otherwise.</returns>
	/// <param name="mmap">The map to validate</param>
	/// <param name="numVerts">Number of verts.</param>
	public static bool IsValidMasterMap(int[] mmap, int numVerts)
	{
		if(numVerts != mmap.Length)
		{
			Debug.Log("Invalid mastermap length (" + mmap.Length + " whereas there are " + numVerts + " vertices." );
			return false;
		}
		bool[] visited = new bool[mmap.Length];
		int mapEntriesUsed = 0;
			
		for(int i = 0; i < mmap.Length; i++)
		{
			int mi = mmap[i];
				
			if(mi < 0 || mi >= mmap.Length)
			{
				Debug.Log("Invalid mmap element " + mi + " at index " + i);
				return false;
			}
			if(mi < i)
			{
				// We're assuming the circular lists are started from
				// the lowest index in the circular list, as opposed
				// to being started from the point of entry during
				// computation of master map itself
				continue;
			}
				
			int j = i;
			do
			{
				if(visited[j])
				{
					Debug.Log("Entry " + j + " appears in multiple groups");
					return false;
				}
				visited[j] = true;
				mapEntriesUsed++;
					
				j = mmap[j];
			} while(j != i);
		}
		if(mapEntriesUsed < mmap.Length)
		{
			Debug.Log("Only " + mapEntriesUsed + " out of " + mmap.Length + " map entries used in a group");
			return false;
		}
		return true;
	}

	public static int[] CreateMultiVertexList(int[] masterMap)
	{
		// Enough room for the worst case; trimmed at the end
		int[] vertIndexList = new int[masterMap.Length * 2];
		int vertIndexPos = 0;
		
		for(int entryIndexIt = 0; entryIndexIt < masterMap.Length; entryIndexIt++)
		{
			int mi0 = masterMap[entryIndexIt];
			
			if(mi0 <= entryIndexIt)
			{
				continue;
			}
			// The multi vertex starts at the current position
			int retPos = vertIndexPos;
			// Leave a placeholder for the size
			int mvSize = 0;
			
			// Move the position after the size field
			vertIndexPos++;
			
			int currEntryIndex = entryIndexIt;
			do
			{
				currEntryIndex = masterMap[currEntryIndex];
				vertIndexList[vertIndexPos] = currEntryIndex;
				vertIndexPos++;
				mvSize++;
			} while(currEntryIndex != entryIndexIt);
			vertIndexList[retPos] = mvSize;
		}
		Array.Resize(ref vertIndexList, vertIndexPos);
		return vertIndexList;
	}
	
	public static bool CreateEdgeNeighborMap(ref PartMesh part)
	{
		int[] tids = part.tids;
		int[] masterMap = part.masterMap;
		int[] enMap = part.enMap;
		int length = tids.Length;
		int tii = 0, tii1 = 0;
		int i = 0, j = 0;
		long mi0 = 0, mi1 = 0;
		
		for(tii = 0; tii < length; tii++)
		{
			enMap[tii] = -1;
		}
		
		bool fullMap = true;
		
		// Stores indices in the triangle list keyed by start/end vertex index
		Dictionary<long, int> connectedVertices = new Dictionary<long, int>(length);
		
		for(i = 0; i < length; i += 3)
		{
			for(j = 0; j < 3; j++)
			{
				tii = i + j;
				tii1 = i + PlusOneMod3[j];
				mi0 = tids[tii];
				mi1 = tids[tii1];
				
				// Vertex IDs are expected to fit within 20 bits, so a pair
				// of them is packed into a single 64 bit key
				long compactBits = mi0 | (mi1 << 20);
				
				try
				{
					connectedVertices.Add(compactBits, tii);
				}
				catch(ArgumentException)
				{
					// This occurs when this edge in the mesh is shared by more than 2 faces,
					// making it non-manifold, and our edge neighbor algorithm fails.
					enMap[i + j] = -2;
					int otherNeighbor = connectedVertices[compactBits];
					enMap[otherNeighbor] = -2;
					fullMap = false;
				}
			}
		}
		
		for(i = 0; i < length; i += 3)
		{
			for(j = 0; j < 3; j++)
			{
				tii = i + j;
				tii1 = i + PlusOneMod3[j];
				mi0 = tids[tii];
				mi1 = tids[tii1];
				
				if(enMap[tii] >= 0)
				{
					continue;
				}
				
				long mr0 = mi0;
				
				do
				{
					long mr1 = mi1;
					
					do
					{
						int otherIndex = 0;
						
						/*
	                    Instead of iterating over the entire length of the part
	                    with a nested loop (0(N^2))we're setting up a dictionary
	                    to pull out corresponding vertices with index lookup, keyed
	                    by edge end points under setup ( O(1) ).
	                    */
						long compactBits = mr1 | (mr0 << 20);
						
						if(connectedVertices.TryGetValue(compactBits, out otherIndex))
						{
							int v = enMap[otherIndex];
							
							if(v != -1)
							{	
								// The other edge already has a neighbor or is non-manifold,
								// so all edges involved are marked non-manifold
								if(v >= 0)
								{
									enMap[v] = -2;
								}
								
								enMap[otherIndex] = -2;
								enMap[tii] = -2;
								fullMap = false;
							}
							else if(enMap[tii] != -1)
							{
								enMap[otherIndex] = -2;
							}
							else
							{
								enMap[tii] = otherIndex;
								enMap[otherIndex] = tii;
							}
						}
						
						if(mr1 < 0 || mr1 >= masterMap.Length)
						{
							Debug.Log("Kaboom, mi1 == " + mr1);
						}
						mr1 = masterMap[mr1];
					} while(mr1 != mi1);
					
					mr0 = masterMap[mr0];
				} while(mr0 != mi0);
				
				if(enMap[tii] == -1)
				{
					fullMap = false;
				}
			}
		}
		return fullMap;
	}
	
	public static bool IsValidEdgeNeighborMap(int[] enMap, Vector3[] verts, int[] tids)
	{
		if(enMap.Length != tids.Length)
		{
			Debug.Log("Neighbor map's length (" + enMap.Length + ") is not equal to triangle index array length (" 
			          + tids.Length + ")");
			return false;
		}
		bool[] haveNeighbor = new bool[enMap.Length];
		
		for(int i = 0; i < enMap.Length; i++)
		{
			int ni = enMap[i]; // Index pointed to by i is ni
			
			if(ni < 0 || ni >= tids.Length)
			{
				Debug.Log("Neighbor index " + ni + " of " + i + " is out of bounds [0, " + tids.Length + ")");
				return false;
			}
			
			int ifc = i % 3;
			int fo = i - ifc;
			
			if(ni == fo || ni == fo + 1 || ni == fo + 2)
			{
				// Neighbor can't be in the same triangle
				Debug.Log("Index at " + i + " refers to a neighbor edge " + ni + " in its own triangle");
				return false;
			}
			if(enMap[ni] != i)
			{
				Debug.Log("The neighbor edge " + ni + " of " + i + " does not refer back (refers to " + enMap[ni] + " instead)");
				return false;
			}
			if(haveNeighbor[ni])
			{
				Debug.Log("Edge " + ni + " has been referred to more than once (last from " + i + ")");
				return false;
			}
			haveNeighbor[ni] = true;
			int i1 = i + OffsetHiMod3[ifc];
			int ni1 = ni + OffsetHiMod3[ni % 3];
			Vector3 ip0 = verts[tids[i]];
			Vector3 ip1 = verts[tids[i1]];
			Vector3 nip0 = verts[tids[ni]];
			Vector3 nip1 = verts[tids[ni1]];
			
			if(ip0 != nip1)
			{
				Debug.Log("First vertex of edge " + i + " not equal to second vertex of neighbor edge " + ni);
				if(ip0.x != nip1.x)
				{
					Debug.Log("ip0.x == " + ip0.x + ", nip1.x == " + nip1.x);
				}
				if(ip0.y != nip1.y)
				{
					Debug.Log("ip0.y == " + ip0.y + ", nip1.y == " + nip1.y);
				}
				if(ip0.z != nip1.z)
				{
					Debug.Log("ip0.z == " + ip0.z + ", nip1.z == " + nip1.z);
				}
				Debug.Log("i == " + i + ", i1 == " + i1 + ", vi == " + tids[i] + ", vi1 == " + tids[i1]);
				Debug.Log("ni == " + ni + ", ni1 == " + ni1 + ", nvi == " + tids[ni] + ", nvi1 == " + tids[ni1]);
				return false;
			}
			if(ip1 != nip0)
			{
				Debug.Log("Second vertex of edge " + i + " not equal to first vertex of neighbor edge " + ni
				          + "(" + ip1 + " != " + nip0 + ")");
				return false;
			}
		}
		return true;
	}
	
	public static int Tesselate(PartMesh part, float maxEdgeLen, float minNormalLen, int maxIterations)
	{
		int numVerts = part.numVerts;
		int numTVerts = 0;
		int numTids = part.numTids;
		Vector3[] verts = part.verts;
		int[] tids = part.tids;
		Vector3[] dnorms = part.dnorms;
		Vector2[] uvs = part.uvs;
		int[] enMap = part.enMap;
		int[] metavertMap = part.masterMap;
		float maxEdgeLenSq = maxEdgeLen * maxEdgeLen;
        	float minNormalLenSq = minNormalLen * minNormalLen;
        	int maxVertices = part.verts.Length;
        	int maxTids = part.tids.Length;
		
        	Vector3 prevNormal = Vector3.zero;
        	Vector3 normal = Vector3.zero;
        	int i = 0;
		int i0 = 0;
		int i01 = 0;
		int i1 = 0;
		int lastItemIndex = 0;
		for(int a = 0; a < maxIterations; a++)
		{
			lastItemIndex = numTids;
			
			for(int i00 = 0; i00 < lastItemIndex; i00 += 3)
			{
				bool noMoreVerts = (numVerts + 6 >= maxVertices) || (numTids + 18 >= maxTids);
				int numSplitTris = 0;
				int[] splitTriIndexes = new int[3] { -1000000, -1000000, -1000000 };
				int[] neighborIndexes = new int[3] { -1000000, -1000000, -1000000 };
				
				for(i = 0; i < 3; i++)
				{
					i0 = i00 + i;
					int ni = enMap[i0];
					if(ni < 0)
					{
						continue;
					}
					
					int tii = ni + 5;
					if(ni >= lastItemIndex && tii < numTids && tids[tii] == -1) 
					{
						/* This edge was already split in this pass while its neighbor triangle
                        was processed. The neighbor points at the first of the two new triangles;
                        the second one, whose last vertex is still unset, belongs to this triangle.
                        */
						splitTriIndexes[numSplitTris] = i;
						neighborIndexes[numSplitTris] = ni + 3;
						numSplitTris++;
					}
					else if(!noMoreVerts && ni >= i0) 
					{
						/* 	
                        Each shared edge is considered once, from the triangle that comes first.
                        A long edge is split at its midpoint, together with its neighbor edge,
                        when one of the normals at its ends is long enough.
						 */
						int i1_i = i00 + PlusOneMod3[i];
						int iv = tids[i0];
						int iv1 = tids[i1_i];
						Vector3 iv_Vert = verts[iv];
						Vector3 iv1_Vert = verts[iv1];
						Vector3 iv_Normal = dnorms[iv];
						Vector3 iv1_Normal = dnorms[iv1];
						Vector2 iv_UV = uvs[iv];
						Vector2 iv1_UV = uvs[iv1];
						Vector3 diff = iv_Vert - iv1_Vert;
						int ni1 = ni + OffsetHiMod3[ni % 3];
						int nv = tids[ni];
						int nv1 = tids[ni1];
						bool valid = iv1 == nv && iv == nv1;
						bool needMoreSubdivision = false;
						
						if(diff.sqrMagnitude > maxEdgeLenSq)
						{
							needMoreSubdivision = iv_Normal.sqrMagnitude > minNormalLenSq 
							|| iv1_Normal.sqrMagnitude > minNormalLenSq;

							if(!valid)
							{
								prevNormal = dnorms[nv];
								normal = dnorms[nv1];
								needMoreSubdivision |= prevNormal.sqrMagnitude > minNormalLenSq || normal.sqrMagnitude > minNormalLenSq;
							}
						}
						if(needMoreSubdivision)
						{
							// Add two new triangles, one for each side of the edge. Their third
							// vertex index is set to -1 for now and is filled in once all
							// splits of the triangle are known.
							splitTriIndexes[numSplitTris] = i;
							neighborIndexes[numSplitTris] = numTids;
							numSplitTris++;
							int newIv = numVerts++;
							Vector3 ivMid = (iv_Vert + iv1_Vert) * 0.5f;
							verts[newIv] = ivMid;
							uvs[newIv] = (iv_UV + iv1_UV) * 0.5f;
							dnorms[newIv] = Vector3.Slerp(iv_Normal, iv1_Normal, 0.5f);
							
							if(!valid)
							{
								numTVerts = numVerts++;
								Vector2 prevUV = uvs[nv];
								Vector2 currUV = uvs[nv1];
								verts[numTVerts] = ivMid;
								uvs[numTVerts] = (prevUV + currUV) * 0.5f;
								dnorms[numTVerts] = Vector3.Slerp(prevNormal, normal, 0.5f);
								if(metavertMap != null)
								{
									metavertMap[newIv] = numTVerts;
									metavertMap[numTVerts] = newIv;
								}
							}
							else
							{
								numTVerts = newIv;
								if(metavertMap != null)
								{
									// Avoid accidentally freezing
									metavertMap[newIv] = newIv;
								}
							}
							// Stitch the chosen triangles to their new mid points
							enMap[numTids] = ni;
							enMap[ni] = numTids;
							tids[numTids++] = iv;
							tids[numTids++] = newIv;
							tids[numTids++] = -1;
							enMap[numTids] = i0;
							enMap[i0] = numTids;
							tids[numTids++] = nv;
							tids[numTids++] = numTVerts;
							tids[numTids++] = -1;
						}
					}
				}
				
				int[] neighbors = new int[3];
				
				// Fix up neighbor indexes at the end, once all potential splits have been processed.
				for(int k = 0; k < numSplitTris; k++)
				{
					int tii = neighborIndexes[k];
					i = splitTriIndexes[k];
					
					i0 = i00 + i;
					
					// Assign new vertex index to the original split triangle
					// If this is a non-manifold case ( more than 2 triangles share an edge), it gets quite
					// tricky. Splitting one edge would require splitting all triangles sharing that edge - which
					// would quickly escalate for any decently complex shape.
					// Instead, what we do is detect non-manifold triangles earlier on ( for edges that are multiply
					// shared), mark them with a special value ( -2 ) and not try to subdivide them at all.
					tids[i0] = tids[tii + 1];
					
					i1 = i00 + LessOneMod3[i];
					neighbors[i] = enMap[i1];
				}
				for(int m = 0; m < numSplitTris; m++)
				{
					int tii = neighborIndexes[m];
					i = splitTriIndexes[m];
					i0 = i00 + i;
					i1 = i00 + LessOneMod3[i];
					// Provide entries with indices for the new triangles
					tids[tii + 2] = tids[i1];
					int neighbor = neighbors[i];
					enMap[tii + 2] = neighbor;
					if(neighbor >= 0)
					{
						enMap[neighbor] = tii + 2;
					}
					enMap[i1] = tii + 1;
					enMap[tii + 1] = i1;
				}
			}
			// Stop once a pass adds hardly any new triangles
			if(numTids <= lastItemIndex + 0.01f * lastItemIndex)
			{
				break;
			}
		}
		
		int numAddedTriangles = (numTids - lastItemIndex) / 3;
		part.numVerts = numVerts;
		part.numTids = numTids;
		return numAddedTriangles;
	}
}

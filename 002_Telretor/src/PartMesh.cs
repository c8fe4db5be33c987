using System;
using UnityEngine;

/// <summary>
/// The class representing a part.  A part has vertices, uvs, normals, as well as various 
/// maps/lists keyed off of them.
/// </summary>
public class PartMesh
{
	public Vector3[] verts;
	public int numVerts;
	public int[] tids;
	public int numTids;
	public Vector2[] uvs;
	public Vector3[] dnorms;
	public int[] masterMap;
	public int[] enMap;
	public int[] mvList;

	public PartMesh()
	{

	}

	/// <summary>
	/// Deep copy the current Part Mesh, and allocate extra space for it.
	/// </summary>
	/// <param name="srcMesh"> The source mesh </param>
	/// <param name="allocVerts"> The number of verts to allocate, if larger than the current count. </param>
	/// <param name="allocTids"> The number of tids to allocate, if larger than the current count. </param>
	/// <param name="scale"> A scale to be applied to all vertices as they are deep copied. </param>
	/// <param name="swapXY"> Copies the vertices component by component; the axes stay as they are. </param>
	public PartMesh DeepCopyFrom(PartMesh srcMesh, int allocVerts, int allocTids, float scale, bool swapXY)
	{
		// Capacity never drops below the source arrays. For example, a 100-vert source with
		// allocVerts 64 gives 100, and with allocVerts 150 gives 150.
		int newVerts = allocVerts > srcMesh.verts.Length ? allocVerts : srcMesh.verts.Length;
		int newTids = allocTids > srcMesh.tids.Length ? allocTids : srcMesh.tids.Length;
		this.numVerts = srcMesh.numVerts;
		this.numTids = srcMesh.numTids;
		this.verts = new Vector3[newVerts];
		this.uvs = new Vector2[newVerts];
		this.dnorms = new Vector3[newVerts];

		// Only the first numVerts entries are copied, and the slots past them stay zeroed. The
		// source uvs and dnorms must hold at least numVerts entries.
		for(int i = 0; i < this.numVerts; i++)
		{
			if(swapXY)
			{
				Vector3 v = this.verts[i];
				v.x = srcMesh.verts[i].x * scale;
				v.y = srcMesh.verts[i].y * scale;
				v.z = srcMesh.verts[i].z * scale;
				this.verts[i] = v;
			}
			else
			{
				this.verts[i] = srcMesh.verts[i] * scale;
			}
			this.uvs[i] = srcMesh.uvs[i];
			this.dnorms[i] = srcMesh.dnorms[i];
		}
		// Without a source masterMap, this mesh keeps whatever masterMap it already had.
		if(srcMesh.masterMap != null)
		{
			this.masterMap = new int[newVerts];
			
			for(int i = 0; i < this.numVerts; i++)
			{
				this.masterMap[i] = srcMesh.masterMap[i];
			}
		}
		this.enMap = new int[newTids];
		this.tids = new int[newTids];
		
		for(int i = 0; i < this.numTids; i++)
		{
			this.tids[i] = srcMesh.tids[i];
			this.enMap[i] = srcMesh.enMap[i];
		}
		// Unused triangle slots get -1 in enMap while their tids stay 0. For example, numTids 24
		// into newTids 48 marks 24..47. The source enMap must hold numTids entries.
		for(int i = this.numTids; i < newTids; i++)
		{
			this.enMap[i] = -1;
		} 
		return this;
	}

	/// <summary>
	/// Shallow copies the current Part Mesh by pointing to a separate part mesh's vertices.
	/// </summary>
	/// <param name="srcMesh"> The source mesh to point to. </param>
	public PartMesh ShallowCopyFrom(PartMesh srcMesh)
	{
		// Arrays are shared, not copied. Element writes through either mesh show in both until one
		// of them reassigns an array, as ShrinkToFit does.
		this.verts = srcMesh.verts;
		this.numVerts = srcMesh.numVerts;
		this.tids = srcMesh.tids;
		this.numTids = srcMesh.numTids;
		this.uvs = srcMesh.uvs;
		this.dnorms = srcMesh.dnorms;
		this.masterMap = srcMesh.masterMap;
		this.enMap = srcMesh.enMap;
		this.mvList = srcMesh.mvList;
		return this;
	}

	/// <summary>
	/// Eliminate unused space in the part, i.e.
	/// when tesselated the size for all lists in the part
	/// are increased by some amount, and when we 
	/// are done tesselating, we resize these list elements
	/// to be the actual size used.
	/// </summary>
	public void ShrinkToFit()
	{
		// Resizing to a different length allocates a new array, which detaches this mesh from any
		// mesh sharing it through ShallowCopyFrom. numVerts and numTids must not be negative.
		Array.Resize<Vector3>(ref this.verts, this.numVerts);
		Array.Resize<int>(ref this.tids, this.numTids);
		Array.Resize<Vector2>(ref this.uvs, this.numVerts);
		Array.Resize<Vector3>(ref this.dnorms, this.numVerts);
		
		if(this.masterMap != null)
		{
			Array.Resize<int>(ref this.masterMap, this.numVerts);
		}
		if(this.enMap != null)
		{
			Array.Resize<int>(ref this.enMap, this.numTids);
		}
	}
}

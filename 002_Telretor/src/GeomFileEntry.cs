/*
 * Builds a binary STL of one part mesh for an archive, scaled by `size` and, when a displacement
 * map is present, tessellated and displaced first. Before any work, each request adds itself with
 * two fresh events to the shared `pendingGeoms` list under `pendingGeomsLock`, then waits until
 * whoever handles that list signals it. Event 0 lets generation go ahead and event 1 cancels it.
 * The coroutine path polls and writes into a StringBuilder, while `GetData` blocks its thread and
 * returns bytes. `numGenerated` counts finished exports across all entries.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using UnityEngine;
using Telretor;

public class GeomFileEntry : ArchiveEntry {
	public int partIndex;
	public int partID = 0;
	public float dispAmount = 0;
	public float size = 1;

	public PartMesh mesh;
	public DisplacementMap dispMap;
	public Matrix4x4 transform = Matrix4x4.identity;

	public GeomFileEntry(string fileName, int partIndex) : base(fileName) {
		this.partIndex = partIndex;
	}

	public static int numGenerated = 0;
	/// <summary>
	/// Each entry pairs a geometry with its events: index 0 means proceed, index 1 means cancel.
	/// Touch the list only while holding `pendingGeomsLock`.
	/// </summary>
	public static List<KeyValuePair<GeomFileEntry,ManualResetEvent[]>> pendingGeoms = new List<KeyValuePair<GeomFileEntry, ManualResetEvent[]>>();
	public static Mutex pendingGeomsLock = new Mutex();

	
	public override IEnumerator GetDataCoroutine(StringBuilder sb){

		ManualResetEvent[] events = new ManualResetEvent[ 2 ];
		events[ 0 ] = new ManualResetEvent( false );
		events[ 1 ] = new ManualResetEvent( false );	

		pendingGeomsLock.WaitOne();
		pendingGeoms.Add( new KeyValuePair<GeomFileEntry,ManualResetEvent[]>( this, events ) );
		pendingGeomsLock.ReleaseMutex();
		
		// Waits up to 50 ms for event 0, then checks event 1 without blocking. A cancel sets
		// `done` and ends with no output; otherwise the coroutine yields for about 0.1 s before
		// trying again.
		while(!events[0].WaitOne(50)){ 
			if ( events[1].WaitOne(0) ) {
				done = true;
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		PartMesh dispPart = new PartMesh();
		// The same factor scales the mesh copy and the displacement amount.
		float sizeFactor = size * Const.PRINT_SIZE_RATIO;

		if ( dispMap != null ) {
			int maxNewVerts = Const.MAX_PRINT_VERTS;
			int maxNewTids = 600000;
			
			dispPart.DeepCopyFrom( mesh, maxNewVerts, maxNewTids, sizeFactor, true );
			
			// For size 1 or less the limit stays `PRINT_MAXEL`; for size 3 it becomes
			// `PRINT_MAXEL` * (1 + 2 * `MAXEL_GROWTH`).
			float maxel = size <= 1 ? Const.PRINT_MAXEL : Const.PRINT_MAXEL * (1 + (size-1) * Const.MAXEL_GROWTH);
			
			Geometry.Tesselate( dispPart, maxel, 0.01f, SubDivisionConstant.SUBDIVLEV_PRINT );
			
			dispPart.ShrinkToFit();
			// The multi-vertex list exists only for the `Displace` call and is dropped right after
			// it.
			dispPart.mvList = Geometry.CreateMultiVertexList(dispPart.masterMap);
			dispPart.verts = dispMap.Displace( dispPart, dispAmount * sizeFactor );
			dispPart.mvList = null;
			dispPart.enMap = null;
			dispPart.mvList = null;
			
			GCHack.BigFree();
		} else {

			// With no displacement map, the copy keeps the mesh's own vertex and triangle counts
			// and is not tessellated.
			dispPart.DeepCopyFrom( mesh, mesh.numVerts, mesh.numTids, sizeFactor, true );

		}

		List<int[]> trisList = new List<int[]>();
		trisList.Add( dispPart.tids );
		ExportSTL.ExportBinary(dispPart.verts, transform, trisList, sb);	
		dispPart.verts = null;
		dispPart.tids = null;
		dispPart.uvs = null;
		dispPart.dnorms = null;

		GCHack.BigFree();
		
		numGenerated++;
		done = true;
	}
	
	public override byte[] GetData() {
		ManualResetEvent[] events = new ManualResetEvent[ 2 ];
		events[ 0 ] = new ManualResetEvent( false );
		events[ 1 ] = new ManualResetEvent( false );	
			
		pendingGeomsLock.WaitOne();
		pendingGeoms.Add( new KeyValuePair<GeomFileEntry,ManualResetEvent[]>( this, events ) );
		pendingGeomsLock.ReleaseMutex();
		
		// `WaitAny` returns the index of the signalled event; 1 means cancelled, so the caller
		// gets null.
		if ( WaitHandle.WaitAny( events ) == 1 ) {
			return null;
		}
		
		PartMesh dispPart = new PartMesh();
		float sizeFactor = size * Const.PRINT_SIZE_RATIO;

		if ( dispMap != null ) {
			int maxNewVerts = Const.MAX_PRINT_VERTS;
			int maxNewTids = 600000;
			
			dispPart.DeepCopyFrom( mesh, maxNewVerts, maxNewTids, sizeFactor, true );
			
			float maxel = size <= 1 ? Const.PRINT_MAXEL : Const.PRINT_MAXEL * (1 + (size-1) * Const.MAXEL_GROWTH);
			
			Geometry.Tesselate( dispPart, maxel, 0.01f, SubDivisionConstant.SUBDIVLEV_PRINT );
			
			dispPart.ShrinkToFit();
			dispPart.mvList = Geometry.CreateMultiVertexList(dispPart.masterMap);
			dispPart.verts = dispMap.Displace( dispPart, dispAmount * sizeFactor );
			dispPart.mvList = null;
			dispPart.enMap = null;
			dispPart.mvList = null;
			
			GCHack.BigFree();
		} else {

			dispPart.DeepCopyFrom( mesh, mesh.numVerts, mesh.numTids, sizeFactor, true );

		}

		LiquidEngine.Tools.MemoryTributary data = new LiquidEngine.Tools.MemoryTributary();
		List<int[]> trisList = new List<int[]>();
		trisList.Add( dispPart.tids );
		ExportSTL.ExportBinary(dispPart.verts, transform, trisList, data);
		data.Close();
		dispPart.verts = null;
		dispPart.tids = null;
		dispPart.uvs = null;
		dispPart.dnorms = null;

		GCHack.BigFree();

		// Reached only when an export finishes, so cancelled requests are not counted.
		numGenerated++;
		
		return data.ToArray();
	}
	
	public override bool HasDispMap { get { return dispMap != null; } }
}

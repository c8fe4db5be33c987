/*
 * Keeps a grid of per-tile float weights in row-major order, wTiles per row, and converts it to
 * and from a JSON-style dictionary. The weights list is run-length encoded there through
 * DataUtils. DrawTile is an empty virtual hook.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DispMapLayer {

	protected long hTiles;
	protected long wTiles;
	protected float[] _weights;

	public DispMapLayer(uint tw, uint th) {
		hTiles 														= th;
		wTiles 														= tw;
		_weights 													= new float[hTiles * wTiles];
	}

	// IJSONable interface --------------------
	public virtual void SetJSON(Dictionary<string, object> j_this) {
		hTiles														= Convert.ToUInt32(j_this["tileRows"]);
		wTiles														= Convert.ToUInt32(j_this["tileColumns"]);
		// The decoded length is rows times columns, read just above, so both size keys must be
		// present and must agree with the stored weights.
		_weights													= DataUtils.RLEDecodeFloats((List<object>)j_this["weights"], (int)(hTiles * wTiles));
	}

	public virtual Dictionary<string, object> GetJSON() {
		Dictionary<string, object> j_this 							= new Dictionary<string, object>();
		j_this["tileRows"]											= hTiles;
		j_this["tileColumns"]										= wTiles;
		j_this["weights"]											= DataUtils.RLEEncodeFloats(_weights);
		return j_this;
	}
	// --------------- IJSONable

	public int numTileRows {
		get {return (int)hTiles;}
	}
	
	public int numTileColumns {
		get {return (int)wTiles;}
	}
	
	public float[] weights {
		get {return _weights;}
		set {_weights = value;}
	}

	public float Weight(int tx, int ty) {
		// For example, tile (2,1) in a grid 4 tiles wide reads index 1*4+2 = 6. Only the array's
		// own bounds check limits tx and ty.
		return _weights[ty * wTiles + tx];
	}

	public virtual void DrawTile(float[] pixes, uint tx, uint ty, int tileDim) {

	}
}

// A dispMap layer that chooses images for its tiles
// x, y tells the top-left corner of the kit marked by kitID

using System;
using System.Collections.Generic;

/// <summary>
/// Each Tile names a kit item and a cell of that item's DispMap grid. DrawTile writes that cell,
/// scaled by the tile's weight in _weights, into the tile's block of a shared pixel buffer, either
/// on its own with a max or, when _blendImages is set, blended with its eight neighbours by
/// MidpointBilinearBlend.
/// </summary>
public class ImageLayer : DispMapLayer {
	/// <summary>
	/// itemID 0 marks an empty tile: the unblended path draws nothing for it, and the blend treats
	/// it as absent. x and y pick a cell in the item's numTiles by numTiles grid and are wrapped
	/// with % when read.
	/// </summary>
	public struct Tile {
		public short kitID;
		public short itemID;
		public short x;
		public short y;
		public void Reset() {
			kitID = itemID = x = y = 0;
		}
	};

	/// <summary>
	/// Row-major with hTiles*wTiles entries; tile (tx, ty) sits at ty*wTiles + tx, the same index
	/// used for _weights.
	/// </summary>
	protected Tile[] _tiles;
	SimpleInventory inv;

	/// <summary>
	/// SetJSON clamps the stored value to 0..3, so 0 can occur, and MidpointBilinearBlend then
	/// leaves destination pixels unchanged.
	/// </summary>
	public enum BlendFunction {
		Add = 1,
		Max = 2,
		AddMax = 3
	}

	bool _blendWeights;
	bool _blendImages;
	BlendFunction _blendFunc;
	/// <summary>
	/// _param1 is added to the blended weight by AddMax; all three go through the JSON keys
	/// blendParam1 to blendParam3.
	/// </summary>
	float _param1;
	float _param2;
	float _param3;

	/// <summary>
	/// Defaults are weight and image blending on, Add combining, blend parameters 0 and every tile
	/// empty.
	/// </summary>
	public ImageLayer(uint tw, uint th, SimpleInventory inv) : base(tw, th) {
		_tiles = new Tile[hTiles*wTiles];
		this.inv = inv;
		this._blendWeights = true;
		_blendImages = true;
		_blendFunc = BlendFunction.Add;

		for (var i = 0; i < hTiles*wTiles; i++) {
			tiles[i].kitID = 0;
			tiles[i].itemID = 0;
			tiles[i].x = 0;
			tiles[i].y = 0;
		}
	}

	/// <summary>
	/// For each window slot (center, xn, xn-yn, yn, yn-xp, xp, xp-yp, yp, yp-xn) this is the step
	/// applied to that neighbour's kit cell, opposite to the neighbour's own direction. The left
	/// neighbour (slot 1) moves +1 in x, so it reads the cell its kit would place where the centre
	/// tile sits.
	/// </summary>
	static readonly int[] XN_OFFSET = new [] {0, 1, 1,  0, -1, -1, -1, 0, 1};
	static readonly int[] YN_OFFSET = new [] {0, 0, 1,  1,  1,  0, -1, -1, -1};
	/// <summary>
	/// Each tile array is RLE-decoded to hTiles*wTiles row-major entries, and the result replaces
	/// _tiles outright. A missing key throws, and so does any tile value outside the short range
	/// under Convert.ToInt16.
	/// </summary>
	public override void SetJSON (Dictionary<string,object> j_this) {
		base.SetJSON (j_this);
		long size = hTiles*wTiles;
		List<object> j_tileKits = DataUtils.RLEDecode ((List<object>)j_this ["tileKits"], (int)size);
		List<object> j_tileIDs = DataUtils.RLEDecode ((List<object>)j_this ["tileIDs"], (int)size);
		List<object> j_tileXs = DataUtils.RLEDecode ((List<object>)j_this ["tileXs"], (int)size);
		List<object> j_tileYs = DataUtils.RLEDecode ((List<object>)j_this ["tileYs"], (int)size);
		_tiles = new Tile[hTiles*wTiles];
		for (int ty = 0; ty < hTiles; ty++) {
			for (int tx = 0; tx < wTiles; tx++) {
				long i = ty*wTiles + tx;
				int i_int = Convert.ToInt32(i);
				_tiles[i_int].kitID = Convert.ToInt16(j_tileKits[i_int]);
				_tiles[i_int].itemID = Convert.ToInt16(j_tileIDs[i_int]);
				_tiles[i_int].x = Convert.ToInt16(j_tileXs[i_int]);
				_tiles[i_int].y = Convert.ToInt16(j_tileYs[i_int]);
			}
		}

		this._blendWeights = Convert.ToBoolean (j_this ["blendWeights"]);
		this._blendImages = Convert.ToBoolean (j_this ["blendImages"]);
		// Clamped into 0..3: a stored 7 becomes 3 (AddMax), and -2 becomes 0, which names no
		// member.
		int j_blendFunc = UnityEngine.Mathf.Max (0, UnityEngine.Mathf.Min (3, Convert.ToInt32 (j_this ["blendFunc"])));
		blendFunc = (BlendFunction) j_blendFunc;
		this._param1 = Convert.ToSingle(j_this["blendParam1"]);
		this._param2 = Convert.ToSingle(j_this["blendParam2"]);
		this._param3 = Convert.ToSingle(j_this["blendParam3"]);

	}

	/// <summary>
	/// Writes the same keys SetJSON reads, with blendFunc as its int and each tile field as its own
	/// RLE-encoded int array.
	/// </summary>
	public override Dictionary<string,object> GetJSON () {
		Dictionary<string,object> d = base.GetJSON ();

		d ["blendWeights"] = _blendWeights;
		d ["blendImages"] = _blendImages;
		int j_blendFunc = (int)_blendFunc;
		d ["blendFunc"] = j_blendFunc;
		d ["blendParam1"] = _param1;
		d ["blendParam2"] = _param2;
		d ["blendParam3"] = _param3;
		int[] tileKits = new int[_tiles.Length];
		int[] tileIDs = new int[_tiles.Length];
		int[] tileXs = new int[_tiles.Length];
		int[] tileYs = new int[_tiles.Length];
		for (int ty = 0; ty < hTiles; ty++) {
			for (int tx = 0; tx < wTiles; tx++) {
				long i = ty*wTiles + tx;
				tileKits[i] = _tiles[i].kitID;
				tileIDs[i] = _tiles[i].itemID;
				tileXs[i] = _tiles[i].x;
				tileYs[i] = _tiles[i].y;
			}
		}
		d ["tileKits"] = DataUtils.RLEEncodeInts(tileKits);
		d ["tileIDs"] = DataUtils.RLEEncodeInts(tileIDs);
		d ["tileXs"] = DataUtils.RLEEncodeInts(tileXs);
		d ["tileYs"] = DataUtils.RLEEncodeInts(tileYs);
		return d;
	}

	/// <summary>
	/// Chains the dimensions, both blend flags and the blend function, then each tile's weight and
	/// four fields in index order, and returns h.hashCode as a string.
	/// </summary>
	public string HashString () {
		Hasher h = new Hasher ();
		h.Hash ((int)hTiles)
			.Hash ((int)wTiles)
			.Hash (_blendImages)
			.Hash (_blendWeights)
			.Hash ((int)_blendFunc);

		long size = hTiles * wTiles;
		for (int i = 0; i < size; i++) {
			h.Hash (_weights[i]);
			Tile tile = tiles [i];
			h.Hash (tile.kitID).Hash (tile.itemID).Hash (tile.x).Hash (tile.y);
		}

		return h.hashCode.ToString ();

	}

	public Tile[] tiles {get { return this._tiles;}}
	public BlendFunction blendFunc {get {return this._blendFunc;} set {this._blendFunc = value;}}
	public float blendParam1 {get {return this._param1;} set {this._param1 = value;}}
	public float blendParam2 {get {return this._param2;} set {this._param2 = value;}}
	public float blendParam3 {get {return this._param3;} set {this._param3 = value;}}
	public bool blendWeights {get { return _blendWeights;} set {this._blendWeights = value;}}
	public bool blendImages {get { return _blendImages;} set {this._blendImages = value;}}


	/// <summary>
	/// pixes holds the whole layer at wTiles*tileDim pixels per row. Tile (tx, ty) covers the
	/// tileDim by tileDim block that starts at row ty*tileDim, column tx*tileDim.
	/// </summary>
	public override void DrawTile(float[] pixes, uint tx, uint ty, int tileDim) {
		if (_blendImages) {
			// get all 9 values in smoothing window
			bool yIsZero = ty == 0;
			// At a map edge a missing neighbour index falls back to the centre or to the nearest
			// in-map index, so every _weights read stays in range. With wTiles 4, tx 2, ty 1:
			// centre 6, xn 5, xn-yn 1, yn 2, xp-yn 3, xp 7, xp-yp 11, yp 10, xn-yp 9.
			bool yIsMax = ty == hTiles - 1;
			bool xIsZero = tx == 0;
			bool xIsMax = tx == wTiles - 1;
			// values averages two weights at each edge midpoint and four at each corner. A centre
			// of 1.0 with a left of 0.0 gives 0.5 in slot 1, and with left, upper-left and up all
			// 0.0 it gives 0.25 in slot 2.
			long cIndex = ty * wTiles + tx;
			long xnIndex = xIsZero ? cIndex : cIndex - 1;
			long xnynIndex = yIsZero ? xnIndex : xnIndex - wTiles;
			long ynIndex = yIsZero ? cIndex : cIndex - wTiles;
			long xpynIndex = xIsMax ? ynIndex : ynIndex + 1;
			long xpIndex = xIsMax ? cIndex : cIndex + 1;
			long xpypIndex = yIsMax ? xpIndex : xpIndex + wTiles;
			long ypIndex = yIsMax ? cIndex : cIndex + wTiles;
			long xnypIndex = xIsZero ? ypIndex : ypIndex - 1;

			// collect the weights in the window
			float centerWeight = _weights [cIndex];

			// compute the weights for midpoints and points
			float[] values = {
				centerWeight, // center
				(centerWeight + _weights[xnIndex]) * 0.5f,
				(centerWeight + _weights[xnIndex] + _weights[xnynIndex] + _weights[ynIndex]) * 0.25f,
				(centerWeight + _weights[ynIndex]) * 0.5f,
				(centerWeight + _weights[ynIndex] + _weights[xpynIndex] + _weights[xpIndex]) * 0.25f,
				(centerWeight + _weights[xpIndex]) * 0.5f,
				(centerWeight + _weights[xpIndex] + _weights[xpypIndex] + _weights[ypIndex]) * 0.25f,
				(centerWeight + _weights[ypIndex]) * 0.5f,
				(centerWeight + _weights[xnIndex] + _weights[ypIndex] + _weights[xnypIndex]) * 0.25f
			};

			// collect the tiles in the window
			// center, xn, xn-yn, yn, yn-xp, xp, xp-yp, yp, yp-xn
			Tile empty = new Tile ();
			// Neighbours outside the map become the empty Tile even though their index was
			// clamped, so a border adds no image while values still averages in the clamped
			// weights. The array holds struct copies, so MidpointBilinearBlend can rewrite their x
			// and y without touching _tiles.
			Tile[] tiles = { 
				this._tiles [cIndex],
				xIsZero ? empty : this._tiles [xnIndex],
				xIsZero || yIsZero ? empty : this._tiles [xnynIndex],
				yIsZero ? empty : this._tiles [ynIndex],
				yIsZero || xIsMax ? empty : this._tiles [xpynIndex],
				xIsMax ? empty : this._tiles [xpIndex],
				yIsMax || xIsMax ? empty : this._tiles [xpypIndex],
				yIsMax ? empty : this._tiles [ypIndex],
				yIsMax || xIsZero ? empty : this._tiles [xnypIndex]
			};
			MidpointBilinearBlend (values, tiles, pixes, (int)wTiles, (int)tx, (int)ty, tileDim);
			return;
		}

		// get the DispMap images
		Tile tile = this._tiles [ty * wTiles + tx];
		// Unblended path: an empty tile draws nothing.
		if (tile.itemID == 0) {
			return;
		}
		int tileDimLog = DataUtils.LogCode ((uint)tileDim);
		DispMap dispMap = inv.GetDispMap (tile.kitID, tile.itemID, tileDimLog);
		float[] imagePixes = dispMap.pixes;
		int imageNumTiles = dispMap.numTiles;	// tiles in a row

		// get weights
		float weight = this._weights[ty * wTiles + tx];

		// find out the kit tile to use
		int imageTileX = tile.x % imageNumTiles;
		// Stored cells wrap into the kit grid, so x 5 in a row of 4 cells reads column 1.
		int imageTileY = tile.y % imageNumTiles;

		// pack tile FORMAT: (imageTileY * tileDim + iy) * (tileDim * imageNumTiles) + imageTileX * tileDim + ix
		int tileDimTotal = imageNumTiles * tileDim;
		// With numTiles 4 and tileDim 8, tileDimTotal is 32, and cell (1, 2) starts at 2*8*32 +
		// 1*8 = 520.
		int imageStart = imageTileY * tileDim * tileDimTotal + imageTileX * tileDim;
		long srcWid = wTiles * tileDim;
		long dstStart = ty * tileDim * srcWid + tx * tileDim;

		for (int iy = 0; iy < tileDim; iy++) {
			int src = imageStart + iy*tileDimTotal;
			long dst = dstStart + iy*srcWid;
			for (int ix = 0; ix < tileDim; ix++) {
				float h = imagePixes[src + ix];
				// Taken as a max with what is already in pixes, so overlapping draws keep the
				// highest weighted value instead of summing.
				pixes [dst + ix] = UnityEngine.Mathf.Max (
					pixes [dst + ix], 
					weight * h);
			}
		}
	}
	/// <summary>
	/// Splits the tile into four half-size quadrants. Each quadrant mixes quadrant-sized pieces of
	/// four images, namely the centre and the three neighbours meeting at that corner, using
	/// per-pixel weights from PixUtils.BilinearWeights. It then combines the mix into dest through
	/// _blendFunc. tileDim / 2 rounds down, so with an odd tileDim the last row and column are not
	/// written.
	/// </summary>
	void MidpointBilinearBlend(float[] values, Tile[] tiles, float[] dest, int wTiles, int tx, int ty, int tileDim) {
		// get the tiles to consider
		int tileDimLog = DataUtils.LogCode ((uint)tileDim);

		int wTiles_tileDim = tileDim * wTiles;
		int tileDimOverTwo = tileDim / 2;
		// Index of the tile's top-left pixel in dest; each later quadrant adds tileDimOverTwo
		// columns, tileDimOverTwo rows of wTiles_tileDim, or both.
		int imageIndex = ty * tileDim * wTiles_tileDim + tx * tileDim;
		DispMap[] dispMaps = new DispMap[9];
		dispMaps [0] = inv.GetDispMap (tiles [0].kitID, tiles [0].itemID, tileDimLog);
		// empty stays true only when the centre and all eight neighbours have itemID 0, so a blank
		// centre alone does not stop the blend.
		bool empty = tiles [0].itemID == 0;
		for (int i = 1; i < 9; i++) {
			if (tiles [i].itemID != 0) {
				empty = false;
				dispMaps [i] = inv.GetDispMap (tiles [i].kitID, tiles [i].itemID, tileDimLog);
				int numTiles = dispMaps [i].numTiles;
				// Shifts the neighbour's cell by XN_OFFSET and YN_OFFSET, wrapping once at either
				// end. With numTiles 4, x 3 plus 1 becomes 0, and x 0 minus 1 becomes 3.
				int newX = tiles [i].x + XN_OFFSET [i];
				if (newX < 0) {
					newX = numTiles - 1;
				}
				if (newX == numTiles) {
					newX = 0;
				}
				int newY = tiles [i].y + YN_OFFSET [i];
				if (newY < 0) {
					newY = numTiles - 1;
				}
				if (newY == numTiles) {
					newY = 0;
				}
				tiles [i].x = (short)newX;
				tiles [i].y = (short)newY;
			} else {
				// An empty neighbour borrows the centre's DispMap, so every slot has pixels to
				// index below.
				tiles [i].kitID = 0;
				tiles [i].itemID = 0;
				dispMaps [i] = dispMaps [0];
			}
		}
		if (empty) {
			return;
		}
		// Rows are indexed by the quadrant pixel index yShift*tileDimOverTwo + xShift, and the
		// four columns pair with the quadrant's four slots.
		float[,] weights = PixUtils.BilinearWeights (tileDim / 2);

		/* tile positions in the window
			 * 2 3 4
			 * 1 0 5
			 * 8 7 6
			 */
		// get the images
		// do top left first
		int x = imageIndex;
		// Every quadrant passes its slots in the order bottom-left, bottom-right, top-left,
		// top-right of that quadrant on the diagram, here 1, 0, 2, 3. The same order pairs val0 to
		// val3 with w0, w1, wC and wN.
		DispMap dispMap0 = dispMaps [1];
		DispMap dispMap1 = dispMaps [0];
		DispMap dispMap2 = dispMaps [2];
		DispMap dispMap3 = dispMaps [3];
		float val0 = values[1];
		float val1 = values[0];
		float val2 = values[2];
		float val3 = values[3];
		Tile tile0 = tiles [1];
		Tile tile1 = tiles [0];
		Tile tile2 = tiles [2];
		Tile tile3 = tiles [3];
		int numTiles0 = dispMap0.numTiles;
		int numTiles1 = dispMap1.numTiles;
		int numTiles2 = dispMap2.numTiles;
		int numTiles3 = dispMap3.numTiles;
		int tileDimTotal0 = numTiles0 * tileDim;
		int tileDimTotal1 = numTiles1 * tileDim;
		int tileDimTotal2 = numTiles2 * tileDim;
		int tileDimTotal3 = numTiles3 * tileDim;
		int imageIndex0 = (tile0.y % numTiles0) * tileDim * tileDimTotal0 + (tile0.x % numTiles0) * tileDim;
		int imageIndex1 = (tile1.y % numTiles1) * tileDim * tileDimTotal1 + (tile1.x % numTiles1) * tileDim;
		int imageIndex2 = (tile2.y % numTiles2) * tileDim * tileDimTotal2 + (tile2.x % numTiles2) * tileDim;
		int imageIndex3 = (tile3.y % numTiles3) * tileDim * tileDimTotal3 + (tile3.x % numTiles3) * tileDim;

		float result, cW, c0, c1, c2, c3, pix;
		int x0, x1, x2, x3, offsetPair;
		int dstOffset = 0;
		int i0 = 0;
		int i1 = 0;
		int i2 = 0;
		int i3 = 0;
		int p = 0;
		float h0 = 0;
		float h1 = 0;
		float h2 = 0;
		float h3 = 0;
		float wN = 0;
		float wC = 0;
		float w1 = 0;
		float w0 = 0;
		float dstPix = 0;

		for (int yShift = 0; yShift < tileDimOverTwo; ++yShift) {
			dstOffset = x + yShift*wTiles_tileDim; // move down each row
			x0 = imageIndex0 + yShift*tileDimTotal0;
			x1 = imageIndex1 + yShift*tileDimTotal1;
			x2 = imageIndex2 + yShift*tileDimTotal2;
			x3 = imageIndex3 + yShift*tileDimTotal3;
			p = yShift * tileDimOverTwo;
			for (int xShift = 0; xShift < tileDimOverTwo; ++xShift) {
				// from 4 tiles in kit, use LT tiles
				offsetPair = dstOffset + xShift;

				w0 = weights [p + xShift, 0];
				w1 = weights [p + xShift, 1];
				wC = weights [p + xShift, 2];
				wN = weights [p + xShift, 3];

				i0 = x0 + xShift;
				i1 = x1 + xShift;
				i2 = x2 + xShift;
				i3 = x3 + xShift;
				h0 = dispMap0.pixes[i0];
				h1 = dispMap1.pixes[i1];
				h2 = dispMap2.pixes[i2];
				h3 = dispMap3.pixes[i3];

				// Per-pixel weight: the four anchor values mixed bilinearly, or only the centre
				// weight when _blendWeights is off.
				cW = _blendWeights ? val0 * w0 + val1 * w1 + val2 * wC + val3 * wN : values[0];

				// Each anchor weight is shared equally among the images touching it. The left
				// midpoint w0 is split in half between the left and centre images, the corner wC
				// in quarters among all four, the up midpoint wN in half between centre and up,
				// and the centre point w1 goes to the centre alone. The coefficients therefore add
				// up to w0 + w1 + wC + wN.
				c2 = wC * 0.25f;
				c0 = w0 * 0.5f + c2;
				c1 = c0 + w1 + wN * 0.5f;
				c3 = c2 + wN * 0.5f;
				pix = h0 * c0 + h1 * c1 + h2 * c2 + h3 * c3;

				dstPix = dest [offsetPair];
				// Take dest 0.3, cW 0.5 and pix 0.8: Add gives 0.7, Max gives 0.4, and AddMax with
				// _param1 0.25 gives max(0.3, 0.6) = 0.6, while the value 0 keeps 0.3.
				switch (_blendFunc) {
				case BlendFunction.Add: 
					result = dstPix + cW * pix;
					break;
				case BlendFunction.Max:
					result = UnityEngine.Mathf.Max (dstPix, cW * pix);
					break;
				case BlendFunction.AddMax:
					result = UnityEngine.Mathf.Max (dstPix, (cW + _param1) * pix);
					break;
				default:
					result = dstPix;
					break;
				}

				dest [offsetPair] = result;
			}
		}

		// do top right
		dispMap0 = dispMaps [0];
		// Top-right quadrant: slots 0, 5, 3, 4 (centre, right, up, up-right), read from the right
		// half of each cell.
		dispMap1 = dispMaps [5];
		dispMap2 = dispMaps [3];
		dispMap3 = dispMaps [4];
		val0 = values[0];
		val1 = values[5];
		val2 = values[3];
		val3 = values[4];
		tile0 = tiles [0];
		tile1 = tiles [5];
		tile2 = tiles [3];
		tile3 = tiles [4];
		numTiles0 = dispMap0.numTiles;
		numTiles1 = dispMap1.numTiles;
		numTiles2 = dispMap2.numTiles;
		numTiles3 = dispMap3.numTiles;
		tileDimTotal0 = numTiles0 * tileDim;
		tileDimTotal1 = numTiles1 * tileDim;
		tileDimTotal2 = numTiles2 * tileDim;
		tileDimTotal3 = numTiles3 * tileDim;
		// pattern for getting tiles from layout
		imageIndex0 = (tile0.y % numTiles0) * tileDim * tileDimTotal0 + (tile0.x % numTiles0) * tileDim + tileDimOverTwo;
		imageIndex1 = (tile1.y % numTiles1) * tileDim * tileDimTotal1 + (tile1.x % numTiles1) * tileDim + tileDimOverTwo;
		imageIndex2 = (tile2.y % numTiles2) * tileDim * tileDimTotal2 + (tile2.x % numTiles2) * tileDim + tileDimOverTwo;
		imageIndex3 = (tile3.y % numTiles3) * tileDim * tileDimTotal3 + (tile3.x % numTiles3) * tileDim + tileDimOverTwo;
		for (int yShift = 0; yShift < tileDimOverTwo; ++yShift) {
			dstOffset = x + yShift*wTiles_tileDim + tileDimOverTwo; // move down each row, move over by half the tile size
			x0 = imageIndex0 + yShift*tileDimTotal0;
			x1 = imageIndex1 + yShift*tileDimTotal1;
			x2 = imageIndex2 + yShift*tileDimTotal2;
			x3 = imageIndex3 + yShift*tileDimTotal3;
			p = yShift * tileDimOverTwo;
			for (int xShift = 0; xShift < tileDimOverTwo; ++xShift) {
				// from 4 tiles in kit, use RT tiles
				offsetPair = dstOffset + xShift;

				w0 = weights [p + xShift, 0];
				w1 = weights [p + xShift, 1];
				wC = weights [p + xShift, 2];
				wN = weights [p + xShift, 3];

				i0 = x0 + xShift;
				i1 = x1 + xShift;
				i2 = x2 + xShift;
				i3 = x3 + xShift;
				h0 = dispMap0.pixes[i0];
				h1 = dispMap1.pixes[i1];
				h2 = dispMap2.pixes[i2];
				h3 = dispMap3.pixes[i3];

				cW = _blendWeights ? val0 * w0 + val1 * w1 + val2 * wC + val3 * wN : values[0];

				// Same sharing as in the first quadrant: the up-right corner wN is split in
				// quarters, the right midpoint w1 and the up midpoint wC are split in half, and
				// the centre point w0 goes wholly to the centre image h0.
				c3 = wN * 0.25f;
				c1 = w1 * 0.5f + c3;
				c2 = wC * 0.5f + c3;
				c0 = w0 + w1 * 0.5f + c2;
				pix = h0 * c0 + h1 * c1 + h2 * c2 + h3 * c3;

				dstPix = dest [offsetPair];
				switch (_blendFunc) {
				case BlendFunction.Add: 
					result = dstPix + cW * pix;
					break;
				case BlendFunction.Max:
					result = UnityEngine.Mathf.Max (dstPix, cW * pix);
					break;
				case BlendFunction.AddMax:
					result = UnityEngine.Mathf.Max (dstPix, (cW + _param1) * pix);
					break;
				default:
					result = dstPix;
					break;
				}

				dest [offsetPair] = result;
			}
		}

		// do bottom left
		dispMap0 = dispMaps [8];
		// Bottom-left quadrant: slots 8, 7, 1, 0, read from the lower half of each cell and
		// written tileDimOverTwo rows down.
		dispMap1 = dispMaps [7];
		dispMap2 = dispMaps [1];
		dispMap3 = dispMaps [0];
		val0 = values[8];
		val1 = values[7];
		val2 = values[1];
		val3 = values[0];
		tile0 = tiles [8];
		tile1 = tiles [7];
		tile2 = tiles [1];
		tile3 = tiles [0];
		numTiles0 = dispMap0.numTiles;
		numTiles1 = dispMap1.numTiles;
		numTiles2 = dispMap2.numTiles;
		numTiles3 = dispMap3.numTiles;
		tileDimTotal0 = numTiles0 * tileDim;
		tileDimTotal1 = numTiles1 * tileDim;
		tileDimTotal2 = numTiles2 * tileDim;
		tileDimTotal3 = numTiles3 * tileDim;
		// pattern for getting tiles from layout
		imageIndex0 = ((tile0.y % numTiles0) * tileDim + tileDimOverTwo) * tileDimTotal0 + (tile0.x % numTiles0) * tileDim;
		// For numTiles 4, tileDim 8 and cell (1, 2) this gives (2*8 + 4)*32 + 1*8 = 648.
		imageIndex1 = ((tile1.y % numTiles1) * tileDim + tileDimOverTwo)  * tileDimTotal1 + (tile1.x % numTiles1) * tileDim;
		imageIndex2 = ((tile2.y % numTiles2) * tileDim + tileDimOverTwo) * tileDimTotal2 + (tile2.x % numTiles2) * tileDim;
		imageIndex3 = ((tile3.y % numTiles3) * tileDim + tileDimOverTwo) * tileDimTotal3 + (tile3.x % numTiles3) * tileDim;
		for (int yShift = 0; yShift < tileDimOverTwo; ++yShift) {
			dstOffset = x + yShift*wTiles_tileDim + tileDimOverTwo * wTiles_tileDim; // move down each row, move down by half the tile size
			x0 = imageIndex0 + yShift*tileDimTotal0;
			x1 = imageIndex1 + yShift*tileDimTotal1;
			x2 = imageIndex2 + yShift*tileDimTotal2;
			x3 = imageIndex3 + yShift*tileDimTotal3;
			p = yShift * tileDimOverTwo;
			for (int xShift = 0; xShift < tileDimOverTwo; ++xShift) {
				// from 4 tiles in kit, use LB tiles
				offsetPair = dstOffset + xShift;

				w0 = weights [p + xShift, 0];
				w1 = weights [p + xShift, 1];
				wC = weights [p + xShift, 2];
				wN = weights [p + xShift, 3];

				i0 = x0 + xShift;
				i1 = x1 + xShift;
				i2 = x2 + xShift;
				i3 = x3 + xShift;
				h0 = dispMap0.pixes[i0];
				h1 = dispMap1.pixes[i1];
				h2 = dispMap2.pixes[i2];
				h3 = dispMap3.pixes[i3];

				cW = _blendWeights ? val0 * w0 + val1 * w1 + val2 * wC + val3 * wN : values[0];

				// Here the corner w0 is split in quarters, the down midpoint w1 and the left
				// midpoint wC are split in half, and the centre point wN goes wholly to the centre
				// image h3.
				c0 = w0 * 0.25f;
				c1 = c0 + w1 * 0.5f;
				c2 = c0 + wC * 0.5f;
				c3 = c1 + wC * 0.5f + wN;
				pix = h0 * c0 + h1 * c1 + h2 * c2 + h3 * c3;

				dstPix = dest [offsetPair];
				switch (_blendFunc) {
				case BlendFunction.Add: 
					result = dstPix + cW * pix;
					break;
				case BlendFunction.Max:
					result = UnityEngine.Mathf.Max (dstPix, cW * pix);
					break;
				case BlendFunction.AddMax:
					result = UnityEngine.Mathf.Max (dstPix, (cW + _param1) * pix);
					break;
				default:
					result = dstPix;
					break;
				}
				dest [offsetPair] = result;
			}
		}


		// do bottom right
		dispMap0 = dispMaps [7];
		// Bottom-right quadrant: slots 7, 6, 0, 5, read from the lower-right quarter of each cell.
		dispMap1 = dispMaps [6];
		dispMap2 = dispMaps [0];
		dispMap3 = dispMaps [5];
		val0 = values[7];
		val1 = values[6];
		val2 = values[0];
		val3 = values[5];
		tile0 = tiles [7];
		tile1 = tiles [6];
		tile2 = tiles [0];
		tile3 = tiles [5];
		numTiles0 = dispMap0.numTiles;
		numTiles1 = dispMap1.numTiles;
		numTiles2 = dispMap2.numTiles;
		numTiles3 = dispMap3.numTiles;
		tileDimTotal0 = numTiles0 * tileDim;
		tileDimTotal1 = numTiles1 * tileDim;
		tileDimTotal2 = numTiles2 * tileDim;
		tileDimTotal3 = numTiles3 * tileDim;
		// pattern for getting tiles from layout
		imageIndex0 = ((tile0.y % numTiles0) * tileDim + tileDimOverTwo) * tileDimTotal0 + (tile0.x % numTiles0) * tileDim + tileDimOverTwo;
		// The same cell gives (2*8 + 4)*32 + 1*8 + 4 = 652.
		imageIndex1 = ((tile1.y % numTiles1) * tileDim + tileDimOverTwo) * tileDimTotal1 + (tile1.x % numTiles1) * tileDim + tileDimOverTwo;
		imageIndex2 = ((tile2.y % numTiles2) * tileDim + tileDimOverTwo) * tileDimTotal2 + (tile2.x % numTiles2) * tileDim + tileDimOverTwo;
		imageIndex3 = ((tile3.y % numTiles3) * tileDim + tileDimOverTwo) * tileDimTotal3 + (tile3.x % numTiles3) * tileDim + tileDimOverTwo;
		for (int yShift = 0; yShift < tileDimOverTwo; ++yShift) {
			dstOffset = x + yShift*wTiles_tileDim + tileDimOverTwo * wTiles_tileDim + tileDimOverTwo; // move down each row, move down and over by half the tile size
			x0 = imageIndex0 + yShift*tileDimTotal0;
			x1 = imageIndex1 + yShift*tileDimTotal1;
			x2 = imageIndex2 + yShift*tileDimTotal2;
			x3 = imageIndex3 + yShift*tileDimTotal3;
			p = yShift * tileDimOverTwo;
			for (int xShift = 0; xShift < tileDimOverTwo; ++xShift) {
				// from 4 tiles in kit, use RB tiles
				offsetPair = dstOffset + xShift;

				w0 = weights [p + xShift, 0];
				w1 = weights [p + xShift, 1];
				wC = weights [p + xShift, 2];
				wN = weights [p + xShift, 3];

				i0 = x0 + xShift;
				i1 = x1 + xShift;
				i2 = x2 + xShift;
				i3 = x3 + xShift;
				h0 = dispMap0.pixes[i0];
				h1 = dispMap1.pixes[i1];
				h2 = dispMap2.pixes[i2];
				h3 = dispMap3.pixes[i3];

				cW = _blendWeights ? val0 * w0 + val1 * w1 + val2 * wC + val3 * wN : values[0];

				// The corner w1 is split in quarters, the down midpoint w0 and the right midpoint
				// wN are split in half, and the centre point wC goes wholly to the centre image
				// h2.
				c1 = w1 * 0.25f;
				c0 = w0 * 0.5f + c1;
				c3 = c1 + wN * 0.5f;
				c2 = c0 + wC + wN * 0.5f;
				pix = h0 * c0 + h1 * c1 + h2 * c2 + h3 * c3;

				dstPix = dest [offsetPair];
				switch (_blendFunc) {
				case BlendFunction.Add: 
					result = dstPix + cW * pix;
					break;
				case BlendFunction.Max:
					result = UnityEngine.Mathf.Max (dstPix, cW * pix);
					break;
				case BlendFunction.AddMax:
					result = UnityEngine.Mathf.Max (dstPix, (cW + _param1) * pix);
					break;
				default:
					result = dstPix;
					break;
				}

				dest [offsetPair] = result;
			}
		}
		return;
	}

}

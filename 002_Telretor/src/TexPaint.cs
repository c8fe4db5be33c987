/*
 * Turns touch gestures on a part into texture edits on that part's displacement map, which holds
 * two weight layers. In camera mode, the first finger that hits the Displacer layer drags a
 * per-tile brush through TextureTiles and TexturePoint, and a second finger switches that stroke
 * to erasing. Outside camera mode, Touch records fingers, and Tap then fills or clears the whole
 * part through TexturePart. Item, wheel position and layer are reread from the selection wheel on
 * every Touch and Tap. Painting and texturing flags arrive through event listeners registered in
 * Start.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TexPaint : Controller {
	/// <summary>
	/// Scales the finger's screen delta per second, times a further 0.01, into brush speed.
	/// </summary>
	public float PixelSpeed 											= 0.1f;

	/// <summary>
	/// Layer 0 is "texture" and layer 1 is "detail", and every per-layer array below is indexed by
	/// these.
	/// </summary>
	private const int NUM_LAYERS 										= 2;
	// list cannot be modified after initialization
	public float[] layerMaxWeights 										= new float[]{1.5f, 1.5f};
	public float[] layerMinSpeeds 										= new float[]{0.25f, 0.5f};
	public float[] layerMaxSpeeds 										= new float[]{5.0f, 10.0f};
	public float[] globalWeights										= new float[]{0.1f, 0.1f};
	/// <summary>
	/// Lower bound that WeightPaintAdd enforces, so one touch on an empty tile already reaches a
	/// visible weight.
	/// </summary>
	private readonly float[] WPA_MinWeights 							= new float[]{0.1f, 0.3f};

	/// <summary>
	/// A fingerId of -1 means the slot is free.
	/// </summary>
	private int fingerOne 												= -1;
	private int fingerTwo 												= -1;
	/// <summary>
	/// Fingers seen by Touch outside camera mode, kept so that Tap and Move can recognise them.
	/// </summary>
	private readonly List<Finger> tapFingers 							= new List<Finger>();

	public ModDrawerRoot selWheel;
	public Controller selWheel_;

	private Displacer displacer;
	/// <summary>
	/// Non-null once a stroke has started; End clears it.
	/// </summary>
	private float[] lastUV;
	private int selLayerIdx;
	private Func<float, float, float> selWeightFunc;
	// used for tex eraser
	private int selPosition;
	/// <summary>
	/// Zero means no valid brush item, and painting is then skipped.
	/// </summary>
	private ushort selDispmap;
	private AudioClip swipeClip, eraseClip;
	private AudioSource audioSource;

	private static Dictionary<int, string> layerToString;

	public static int hackish 											= 0;

	public void Awake() {
		layerToString 													= new Dictionary<int, string>();
		layerToString[0] 												= "texture";
		layerToString[1] 												= "detail";

		// The explicit cast throws if the assigned controller is not a ModDrawerRoot.
		selWheel 														= (ModDrawerRoot)selWheel_;
	}

	private string SelLayerAsString {
		get {return layerToString[selLayerIdx];}
	}

	private ModelPersistence modelPersistence;
	private GUIController guiController;
	private CameraController cameraController;
	private GUIAudio guiAudio;
	private StateControl appState;

	private bool userIsPainting 										= false;
	private bool userIsTexturing 										= false;

	public void Start() {
		selWeightFunc 													= WeightPaintAdd;
		// Per-layer code indexes layerMaxWeights by 0 and 1, so a wrongly sized inspector value is
		// replaced with defaults.
		if(layerMaxWeights.Length != NUM_LAYERS) {
			layerMaxWeights												= new float[]{1.5f, 1.5f};
		}

		GameObject a													= GameObject.FindWithTag(Tags.AUDIO);
		guiAudio														= a.GetComponent<GUIAudio>();

		audioSource 													= gameObject.AddComponent<AudioSource>();
		audioSource.loop 												= true;
		swipeClip 														= guiAudio.GetClip("texture_swipe");
		eraseClip 														= guiAudio.GetClip("texture_erase");
		audioSource.clip 												= swipeClip;
		audioSource.volume 												= 0.8f;

		GameObject b													= GameObject.FindWithTag(Tags.MANAGERS);
		modelPersistence												= b.GetComponent<ModelPersistence>();
		guiController 													= b.GetComponent<GUIController>();
		cameraController 												= b.GetComponent<CameraController>();
		appState 														= b.GetComponent<StateControl>();

		EventMessenger.AddListener<PaintingEvent>(OnPaintingStatusChanged);
		EventMessenger.AddListener<TexturingEvent>(OnTexturingStatusChanged);
	}

	public void OnPaintingStatusChanged(PaintingEvent eventInfo) {
		userIsPainting 													= eventInfo.isPainting;
	}

	public void OnTexturingStatusChanged(TexturingEvent eventInfo) {
		userIsTexturing 												= eventInfo.isTexturing;
	}

	public static void PrepareDisplacerLayers(Displacer displacer) {
		DisplacementMap dMap											= displacer.DispMap;
		// Layers are built only once, when the map has none. Layer 0 adds and blends images and
		// weights, while layer 1 keeps the maximum without blending.
		if(dMap.layers.Length == 0) { // then need to init layers
			dMap.layers 												= new ImageLayer[NUM_LAYERS];
			dMap.layers[0] 												= new ImageLayer((uint)dMap.wTiles, (uint)dMap.hTiles, Inventory.global);
			dMap.layers[0].blendImages 									= dMap.layers[0].blendWeights = true;
			dMap.layers[0].blendFunc									= ImageLayer.BlendFunction.Add;
			dMap.layers[1] 												= new ImageLayer((uint)dMap.wTiles, (uint)dMap.hTiles, Inventory.global);
			dMap.layers[1].blendImages 									= dMap.layers[1].blendWeights = false;
			dMap.layers[1].blendFunc									= ImageLayer.BlendFunction.Max;
		}
	}

	public void TextureLine(Vector2 fromUV, Vector2 toUV, float speed, Displacer displacer) {
	}

	public void TexturePoint(Vector2 uv, float speed, Displacer displacer) {
		DisplacementMap dMap 											= displacer.DispMap;
		// For example, uv.x = 0.5 with 8 tiles across gives tX = 4. A uv of exactly 1 would fall
		// outside the grid, which TextureTiles avoids by scaling.
		int tX															= (int)Mathf.Floor(uv.x * dMap.wTiles);
		int tY 															= (int)Mathf.Floor(uv.y * dMap.hTiles);
		int tIndex														= tY * dMap.wTiles + tX;
		ImageLayer iLayer;
		float nWeight 													= 0.0f;
		
		// Erasing lowers both layers at once, and a tile whose weight reaches 0 also has its tile
		// data reset.
		if(IsErasing()) {
			for(int l = 0; l < NUM_LAYERS; ++l) {
				iLayer 													= dMap.layers[l];
				float[] weights 										= iLayer.weights;
				nWeight 												= WeightPaintErase(weights[tIndex], speed);
				weights[tIndex] 										= Mathf.Clamp(nWeight, 0.0f, layerMaxWeights[l]);
				if(weights[tIndex] == 0.0f) iLayer.tiles[tIndex].Reset();
			}
		} else if(selDispmap != 0) {
			iLayer 														= dMap.layers[selLayerIdx];
			
			// The result is clamped to 0 up to the layer maximum. The tile also takes the selected
			// item and its own grid coordinates.
			nWeight 													= selWeightFunc(iLayer.weights[tIndex], speed);
			float weight 												= Mathf.Clamp(nWeight, 0.0f, layerMaxWeights[selLayerIdx]);
			iLayer.weights[tIndex] 										= weight;
			iLayer.tiles[tIndex].itemID 								= (short)selDispmap;
			iLayer.tiles[tIndex].x 										= (short)tX;
			iLayer.tiles[tIndex].y 										= (short)tY;
		}
		// Runs even when neither branch changed anything, for example when no item is selected.
		dMap.MarkDirty(tX, tY);
	}

	public void TextureTiles(Ray ray, RaycastHit hit, Finger finger) {
		// Hits without valid texture coordinates are ignored.
		if(hit.textureCoord[0] < 0.0f || hit.textureCoord[1] < 0.0f) return;

		// The factor 0.9999 keeps a coordinate of 1.0 on the last tile instead of one past it.
		Vector2 uv 														= new Vector2(hit.textureCoord[0] * 0.9999f, hit.textureCoord[1] * 0.9999f);

		// measure the delta
		Vector2 from 													= Vector2.zero, to = Vector2.zero;
		float mag 														= 0.0f;
		// On later calls, to is the stored value and is written back unchanged, so lastUV keeps
		// the stroke's first UV. Its being non-null is what switches mag to the finger's screen
		// delta.
		if(lastUV != null) {
			to 															= new Vector2(lastUV[0], lastUV[1]);
			from 														= uv;
			mag 														= finger.deltaPosition.magnitude;
		} else { // no delta
			from = to 													= uv;
			mag 														= 0.0f;
		}

		// find the speed
		float speed 													= Mathf.Clamp(mag / Time.deltaTime * PixelSpeed * 0.01f, layerMinSpeeds[selLayerIdx], layerMaxSpeeds[selLayerIdx]);
		
		TexturePoint(from, speed, displacer);
		lastUV 															= new float[]{to.x, to.y};
	}

	// @return whether texturing was possible -- no displacer, or bad selWheel position (i.e. off edge) avoid
	public bool TexturePart(PartControl part) {
		// Returns true after erasing as well. It returns false only when there is no displacer or
		// no selected item.
		Displacer displacer 											= part.Displacer;
		if(displacer != null) {
			if(IsErasing()) {
				// The erase sound plays even when the map was already empty, but only a real erase
				// is logged.
				if(!displacer.DispMap.IsEmpty()) {
					displacer.DispMap.Reset();
					Tracking.LogTexturesErased();
				}
				guiAudio.Play("texture_erase");
			} else {
				if(selDispmap == 0) { // don't bother, no valid dispmap
					return false;
				} else {
					guiAudio.Play("object_texture_global");
					if(appState.mode == Modes.CAMERA) {
						Tracking.LogTexturesApplied(SelLayerAsString, selWheel.GetSelectedPosition(), true);
					} else {
						Tracking.LogTexturesApplied(SelLayerAsString, selWheel.GetSelectedPosition());
					}
				}
				// Erasing skips this step, so layers are ensured only on the apply path.
				PrepareDisplacerLayers(displacer);
				DisplacementMap dMap 									= displacer.DispMap;
				ImageLayer iLayer;
				
				// set applied layer
				iLayer 													= dMap.layers[selLayerIdx];
				float[] weights 										= iLayer.weights;
				ImageLayer.Tile[] tiles 								= iLayer.tiles;
				int x, y, idx;
				for(y = 0; y < dMap.hTiles; ++y) {
					for(x = 0; x < dMap.wTiles; ++x) {
						idx 												= y * dMap.wTiles + x;
						// Every tile of the selected layer gets the same global weight and item,
						// each tile carrying its own coordinates.
						weights[idx] 										= globalWeights[selLayerIdx];
						tiles[idx].itemID 									= (short)selDispmap;
						tiles[idx].x 										= (short)x;
						tiles[idx].y 										= (short)y;
						dMap.MarkDirty(x, y);
					}
				}
				
				// erase alternate layer
				iLayer 													= dMap.layers[selLayerIdx == 0 ? 1 : 0];
				weights 												= iLayer.weights;
				tiles 													= iLayer.tiles;
				for(int i = 0; i < weights.Length; ++i) {
					weights[i] 											= 0f;
					iLayer.tiles[i].Reset();
				}
				
				displacer.Cache();
			}
			return true;
		}
		return false;
	}

	private Displacer GetDisplacer(RaycastHit hit) {
		// Only MeshCollider hits are accepted, because Unity returns texture coordinates only for
		// them.
		MeshCollider mc 												= hit.collider as MeshCollider;
		if(mc == null) return null;
		Displacer d 													= hit.collider.gameObject.GetComponent<Displacer>();
		if(d != null && d.enabled) {
			PrepareDisplacerLayers(d);
			return d;
		}
		return null;
	}

	private bool IsErasing() {
		// Wheel position 0 is the eraser, and holding a second finger also turns the stroke into
		// erasing.
		return selPosition == 0 || fingerTwo != -1;
	}

	private void UpdateBrushSelection() {
		if(selWheel != null) {
			selDispmap 													= (ushort)selWheel.GetSelectedID();
			selPosition													= selWheel.GetSelectedPosition();
			// The wheel's layer is 1-based here: 1 maps to index 0, 2 to index 1, and anything
			// else is clamped into 0..1.
			selLayerIdx 												= Mathf.Clamp(selWheel.GetSelectedLayer() - 1, 0, 1);
		} else {
			Debug.Log("Warning, TexPaint has no selWheel");
		}
	}

	public float WeightPaintAdd(float w, float speed) {
		// For example, w = 0 and speed = 1 at 0.02 s per frame give 0.02, which the floor for
		// layer 0 raises to 0.1.
		return Mathf.Max(WPA_MinWeights[selLayerIdx], w + Time.deltaTime * speed);
	}
	
	public float WeightPaintErase(float w, float speed) {
		// This can go negative, and TexturePoint clamps the result to 0.
		return w - Time.deltaTime * speed;
	}

	public override bool Touch(Finger finger, int catchOrder) {
		// Only the first catch is handled.
		if(catchOrder > 0) return false;

		// In camera mode only the Focus layer is hit; otherwise every layer except Displacer and
		// Ignore can be hit.
		PartControl part 												= appState.mode == Modes.CAMERA ? Util.GetPartControlAtScreenPoint(finger.position, 1 << LayerMask.NameToLayer("Focus")) : Util.GetPartControlAtScreenPoint(finger.position, ~(1 << LayerMask.NameToLayer("Displacer") | 1 << LayerMask.NameToLayer("Ignore")));
		if(part == null) return false;
		if(appState.mode == Modes.CAMERA && part != cameraController.activePart) return false;

		UpdateBrushSelection();

		if(appState.mode == Modes.CAMERA) {
			// When painting without texturing, a touch colours the part instead of texturing it.
			if(userIsPainting && !userIsTexturing) {
				guiAudio.Play("color_tap");
				part.Paint();
				guiController.ReOpenModifyDrawer();
				return true;
			}
			if(fingerOne == -1 || finger.fingerId == fingerOne) {
				Ray ray 												= Camera.main.ScreenPointToRay((Vector3)finger.position);
				RaycastHit hit;
				if(Physics.Raycast(ray, out hit, 100f, 1 << LayerMask.NameToLayer("Displacer")) && hit.collider != null) { // ensure display part is clicked
					// The finger is claimed on any Displacer hit, even if no usable displacer is
					// found.
					fingerOne 											= finger.fingerId;
					displacer 											= GetDisplacer(hit);
					if(displacer != null) {
						TextureTiles(ray, hit, finger);
						if(IsErasing()) {
							if(!displacer.DispMap.IsEmpty()) {
								Tracking.LogTexturesErased();
							}
							audioSource.clip 							= eraseClip;
						} else {
							if(appState.mode == Modes.CAMERA) {
								Tracking.LogTexturesApplied(SelLayerAsString, selWheel.GetSelectedPosition(), true);
							} else {
								Tracking.LogTexturesApplied(SelLayerAsString, selWheel.GetSelectedPosition());
							}
							audioSource.clip 							= swipeClip;
						}
						audioSource.Play();
						guiController.ReOpenModifyDrawer();
						return true;
					}
				}
			} else if(fingerTwo == -1) { // make this the eraser
				fingerTwo = finger.fingerId;
				if(audioSource.isPlaying) audioSource.Stop();
				audioSource.clip 										= eraseClip;
				audioSource.Play();
				return true;
			}
		} else if(userIsPainting || userIsTexturing) {
			tapFingers.Add(finger);
			finger.part 												= part;
			return true;
		}

		return false;
	}

	public override bool Tap(Finger finger, int catchOrder) {
		// Only fingers that Touch recorded count as taps.
		if(tapFingers.IndexOf(finger) == -1) return false;

		PartControl part 												= finger.part;
		if(part == null) return false;
		if(appState.mode == Modes.CAMERA && part != cameraController.activePart) return false;

		if(userIsPainting && !userIsTexturing) {
			part.Paint();
			part.Poser_.OpenContextSphere();
			part.Poser_.Painted 										= true;
			guiAudio.Play("color_tap");
			modelPersistence.SaveActiveStructure(false);
			return true;
		}

		UpdateBrushSelection();

		// A whole-part texture is applied only outside camera mode, and the structure is saved
		// afterwards.
		if(appState.mode != Modes.CAMERA && userIsTexturing) {
			if(fingerOne == -1 || finger.fingerId == fingerOne) {
				TexturePart(part);
				part.Poser_.Painted 									= true;
				modelPersistence.SaveActiveStructure(false);
				return true;
			}
		}

		return false;
	}

	public override bool Move(Finger finger, int catchOrder) {
		// A recorded finger that moves past the tap radius is dropped, so it no longer counts as a
		// tap.
		if(tapFingers.IndexOf(finger) != -1 && finger.tapRadiusBroken) {
			tapFingers.Remove(finger);
			return false;
		} else if(finger.fingerId == fingerOne) {
			Ray ray 												= Camera.main.ScreenPointToRay((Vector3)finger.position);
			RaycastHit hit;
			if(Physics.Raycast(ray, out hit, 100f, 1 << LayerMask.NameToLayer("Displacer")) && hit.collider != null) { // ensure display part is clicked
				if(displacer != null) {
					TextureTiles(ray, hit, finger);
				} else {
					Debug.Log("Unexpected: Move after End (no displacer!)");
				}
			}
		}
		return true;
	}

	public override bool Stationary(Finger finger, int catchOrder) {
		// A finger held still keeps painting through Move. Since mag is 0 there, weight still
		// grows at the layer's minimum speed.
		if(tapFingers.IndexOf(finger) == -1) {
			return Move(finger, catchOrder);
		}
		return true;
	}

	public override bool End(Finger finger, int catchOrder) {
		// Lifting the stroke's finger ends the whole gesture, including the eraser finger.
		if(finger.fingerId == fingerOne) {
			displacer 												= null;
			lastUV 													= null;
			fingerOne 												= -1;
			fingerTwo 												= -1;
		} else if(finger.fingerId == fingerTwo) {
			fingerTwo 												= -1;
		} else {
			tapFingers.Remove(finger);
		}
		// Every finger release stops the loop sound and clears the stroke origin.
		lastUV 														= null;
		audioSource.Stop();
		return true;
	}
}

/*
 * Fades the alpha and colour of every MeshRenderer material under a GameObject, using two optional
 * curves sampled at Time.time. The constructor builds a two-way map between each material and a
 * copy meant for transparent rendering. Update samples the curves. Then, whenever alpha crosses
 * ALPHA_THRESHOLD, it swaps every renderer slot to its mapped partner before writing the colour.
 * Reset swaps the slots back, destroys the copies and empties the map, after which the update
 * methods do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AlphaFader {
	/// <summary>
	/// Alpha below this uses the transparent copies; at or above it, the originals are used.
	/// </summary>
	public const float ALPHA_THRESHOLD 							= 0.99f;

	public float alpha 											= 1f;
	public Curve alphaCurve;

	public Color color 											= Color.white;
	public Curve colorCurve;

	public delegate void FadeFinishedHandler(object sender);
	public event FadeFinishedHandler OnFadeFinished;

	private readonly GameObject go;

	/// <summary>
	/// Keyed by instance ID and filled in both directions (original to copy and copy to original),
	/// so one lookup swaps a slot either way.
	/// </summary>
	private readonly Dictionary<int, Material> matMap 			= new Dictionary<int, Material>();
	private readonly Material alphaMaterial;
	private bool isAlphaSet										= false;

	public AlphaFader(GameObject target, Material alphaMat, Curve alphaCurve, Curve colorCurve) {
		this.go 				= target;
		this.alphaCurve			= alphaCurve;
		this.colorCurve 		= colorCurve;
		this.alphaMaterial 		= alphaMat;

		ForEachMaterial(Initialize);
	}

	public void Update() {
		UpdateValues();
		UpdateMaterials();
	}

	public void UpdateValues() {
		if(matMap.Count > 0) {
			float t = Time.time;
			bool alphaComplete 	= true, colorComplete = true;
			if(alphaCurve != null) {
				alpha 			= alphaCurve.V(t);
				alphaComplete	= alphaCurve.Done(t);
			}
			if(colorCurve != null) {
				color 			= colorCurve.VColor(t);
				colorComplete 	= colorCurve.Done(t);
			}

			if(alphaComplete && colorComplete && OnFadeFinished != null) {
				OnFadeFinished(this);
				// Handlers run once and then all are removed, so the event fires only on the first
				// finished frame until new handlers subscribe.
				foreach(Delegate d in OnFadeFinished.GetInvocationList()) {
					OnFadeFinished -= (FadeFinishedHandler)d;
				}
			}
		}
	}

	public void UpdateMaterials() {
		if(matMap.Count > 0) {
			// swap correct mats if alpha changed
			if((alpha < ALPHA_THRESHOLD) != isAlphaSet) { // alpha mat on and alpha below threshold or vice versa
				ForEachMaterial(SwapMaterial);
				isAlphaSet 	= !isAlphaSet;
			}

			// update color and alpha
			ForEachMaterial(SetColorAndAlpha);
		}
	}

	public void Reset() {
		if(matMap.Count > 0) {
			ForEachMaterial(ResetMaterial);
			isAlphaSet 	= false;
			matMap.Clear();
		}
	}

	/// <summary>
	/// Forces one material set regardless of alpha and returns the previous state; the next
	/// UpdateMaterials swaps again if alpha disagrees with it.
	/// </summary>
	public bool SetAlphaMat(bool alpha) {
		bool previous 	= isAlphaSet;
		if(matMap.Count > 0 && alpha != isAlphaSet) {
			ForEachMaterial(SwapMaterial);
			isAlphaSet = !isAlphaSet;
		}
		return previous;
	}

	/// <summary>
	/// A missing curve counts as finished; the check uses Position reaching 1 rather than Done.
	/// </summary>
	public bool IsStable() {
		return (alphaCurve == null || alphaCurve.Position() >= 1.0) &&
			   (colorCurve == null || colorCurve.Position() >= 1.0);
	}

	/// <summary>
	/// A null result from func leaves a slot unchanged; any other result replaces it and causes the
	/// renderer's array to be reassigned. Inactive children are included.
	/// </summary>
	private void ForEachMaterial(Func<Material, Material, Material> func) {
		if(go == null) return;

		IEnumerator renderers										= go.GetComponentsInChildren<MeshRenderer>(true).GetEnumerator();
		while(renderers.MoveNext()) {
			MeshRenderer mr 										= renderers.Current as MeshRenderer;
			Material[] mats 										= mr.sharedMaterials;
			bool changed 											= false;

			for(int i = 0; i < mats.Length; ++i) {
				Material mat										= mats[i];
				Material mapped 									= null;
				matMap.TryGetValue(mat.GetInstanceID(), out mapped);
				Material update 									= func(mat, mapped);
				if(update != null) {
					mats[i]											= update;
					changed 										= true;
				}
			}

			if(changed) mr.materials 								= mats;
		}
	}

	private Material Initialize(Material curr, Material mapped) {
		if(mapped == null) {
			// The copy comes from alphaMat when one was given, otherwise from the current
			// material.
			Material alphaReplacement 							= GameObject.Instantiate(alphaMaterial != null ? alphaMaterial : curr);
			Material original									= null;
			if(colorCurve != null) { // need to mutate source material
				original 										= GameObject.Instantiate(curr);
				original.color 									= colorCurve.VColor(Time.time);
			} else { // can mutate source safely
				original										= curr;
			}

			alphaReplacement.color 								= original.color;

			matMap[original.GetInstanceID()] 					= alphaReplacement;
			if(original.GetInstanceID() != alphaReplacement.GetInstanceID()) {
				matMap[alphaReplacement.GetInstanceID()] 		= original;
			}

			// With a colour curve the renderer must show the recoloured copy, so it replaces the
			// slot; otherwise the slot is left as it is.
			return colorCurve != null ? original : null;
		}
		return null;
	}

	private Material SetColorAndAlpha(Material curr, Material mapped) {
		Color c 												= colorCurve != null ? color : curr.color;
		curr.color 												= MeshUtils.AlphaColor(c, alpha);
		return curr;
	}

	private Material SwapMaterial(Material curr, Material mapped) {
		return mapped;
	}

	private Material ResetMaterial(Material curr, Material mapped) {
		// While swapped, curr is a copy, so it is destroyed and its original is put back;
		// otherwise only the mapped copy is destroyed.
		if(isAlphaSet && matMap.ContainsKey(curr.GetInstanceID())) { // set to alpha mat, and we need to dispose
			GameObject.Destroy(curr);
			return mapped;
		} else if(!isAlphaSet && mapped != null) { // not set to alpha mat
			GameObject.Destroy(mapped);
		}
		return null;
	}
}

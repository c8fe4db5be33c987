/*
 * Snapshots posed part chains into plain orientation lists so a keyframe can be read back without
 * the live chains. A part chain snapshot stores each part's orientation in chain order plus the
 * chain's root ID. The spine variant also keeps the spine's head orientations. A character
 * keyframe holds one spine and one snapshot per limb in input order, and a jewelry keyframe wraps
 * a single chain.
 */
using UnityEngine;
using System.Collections.Generic;

public class CachedKeyframePartChain {
	
	private List<Quaternion> partOrientations = new List<Quaternion>();
	/// <summary>
	/// Stays -1 until the constructor copies the chain's RootID.
	/// </summary>
	private int rootEntry = -1;

	public CachedKeyframePartChain(PartChain posedChain) {
		for(int i = 0; i < posedChain.partChain.Count; i++) {
			partOrientations.Add(posedChain.GetPartOrientationInChain(i));
		}
		
		rootEntry = posedChain.RootID;
	}

	/// <summary>
	/// Entry is the part's index in the chain when it was captured; an index outside the list
	/// throws.
	/// </summary>
	public Quaternion GetOrientationForPart(int entry) {
		return partOrientations[entry];
	}

	public int GetRootEntryID() {
		return rootEntry;
	}
}

public class CachedKeyframeSpineChain : CachedKeyframePartChain{
	
	private List<Quaternion> headOrientations;

	public CachedKeyframeSpineChain(SpineChain spine) : base(spine) {
		headOrientations = spine.GetHeadOrientations();
	}

	public Quaternion GetHeadOrientation(int entry) {
		return headOrientations[entry];
	}
}


public class CharacterCachedKeyframe {
	
	private CachedKeyframeSpineChain spine;
	private List<CachedKeyframePartChain> limbs = new List<CachedKeyframePartChain>();

	public CharacterCachedKeyframe(SpineChain spine, List<LimbChain> limbs) {
		this.spine = new CachedKeyframeSpineChain(spine);
		
		for(int i = 0; i < limbs.Count; i++) {
			this.limbs.Add(new CachedKeyframePartChain(limbs[i]));
		}
	}

	public CachedKeyframeSpineChain GetSpine() {
		return spine;
	}

	public CachedKeyframePartChain GetLimb(int entry) {
		return limbs[entry];
	}
}

public class JewelryCachedKeyframe {

	private CachedKeyframePartChain parts;

	public JewelryCachedKeyframe(PartChain chain) {
		parts = new CachedKeyframePartChain(chain);
	}

	public CachedKeyframePartChain GetChain() {
		return parts;
	}
}

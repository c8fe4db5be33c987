/*
 * Breaks a bot's connected parts into one spine chain and a set of limb chains, then poses that
 * skeleton from saved poses and saves its own pose to file. AnalyzePose builds the skeleton: it
 * sorts the parts, traces limbs from terminating parts, finds the spine, attaches the leftover
 * branches as limbs, and then computes end points, splines and limb classification. ApplyPose
 * matches the bot's limbs to the pose's limbs with a Munkres assignment and bends each chain onto
 * the pose's rescaled splines. Posed results are cached as keyframes keyed by filename; when
 * animating, Update interpolates from a snapshot to that keyframe. Most steps sit between
 * RotateBotControlToLocalSpace and RestoreBotWorldOrientation, so all geometry is computed in the
 * bot's local space.
 */
using UnityEngine;
using System.Collections.Generic;

using Telretor;
using TelretorData;

public class CharacterPosing : PosingInterface
{
	/// <summary>
	/// Start and end of the running animation: ApplyPose sets both and Update blends between them
	/// each frame.
	/// </summary>
	private CharacterCachedKeyframe fromPose;
	private CharacterCachedKeyframe toPose;

	/// <summary>
	/// Keyframes keyed by pose filename. Reset clears the cache along with the limbs because
	/// keyframes are read back by limb index.
	/// </summary>
	private KeyframeCache<CharacterCachedKeyframe> keyframeCache = new KeyframeCache<CharacterCachedKeyframe>();
	/// <summary>
	/// Every part already claimed by the spine, a limb, a leaf or the accessories.
	/// ConnectLimbsToSpine reads it to find branches that are still unclaimed.
	/// </summary>
	private List<AtomicPart> assignedPartList = new List<AtomicPart>();
	private List<AtomicPart> leafPartList = new List<AtomicPart>();
	private List<AtomicPart> accessoryPartList = new List<AtomicPart>();
	/// <summary>
	/// Rebuilt by each MapLimbsMunkres call and read by PoseLimbs. Keys are the bot's chains;
	/// values are the pose limbs they were matched to.
	/// </summary>
	private Dictionary<LimbChain, Limb> limbMap;
	private SpineChain spine;
	private List<LimbChain> limbs = new List<LimbChain>();

	public CharacterPosing(BotControl botControl, GameObject splinePrefab, bool animate, float animationTime)
	{
		bAnimateToPose = false;
		this.botControl = botControl;
		this.splinePrefab = splinePrefab;
		this.animate = animate;
		this.animateTime = animationTime;

		// Requires a GameObject tagged MANAGERS that carries a ModelPersistence component.
		GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
		modelPersistence = managers.GetComponent<ModelPersistence>();
	}

	public override void Update()
	{
		if (bAnimateToPose)
		{
			bool bFinishedAnimating = false;
			// Time accumulates from zero, reset in ApplyPose. The frame that crosses animateTime
			// still poses at the full fraction, because Mathf.Min caps the eased value at 1,
			// before cleanup runs.
			accumulatedAnimationTime += Time.deltaTime;
			if (accumulatedAnimationTime >= animateTime)
			{
				bFinishedAnimating = true;
			}

			float percentComplete = Mathf.Min(1.0f, Util.CubicEaseInOut(accumulatedAnimationTime, animateTime, 0, 1));
			PoseFromInterpolatedCachedKeyframes(fromPose, toPose, percentComplete);

			if (bFinishedAnimating)
			{
				// Transform cleanup and the save run only once, after the final interpolated
				// frame.
				foreach (PartControl part in botControl.Parts)
				{
					part.CleanTransforms();
				}

				bAnimateToPose = false;
				modelPersistence.SaveActiveStructure(false);
			}
		}
	}

	public override void ApplyPose(Pose pose, string filename)
	{
		CharacterPose characterPoseToApply = new CharacterPose(pose);
		ApplyPose(characterPoseToApply, filename);
	}

	/// <summary>
	/// CalculateEndPoints dereferences the spine, so AnalyzePose must have run before this is
	/// called.
	/// </summary>
	public void ApplyPose(CharacterPose pose, string filename)
	{
		CalculateEndPoints();

		if (animate)
		{
			RotateBotControlToLocalSpace();

			// Cache the current pose for lerping
			fromPose = new CharacterCachedKeyframe(spine, limbs);

			RestoreBotWorldOrientation();

			// Get the keyframe to lerp to
			if (keyframeCache.Contains(filename))
			{
				toPose = keyframeCache.Get(filename);
			}
			else
			{
				// Pose the character to cache it for later use, then return it to the original pose to animate
				CharacterCachedKeyframe oldPose = new CharacterCachedKeyframe(spine, limbs);
				toPose = CreateCachedKeyframe(pose);
				PoseFromCachedKeyframe(oldPose);
				keyframeCache.Add(filename, toPose);
			}

			// Update picks up the animation from the next frame.
			bAnimateToPose = true;
			accumulatedAnimationTime = 0;
		}
		else
		{
			// Without animation the pose lands at once, so the structure is saved here rather than
			// in Update.
			ApplyPoseNoAnimation(pose, filename);
			modelPersistence.SaveActiveStructure(false);
		}
	}

	private void ApplyPoseNoAnimation (CharacterPose pose, string filename)
	{
		RotateBotControlToLocalSpace();

		// Get the cached keyframe for this file if already exists
		CharacterCachedKeyframe characterCachedKeyframe;
		if (keyframeCache.Contains(filename))
		{
			characterCachedKeyframe = keyframeCache.Get(filename);
			// On a cache miss, CreateCachedKeyframe below both poses the bot and returns the
			// keyframe, so no separate pose call is needed.
			PoseFromCachedKeyframe(characterCachedKeyframe);
		}
		else
		{
			characterCachedKeyframe = CreateCachedKeyframe(pose);
			keyframeCache.Add(filename, characterCachedKeyframe);
		}

		RestoreBotWorldOrientation();
	}

	private void PoseSpine(Spine poseSpine)
	{
		CardinalHermiteSpline poseSpline = poseSpine.Spline;

		spine.GenerateSpline();
		CardinalHermiteSpline botSpline = spine.GetSpline(); // This direction corresponds to the bot

		// Pose spine to match translation and length of spine to be posed
		poseSpline.Translate(botSpline.controlPoints[0] - poseSpline.controlPoints[0]);
		float poseSpineLerp = botSpline.GetSplineLength(25) / poseSpline.GetSplineLength(25);
		poseSpline.Scale(poseSpineLerp);

		spine.AlignChainToSpline(poseSpline, poseSpine.Orientations);
		spine.AlignHeadsToHeadList(poseSpine.GetHeadOrientations());
	}

	private void PoseLimbs()
	{
		// Based on the classification, map the limbs appropriately and move to orientation
		foreach (KeyValuePair<LimbChain, Limb> kvp in limbMap)
		{
			LimbChain limbChain = kvp.Key;
			Limb poseLimb = kvp.Value;
			
			// Each limb is anchored at its first part's connector to its parent, then resized to
			// the bot limb's length in the same way as the spine.
			poseLimb.Spline.Translate(limbChain.partChain[0].GetParentConnectorPosition() - poseLimb.Spline.controlPoints[0]);
			float poseSpineLerp = limbChain.GetSpline().GetSplineLength(25) / poseLimb.Spline.GetSplineLength(25);
			poseLimb.Spline.Scale(poseSpineLerp);
			
			limbChain.AlignChainToSpline(poseLimb.Spline, poseLimb.Orientations);

			// The end part is only turned separately when the pose has no per-part orientations
			// but does give a non-zero end orientation.
			if( poseLimb.endPartOrientation.sqrMagnitude > 0 && poseLimb.Orientations == null )
			{
				limbChain.AlignEndPartToOrientation(poseLimb.endPartOrientation);
			}
		}
	}

	public void PoseFromCachedKeyframe(CharacterCachedKeyframe keyframe)
	{
		spine.PoseFromKeyframe(keyframe.GetSpine());
		spine.PoseHeadsFromKeyframe(keyframe.GetSpine());
		
		// Limbs are read by list position, so the keyframe must have been built from this same
		// limbs list.
		for (int i = 0; i < limbs.Count; i++)
		{
			limbs[i].PoseFromKeyframe(keyframe.GetLimb(i));
		}
	}

	public void PoseFromInterpolatedCachedKeyframes(CharacterCachedKeyframe fromKeyframe, CharacterCachedKeyframe toKeyframe, float t)
	{
		// t of 0 reproduces fromKeyframe and t of 1 reproduces toKeyframe, for the spine, the
		// heads and every limb.
		RotateBotControlToLocalSpace();
		spine.InterpolatePoseFromKeyframe(fromKeyframe.GetSpine(), toKeyframe.GetSpine(), t);
		spine.InterpolatePoseHeadsFromKeyframe(fromKeyframe.GetSpine(), toKeyframe.GetSpine(), t);

		for (int i = 0; i < limbs.Count; i++)
		{
			limbs[i].InterpolatePoseFromKeyframe(fromKeyframe.GetLimb(i), toKeyframe.GetLimb(i), t);
		}
		RestoreBotWorldOrientation();
	}

	public override void SavePose(string filename)
	{
		// The analysis is redone only when the bot has changed or has never been analyzed. If the
		// spine is malformed, the method returns before anything is cached or written.
		if (botControl.IsDirtyForPosing () || firstAnalyze)
		{
			if(!AnalyzePose ())
			{
				return;
			}
			
			botControl.SetIsDirtyForPosing (false);
		}
		
		RotateBotControlToLocalSpace();
		CharacterPose pose = GetCurrentGeneralPoseInfo();

		// Cache this file for future use
		CacheKeyframe (filename);
		// Saves the pose as protobuf objects at the given path.
		ProtoLoader.saveObjectToPath<Pose>(filename, pose.GetAsProtoBufObjects ());
		RestoreBotWorldOrientation();
	}


	public CharacterPose GetCurrentGeneralPoseInfo()
	{
		// Splines are regenerated first so the returned pose reflects the parts' current
		// positions.
		GenerateSplines ();

		// Build from general objects
		return new CharacterPose(spine, limbs);
	}

	public override void Remove(string filename)
	{
		keyframeCache.Remove(filename);
	}

	public CharacterCachedKeyframe CreateCachedKeyframe(CharacterPose poseToApply)
	{
		RotateBotControlToLocalSpace();
		// Leaves the bot in the new pose. Aligning the spine and limbs can shift the whole body,
		// so the root's starting position is recorded here and restored after posing.
		Vector3 rootPosition = rootPart.GetPosition();
		
		PoseSpine(poseToApply.Spine);
		// Must run before PoseLimbs, which reads the limbMap built here.
		MapLimbsMunkres(poseToApply);
		PoseLimbs();
		// Move whole constructed part to the old root position
		rootPart.MoveWithAtomicChildrenToTarget(rootPosition);
		
		CharacterCachedKeyframe keyframe = new CharacterCachedKeyframe(spine, limbs);
		RestoreBotWorldOrientation();

		return keyframe;
	}

	private CharacterCachedKeyframe CacheKeyframe(string filename)
	{
		// Cache keyframe for use
		CharacterCachedKeyframe charKeyframe = new CharacterCachedKeyframe (spine, limbs);

		if (!keyframeCache.Contains(filename))
		{
			keyframeCache.Add (filename, charKeyframe);
		}

		return charKeyframe;
	}

	#region Parts Analysis
	public override bool AnalyzePose()
	{
		// Cleared up front, so later SavePose calls re-analyze only when the dirty flag is set,
		// even if this analysis fails.
		firstAnalyze = false;
		Reset(); // Reset for analysis/generalization
		RotateBotControlToLocalSpace();

		rootPart = botControl.GetRootAtomicPart();
		List<AtomicPart> allParts = botControl.AtomicParts;
		List<AtomicPart> terminatingParts = new List<AtomicPart> ();
		List<AtomicPart> generalSpineParts = new List<AtomicPart>();
		SortParts (allParts, terminatingParts, generalSpineParts);

		FindInitialLimbs (terminatingParts);
		// Captured while in local space. Its forward and right vectors are the reference axes for
		// limb classification.
		Transform rootPartTransform = rootPart.GetTransform();

		AnalyzeSpine (generalSpineParts);
		ConnectLimbsToSpine ();
		CalculateEndPoints ();
		GenerateSplines ();
		// Classification needs the spine chain and the generated splines, so it has to run last.
		ClassifyLimbs (rootPartTransform.forward, rootPartTransform.right);

		// CHECKPOINT: Catch malformed generalized spines that will fail later ops
		if(spine.IsMalformed())
		{
			Debug.LogError("Spine was malformed abandoning analysis to prevent crash.");
			// The failure path also restores world orientation, so the bot is not left rotated.
			RestoreBotWorldOrientation();
			return false;
		}

		RestoreBotWorldOrientation();

		return true;
	}

	private void Reset ()
	{
		for (int i = 0; i < limbs.Count; i++)
		{
			limbs [i].Reset ();
		}
		limbs.Clear ();
		
		if (spine != null)
		{
			spine.Reset ();
			// Setting spine to null makes GenerateSplines skip it until AnalyzeSpine creates a new
			// one.
			spine = null;
		}

		assignedPartList.Clear ();
		leafPartList.Clear ();
		accessoryPartList.Clear ();
		keyframeCache.Clear ();
	}

	private static AtomicPart GetPartWithMaxConnections (List<AtomicPart> parts)
	{
		// Uses a strict comparison, so ties keep the earliest part. Returns null when the list is
		// empty or no part has any connection.
		int maxConnections = 0;
		AtomicPart maxConnectedPart = null;
		for (int i = 0; i < parts.Count; i++)
		{
			if (parts [i].GetNumConnections () > maxConnections)
			{
				maxConnections = parts [i].GetNumConnections ();
				maxConnectedPart = parts [i];
			}
		}
		return maxConnectedPart;
	}

	// Descends chain looking for the only limbs that have not been assigned.  
	// They should all be terminating parts, but there may be some that are not.
	// In which case we need to recursively search those as well.
	private void ConnectLimbsToSpine ()
	{
		List<AtomicPart> unassignedConnectedLimbs = spine.GetUnassignedConnectedParts (assignedPartList);
		for (int i = 0; i < unassignedConnectedLimbs.Count; i++)
		{
			AtomicPart unassignedLimb = unassignedConnectedLimbs [i];
			// Terminating parts were already traced by FindInitialLimbs.
			if (unassignedLimb.IsTerminatingPart ())
			{
				continue;
			}
			else
			{
				RecursivelyDescendChainAndFormLimbs (unassignedLimb, new List<AtomicPart>(), Vector3.zero);
			}
		}
	}

	private void BuildLimbFromChain (List<AtomicPart> partChain, int depth)
	{
		LimbChain limb = new LimbChain (botControl, splinePrefab, depth);
		limb.PopulateFromList (partChain);
		limbs.Add (limb);
		// Marks the whole chain as claimed.
		assignedPartList.AddRange (partChain);
	}

	private LimbChain GetContainingLimbFor (AtomicPart part)
	{
		for (int i = 0; i < limbs.Count; i++)
		{
			if (limbs [i].Contains (part))
			{
				return limbs [i];
			}
		}
		return null;
	}

	private void RecursivelyDescendChainAndFormLimbs (AtomicPart currentPart, List<AtomicPart> currentChain, Vector3 previousLimbDirection, int depth = 0)
	{
		// depth counts branch points away from the spine. previousLimbDirection is the unit vector
		// from the entry connector to the exit connector at the previous step; it is zero at the
		// start of a new branch.
		currentChain.Add (currentPart);

		if (currentPart.IsTerminatingPart ())
		{
			BuildLimbFromChain (currentChain, depth);
			return;
		}

		AtomicPart previousPart = currentPart.AtomicParent;
		// The first part in a chain is entered from its parent; later parts are entered from the
		// part before them in the chain.
		if (currentChain.Count > 1)
		{
			previousPart = currentChain [currentChain.Count - 2];
		}
		Vector3 previousConnectorPosition = currentPart.GetConnectorPositionFor (previousPart);

		List<AtomicPart> validNextParts = currentPart.GetConnectedParts ();
		// Removing the part we came from leaves only the onward connections.
		validNextParts.Remove (previousPart);
		if (validNextParts.Count == 1)
		{
			Vector3 nextConnector = currentPart.GetConnectorPositionFor (validNextParts [0]);
			RecursivelyDescendChainAndFormLimbs (validNextParts [0], currentChain, (nextConnector - previousConnectorPosition).normalized, depth);
		}
		else
		{
			AtomicPart nextPart = null;
			AtomicPart bestChainContinuation = null;
			// The dot product of unit vectors is at least -1. For example, with a previous
			// direction of up, an upward branch (dot 1) beats a sideways branch (dot 0) as the
			// continuation.
			float maxDotProduct = -1;
            // Assign any terminating parts and remove them from the valid parts list
			for (int i = validNextParts.Count - 1; i >= 0; i--)
			{
				nextPart = validNextParts [i];

				if (nextPart.IsTerminatingPart ())
				{
					if (!assignedPartList.Contains (nextPart))
					{
						assignedPartList.Add (nextPart);
					}
					// Terminating side parts are claimed but do not become limbs of their own.
					validNextParts.RemoveAt (i);
				}
				else if (previousLimbDirection.sqrMagnitude > 0)
				{
                    // See which part continues the limb chain for limbs with multiple connections
                    Vector3 nextConnector = currentPart.GetConnectorPositionFor (nextPart);
                    float dotProduct = Vector3.Dot(previousLimbDirection, (nextConnector - previousConnectorPosition).normalized);
                    if (dotProduct > maxDotProduct)
                    {
                        bestChainContinuation = nextPart;
                        maxDotProduct = dotProduct;
                    }
                    else
                    {
                        // We have already assigned this part and/or descended it in a previous search, we need to go back through and adjust the depth since it is a descendant
                        LimbChain bulgingLimbChain = GetContainingLimbFor(nextPart);
                        if (bulgingLimbChain != null)
                        {
                            bulgingLimbChain.depth = depth + 1;
                        }
                    }
				}
			}

			// Every branch was terminating, so the chain ends at this part.
			if (validNextParts.Count == 0)
			{
				BuildLimbFromChain (currentChain, depth);
				return;
			}
			else
			{
				// Recursive search down current chain
				if (bestChainContinuation != null)
				{
					validNextParts.Remove (bestChainContinuation);

                    // Check with other limb chains for chain insertions to avoid separation
                    LimbChain containingLimbChain = GetContainingLimbFor(bestChainContinuation);
                    if (containingLimbChain != null)
					{
						// The continuation already belongs to a limb, usually one traced from a
						// terminating part. The current chain is prepended to that limb instead of
						// forming a separate one.
						containingLimbChain.partChain.InsertRange (0, currentChain);
						containingLimbChain.depth = depth;
						assignedPartList.AddRange (currentChain);
					}
					else
					{
						Vector3 nextConnector = currentPart.GetConnectorPositionFor (bestChainContinuation);
						RecursivelyDescendChainAndFormLimbs (bestChainContinuation, currentChain, (nextConnector - previousConnectorPosition).normalized, depth);
					}
				}
				
				// Search all other unassigned parts with new chains
				for (int i = 0; i < validNextParts.Count; i++)
				{
					LimbChain containingLimbChain = GetContainingLimbFor (validNextParts [i]);
					// One of them was inserted as a part of another chain above
					if (containingLimbChain != null)
					{
						continue;
					}
					
					// Each remaining branch starts a new chain one level deeper, with no carried
					// direction.
					RecursivelyDescendChainAndFormLimbs (validNextParts [i], new List<AtomicPart>(), Vector3.zero, depth + 1);
				}
			}
		}
	}

	private void CreateSpine ()
	{
		spine = new SpineChain (botControl, splinePrefab);
	}

	private void AnalyzeSpine (List<AtomicPart> spineParts)
	{
		AtomicPart rootSpinePart = rootPart;
		// Spine parts are the empty hubs from SortParts. The best-connected hub replaces the root
		// as the spine start, unless the root is itself an empty hub or there are no hubs.
		if (!rootPart.IsEmptyHub () && spineParts != null && spineParts.Count > 0)
		{
			rootSpinePart = GetPartWithMaxConnections (spineParts);
		}

		CreateSpine ();
		if (spineParts.Count == 1)
		{
			// Single Spine Part
			spine.partChain.Add (rootSpinePart);
			assignedPartList.Add (rootSpinePart);
		}
		else
		{
			// General Multipart spine search
			spine.FindMultipartSpine (rootSpinePart, assignedPartList);
		}
	}

	private void FindInitialLimbs (List<AtomicPart> terminatingParts)
	{
		for (int i = 0; i < terminatingParts.Count; i++)
		{
			LimbChain limbChain = new LimbChain (botControl, splinePrefab, 0);
			limbChain.AnalyzeTerminatingPart (terminatingParts [i]);

			// A trace that is not a limb leaves a leaf. Its first part is claimed here unless it
			// is an empty hub, which the spine claims.
			if (limbChain.IsLimb ())
			{
				for (int p = 0; p < limbChain.partChain.Count; p++)
				{
					assignedPartList.Add (limbChain.partChain [p]);
				}
				limbs.Add (limbChain);
			}
			else
			{
				leafPartList.Add (limbChain.partChain [0]);
				if (!limbChain.partChain [0].IsEmptyHub ()) // Hubs are accounted for by the spine
				{
					// Traced chain was a leaf
					assignedPartList.Add (limbChain.partChain [0]);
				}
			}
		}
	}

	private void GenerateSplines ()
	{
		// Generate splines
		if (spine != null)
		{
			spine.GenerateSpline ();
		}
		for (int i = 0; i < limbs.Count; i++)
		{
			limbs [i].GenerateSpline ();
		}
	}

	private void SortParts (List<AtomicPart> allParts, List<AtomicPart> terminatingParts, List<AtomicPart> spineParts)
	{
		for (int i = 0; i < allParts.Count; i++)
		{
			AtomicPart currentPart = allParts [i];
			// Terminating and accessory are exclusive here, but the empty-hub test is separate, so
			// a hub can also be listed as terminating.
			if (currentPart.IsTerminatingPart ())
			{
				terminatingParts.Add (currentPart);
			}
			else if (currentPart.IsAccessory ())
			{
				accessoryPartList.Add (currentPart);
				assignedPartList.Add (currentPart);
			}

			if (currentPart.IsEmptyHub ())
			{
				spineParts.Add (currentPart);
			}
		}
	}
	#endregion

	private void ClassifyLimbs (Vector3 forward, Vector3 right)
	{
		for (int i = 0; i < limbs.Count; i++)
		{
			limbs [i].ClassifyFromSpine (spine, forward, right);
		}
	}
	
	private void FillMatrixWithMatchData (CharacterPose pose, bool rowIsLimbChain, float[,] scoreMatrix)
	{
		for (int i = 0; i < limbs.Count; i++)
		{
			LimbChain chain = limbs [i];
			for (int j = 0; j < pose.Limbs.Count; j++)
			{
				Limb poseLimb = pose.Limbs [j];

				// Calculate the match score as a difference between depth, spine position, forward position, and asymmetry
				float distanceScore = poseLimb.CompareTo (chain.depth, chain.spinePosition, chain.limbForwardPosition, chain.limbSagitalPosition, chain.limbSpinePosition);
				
				// The orientation is chosen so rows always hold the smaller set.
				if (rowIsLimbChain)
				{
					scoreMatrix [i, j] = distanceScore;
				}
				else
				{
					scoreMatrix [j, i] = distanceScore;
				}
			}
		}
	}

	private Dictionary<LimbChain, Limb> MapLimbsMunkres (CharacterPose pose)
	{
		bool fewerChainsInRows = false;
		int matrixRowCount = pose.Limbs.Count;
		int matrixColumnCount = limbs.Count;

		// Determine matrix size based on shortest dimension
		if (limbs.Count < pose.Limbs.Count)
		{
			fewerChainsInRows = true;
			matrixRowCount = limbs.Count;
			matrixColumnCount = pose.Limbs.Count;
		}
		float[,] cost = new float[matrixRowCount, matrixColumnCount];
		
		// Basic method for costs for now.  This can be made less stupid later.
		FillMatrixWithMatchData (pose, fewerChainsInRows, cost);
		
		MunkresMatcher matcher = new MunkresMatcher (cost, matrixRowCount, matrixColumnCount);
		int[] results = matcher.RunMatcher();
		
		limbMap = new Dictionary<LimbChain, Limb> ();
		// results is read as one column index for each row.
		for (int i = 0; i < matrixRowCount; i++)
		{
			LimbChain currentChain;
			Limb currentPoseLimb;
			if (fewerChainsInRows)
			{
				currentChain = limbs [i];
				currentPoseLimb = pose.Limbs [results [i]];
			}
			else
			{
				currentChain = limbs [results [i]];
				currentPoseLimb = pose.Limbs [i];
			}

			limbMap.Add (currentChain, currentPoseLimb);
		}
		return limbMap;
	}

	private void CalculateEndPoints ()
	{
		for (int i = 0; i < limbs.Count; i++)
		{
			limbs [i].CalculateStartAndEndPartPositionOffset ();
		}
		// Needs a non-null spine, which only AnalyzePose creates.
		spine.CalculateStartAndEndPartPositionOffset ();
	}
}

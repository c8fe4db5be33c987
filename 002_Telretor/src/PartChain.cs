/*
 * Holds an ordered chain of parts from a bot and treats it as one limb. It builds a Cardinal
 * Hermite spline through the connectors between neighbouring parts. It poses the chain from cached
 * keyframes, either directly or blended between two of them. It can also bend the chain onto a
 * given spline, twisting each part toward a target orientation. Connector positions come from the
 * chain order, so reversing or repopulating the list changes every index-based result.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Telretor;

public class PartChain{
	protected BotControl botControl;
	GameObject splinePrefab;
	GameObject spline;
	/// <summary>
	/// Order matters: index 0 is the chain's start, and keyframe orientations are looked up by the
	/// same index.
	/// </summary>
	public List<AtomicPart> partChain = new List<AtomicPart>();
	Color splineColor = Color.yellow;	

	public PartChain (BotControl botControl, GameObject splinePrefab){
		this.botControl = botControl;
		this.splinePrefab = splinePrefab;
	}

	public Vector3 Center{
		get
		{
			Vector3 result = Vector3.zero;
			// The job returns false so the walk visits every part.
			IterateOverChain((part, entry) => {
				result += part.GetPosition();
				return false;
			});
			return result / partChain.Count;
		}
	}

	public List<Vector3> ControlPointOrientations{
		get{
			List<Vector3> results = new List<Vector3>();
			IterateOverChain((part,entry)=>
				{
					results.Add(botControl.transform.InverseTransformDirection(part.GetPartOrientation()));
					return false;
				});
			// The last orientation is repeated so the list holds parts + 1 entries, one per spline
			// control point. AlignChainToSpline detects exactly this count. For 3 parts it gives 4
			// entries. An empty chain throws here.
			results.Add (results[results.Count - 1]);
			return results;
		}
	}

	public int RootID{
		get{
			// Stays -1 if the bot's root part is not in this chain.
			int rootID = -1;
			AtomicPart rootPart = botControl.GetRootAtomicPart();
			IterateOverChain ((part, entry) => {
				if(part == rootPart){
					rootID = entry;
					// Returning true stops the walk at the first match.
					return true;
				}
				return false;
			});
			return rootID;
		}
	}

	public float ChainLength{
		get {
			float length = 0;
			// Each part adds the straight distance between its previous and next connector. For
			// connectors at (0,0,0) and (0,2,0), that part adds 2.
			IterateOverChain((part, x) => {
				Vector3 previousConnector = CalculatePartPreviousConnectorPosition(x);
				Vector3 nextConnector = CalculatePartNextConnectorPosition(x);
				length += (nextConnector - previousConnector).magnitude;
				return false;
			});
			return length;
		}
	}

	public Vector3 EndPartOrientation{
		get{
			return partChain[partChain.Count - 1].GetPartOrientation();
		}
	}


	public void Reset(){
		GameObject.Destroy(spline);
	}

	public void ReverseChain(){
		partChain.Reverse ();
	}
	/// <summary>
	/// The job gets each part and its index, and returns true to stop the walk early.
	/// </summary>
	protected void IterateOverChain(Func<Telretor.AtomicPart,int,bool> job){
		IterateOverChain(0,job);
	}

	protected void IterateOverChain(int start, Func<Telretor.AtomicPart,int, bool> job){
		IterateOverChain(start,partChain.Count, job);
	}

	/// <summary>
	/// The start is inclusive and the end is exclusive, like a normal for loop.
	/// </summary>
	protected void IterateOverChain(int start, int end, Func<Telretor.AtomicPart,int, bool> job){
		for(int i = start; i < end;i++)
		{
			if(job (partChain[i],i)){
				return;
			}
		}
	}

	/// <summary>
	/// Only applies to splines created after this call, because CreateSpline copies it into the
	/// gizmo.
	/// </summary>
	protected void SetColor(Color color){
		splineColor = color;
	}


	public bool Contains(AtomicPart part){
		return partChain.Contains(part);
	}

	public void AddToEnd(AtomicPart part){
		partChain.Add (part);
	}

	public void PopulateFromList(List<AtomicPart> partList){
		partChain.Clear ();
		partChain.AddRange (partList);
	}

	/// <summary>
	/// Destroys any previous spline object first, so only one spline exists per chain. The new one
	/// is parented to the bot's transform.
	/// </summary>
	protected CardinalHermiteSplineComponent CreateSpline(){
		if (spline != null) {
			GameObject.Destroy (spline);
		}
		spline = GameObject.Instantiate (splinePrefab);
		spline.GetComponent<Transform> ().SetParent (botControl.GetGameObject ().GetComponent<Transform> ());
		CardinalHermiteSplineComponent splineComponentRef = spline.GetComponent<CardinalHermiteSplineComponent> ();
		splineComponentRef.gizmoColor = splineColor;
		return splineComponentRef;
	}

	public virtual void GenerateSpline(){
		CardinalHermiteSplineComponent splineComponent = CreateSpline ();
		// Control points are the first part's end position, then each shared connector between
		// neighbours, then the last part's end position. For 3 parts that gives 4 points. Two
		// connectors come from pairs (0,1) and (1,2).
		splineComponent.spline.controlPoints.Add (partChain [0].GetPartEndPosition ());

		// Stops one short of the end, because each step reads the following part.
		IterateOverChain (0,partChain.Count - 1, (part, entry) => {
			splineComponent.spline.controlPoints.Add (part.GetConnectorPositionFor(partChain[entry+1]));
			return false;
		});
		splineComponent.spline.controlPoints.Add (partChain [partChain.Count-1].GetPartEndPosition ());
	}


	public CardinalHermiteSplineComponent GetSplineComponent(){
		// Needs GenerateSpline or CreateSpline to have run first. After Reset the spline object is
		// destroyed.
		return spline.GetComponent<CardinalHermiteSplineComponent> ();
	}

	public CardinalHermiteSpline GetSpline(){
		return spline.GetComponent<CardinalHermiteSplineComponent> ().spline;
	}

	/// <summary>
	/// Each end part's end position is worked out against its inner neighbour. A single part is
	/// measured against itself.
	/// </summary>
	public void CalculateStartAndEndPartPositionOffset(){
		if(partChain.Count > 1){
			partChain[partChain.Count - 1].CalculatePartEndPosition(partChain[partChain.Count - 2]);
			partChain[0].CalculatePartEndPosition(partChain[1]);
		}
		else{
			partChain[0].CalculatePartEndPosition (partChain [0]);
		}
	}

	protected Vector3 CalculatePartPreviousConnectorPosition(int entry){
		AtomicPart partRef = partChain[entry];
		// A lone part has no neighbours, so the far end of its axis is used.
		if (partChain.Count == 1) {
			return partRef.GetConnectorPositionAlongAxisMax ();
		} else if(entry > 0 && entry < partChain.Count){
			return partRef.GetConnectorPositionFor (partChain [entry - 1]);
		}
		// For the first part, a parent that is not the next chain part supplies the connector at
		// the joint where the chain hangs off the body. Otherwise the free end position is used.
		AtomicPart parentRef = partRef.AtomicParent;
		if(parentRef != null && partChain[entry + 1] != parentRef){
			return parentRef.GetConnectorPositionFor (partRef);
		}
		return partRef.GetPartEndPosition ();
	}

	protected Vector3 CalculatePartNextConnectorPosition(int entry){
		
		// The connector is read from the next part's side of the joint. The last part falls back
		// to its end position.
		if (entry < partChain.Count - 1) {
			return partChain[entry+1].GetConnectorPositionFor(partChain[entry]);
		}
		return partChain[entry].GetPartEndPosition ();
	}


	public Quaternion GetPartOrientationInChain(int entry){
		AtomicPart partRef = partChain [entry];
		return partRef.GetRelativeOrientation ();

	}

	public virtual void PoseFromKeyframe(CachedKeyframePartChain keyframe){
		
		IterateOverChain ((part, entry) => {
			PosePart(part,keyframe.GetOrientationForPart(entry));
			return false;
		});
	}

	/// <summary>
	/// The keyframe rotation is taken relative to the atomic parent. The target world rotation is
	/// parent rotation times keyframe rotation. The delta from the current rotation is then applied
	/// to the part and its atomic children.
	/// </summary>
	protected void PosePart(AtomicPart part, Quaternion rotation){
		AtomicPart atomicParent = part.AtomicParent;
		Transform partTransform = part.GetTransform ();
		Quaternion rotationToApply = Quaternion.identity;
		if (atomicParent != null) {
			Quaternion inverseOrientationToPart = atomicParent.GetRotation () * rotation;
			rotationToApply = inverseOrientationToPart * Quaternion.Inverse (partTransform.rotation);
		} else {
			rotationToApply = rotation * Quaternion.Inverse (partTransform.rotation);
		}
		part.RotateWithAtomicChildren (rotationToApply);
		// Rotating about the part's own pivot can pull its connector off the parent's, so the part
		// is moved back onto it. The snap uses the parent's current pose.
		if(atomicParent != null){
			AlignParentAndPartConnectors (atomicParent, part);
		}
	}

	/// <summary>
	/// q and -q are the same rotation. Flipping the start when the dot product is negative makes
	/// Slerp take the shorter arc.
	/// </summary>
	protected Quaternion SelectiveNegation(Quaternion fromRotation, Quaternion toRotation){
		if (0f > Quaternion.Dot (fromRotation, toRotation)) {
			fromRotation.x = -fromRotation.x;
			fromRotation.y = -fromRotation.y;
			fromRotation.z = -fromRotation.z;
			fromRotation.w = -fromRotation.w;
		}
		return fromRotation;

	}


	protected void InterpolateAndPosePart(int partID, CachedKeyframePartChain fromKeyframe, CachedKeyframePartChain toKeyframe, float t){
		Quaternion fromRotation = fromKeyframe.GetOrientationForPart (partID);
		Quaternion toRotation =	toKeyframe.GetOrientationForPart (partID);
		fromRotation = SelectiveNegation (fromRotation, toRotation);
		// Quaternion.Slerp clamps t to 0..1, so t = 0 gives the from keyframe and t = 1 gives the
		// to keyframe.
		Quaternion rotation = Quaternion.Slerp (fromRotation, toRotation, t);
		PosePart(partChain[partID],rotation);
	}

	void AlignParentAndPartConnectors(AtomicPart parentPart, AtomicPart part){
		Vector3 parentPosition = parentPart.GetConnectorPositionFor (part);
		Vector3 partPosition = part.GetConnectorPositionFor (parentPart);
		Vector3 offsetToSnap = parentPosition - partPosition;
		part.MoveWithAtomicChildren (offsetToSnap, false);
	}


	public virtual void InterpolatePoseFromKeyframe(CachedKeyframePartChain fromKeyframe, CachedKeyframePartChain toKeyframe, float t){
		IterateOverChain ((part, entry) => {			
			InterpolateAndPosePart(entry,fromKeyframe,toKeyframe,t);
			return false;
		});
	}

	public void AlignChainToSpline(CardinalHermiteSpline alignSpline, List<Vector3> orientations){
		float startTime = 0f;
		// True when orientations holds one entry per control point, which is parts + 1.
		// ControlPointOrientations produces exactly this.
		bool onePartOneOrientation = (orientations != null &&  partChain.Count == orientations.Count - 1);
		for (int i = 0; i < partChain.Count; i++) {
			Vector3 previousConnector = CalculatePartPreviousConnectorPosition (i);
			Vector3 nextConnector = CalculatePartNextConnectorPosition (i);
			float originalStart = startTime;
			// Walks along the spline from the previous connector by the part's length. It advances
			// startTime, so the next part continues from where this one ended.
			Vector3 spot = alignSpline.GetPositionOnSplineForOriginAndDistance(previousConnector,Vector3.Distance(nextConnector,previousConnector),ref startTime);
			Vector3 offsetVectorA = nextConnector - previousConnector;
			Vector3 offsetVectorB = spot - previousConnector;
			Quaternion rotationToApply = Quaternion.FromToRotation (offsetVectorA, offsetVectorB);
			// Rotating this part and every later part about the previous connector aims the part's
			// axis at the spline point. Earlier parts stay fixed. Later parts' connectors are then
			// re-read in the next iteration.
			RotateChainAndChildrenAround (previousConnector, rotationToApply, i);
			if (orientations != null && orientations.Count > 0) {
				int orientationIndex = Mathf.FloorToInt (originalStart);
				float ceilingStartTime = Mathf.Floor (startTime);
				Vector3 orientationOfPart = Vector3.zero;
				// Without a one-to-one count, the orientation is blended between the entries at
				// floor(originalStart) and the next index. The blend uses the fractional part of
				// the advanced startTime. Past the list it falls back to orientations[i], or else
				// to the last entry.
				if (!onePartOneOrientation) {
					if (orientationIndex < (orientations.Count - 1)) {
						orientationOfPart = Vector3.Slerp (orientations [orientationIndex], orientations [orientationIndex + 1], startTime - ceilingStartTime);
					} else if (i < orientations.Count) {
						orientationOfPart = orientations [i];
					} else {
						orientationOfPart = orientations [orientations.Count - 1];
					}
				} else {
					orientationOfPart = orientations [i];
				}
				AlignPartToOrientation (i, orientationOfPart);
			}
		}
	}

	public void AlignPartToOrientation(int partIndex, Vector3 alignOrientation){
		
		Vector3 connectorA = CalculatePartPreviousConnectorPosition (partIndex);
		Vector3 axisVector = CalculatePartNextConnectorPosition (partIndex) - connectorA;
		Vector3 middleOfPartToConnectorA = connectorA + (axisVector / 2f);
		axisVector = axisVector.normalized;
		Vector3 currentPartOrientation = partChain [partIndex].GetPartOrientation ();
		// Both vectors are projected onto the plane across the part's axis. The resulting rotation
		// is only a twist about that axis.
		currentPartOrientation = Vector3.ProjectOnPlane (currentPartOrientation, axisVector);
		alignOrientation = Vector3.ProjectOnPlane (alignOrientation, axisVector);
		Quaternion rotationToApplyToPart = Quaternion.FromToRotation (currentPartOrientation, alignOrientation);
		// Pivoting on the axis midpoint with an axial twist leaves both connectors in place. Later
		// parts are turned with it.
		RotateChainAndChildrenAround (middleOfPartToConnectorA, rotationToApplyToPart, partIndex);
	}

	public void AlignEndPartToOrientation(Vector3 alignOrientation){
		int partIndex = partChain.Count - 1;
		AlignPartToOrientation (partIndex, alignOrientation);
	}

	/// <summary>
	/// The default startEntry of 0 rotates the whole chain.
	/// </summary>
	public void RotateChainAndChildrenAround(Vector3 point, Quaternion rotation, int startEntry = 0){
		IterateOverChain (startEntry, (part, entry) => {
			part.RotateAround (point, rotation);
			List<AtomicPart> connectedParts = part.GetConnectedParts ();
			Action<AtomicPart> job = (childPart) => {
				// Attached parts outside the chain, other than the part's atomic parent, are
				// carried along with their children. Chain members are skipped because the walk
				// rotates them itself.
				if (!partChain.Contains (childPart) && childPart != part.AtomicParent) {
					childPart.RotateWithAtomicChildrenAround (point, rotation);
				}
			};
			connectedParts.ForEach (job.Invoke);
			return false;
		});

	}
}

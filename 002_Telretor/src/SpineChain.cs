/*
 * Builds and poses a chain of parts running along a root part's primary axis. FindMultipartSpine
 * collects the aligned parts, orders them along that axis and collects HEAD parts attached to the
 * first one. GenerateSpline then places n+1 control points for n parts. Keyframe posing walks
 * outward from the keyframe's root entry, and heads are posed from a separate index-matched list.
 * FindApproximateNormalizedDistanceDownSpineToClosestPoint maps a point to a fraction along the
 * control polygon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telretor;

public class SpineChain : PartChain {
	/// <summary>
	/// Filled by FindHeads and never cleared here, so each FindHeads call appends to it. Index i
	/// matches head orientation i in keyframes and lists.
	/// </summary>
	List<AtomicPart> heads = new List<AtomicPart>();
	
	public SpineChain(BotControl botControl, GameObject splinePrefab) : base(botControl, splinePrefab)
	{
		SetColor(Color.red);
	}

	public override void PoseFromKeyframe(CachedKeyframePartChain keyframe)
	{
		// A root entry of -1 falls back to base posing. Otherwise the root is posed first, then
		// entries toward the end, then entries toward the start, each side in order of distance
		// from the root.
		int rootEntry = keyframe.GetRootEntryID();
		if (rootEntry == -1)
		{
			base.PoseFromKeyframe(keyframe);
		}
		else
		{
			PosePart(partChain[rootEntry], keyframe.GetOrientationForPart(rootEntry));
		
			for (int i = rootEntry + 1; i < partChain.Count; i++)
			{
				PosePart(partChain[i], keyframe.GetOrientationForPart(i));
			}
			for (int i = rootEntry - 1; i >= 0; i--)
			{
				PosePart(partChain[i], keyframe.GetOrientationForPart(i));
			}
		}
	}

	public override void InterpolatePoseFromKeyframe(CachedKeyframePartChain fromKeyframe, CachedKeyframePartChain toKeyframe, float t)
	{
		// The root entry comes only from fromKeyframe; toKeyframe supplies target orientations for
		// the same indices.
		int rootEntry = fromKeyframe.GetRootEntryID();
		if (rootEntry == -1)
		{
			base.InterpolatePoseFromKeyframe(fromKeyframe, toKeyframe, t);
		}
		else
		{
			InterpolateAndPosePart(rootEntry, fromKeyframe, toKeyframe, t);

			for (int i = rootEntry + 1; i < partChain.Count; i++)
			{
				InterpolateAndPosePart(i, fromKeyframe, toKeyframe, t);
			}
			for (int i = rootEntry - 1; i >= 0; i--)
			{
				InterpolateAndPosePart(i, fromKeyframe, toKeyframe, t);
			}
		}
	}

	public void PoseHeadsFromKeyframe(CachedKeyframeSpineChain keyframe)
	{
		for (int i = 0; i < heads.Count; i++)
		{
			PosePart(heads[i], keyframe.GetHeadOrientation(i));
		}
	}

	public void InterpolatePoseHeadsFromKeyframe(CachedKeyframeSpineChain fromKeyframe, CachedKeyframeSpineChain toKeyframe, float t)
	{
		for (int i = 0; i < heads.Count; i++)
		{
			InterpolateAndPoseHead(i, fromKeyframe, toKeyframe, t);
		}
	}

	public void InterpolateAndPoseHead(int headID, CachedKeyframeSpineChain fromKeyframe, CachedKeyframeSpineChain toKeyframe, float t)
	{
		Quaternion from = fromKeyframe.GetHeadOrientation(headID);
		Quaternion to = toKeyframe.GetHeadOrientation(headID);
		from = SelectiveNegation(from, to);
		// Quaternion.Slerp clamps t to 0..1, so t = 0 gives from and t = 1 gives to.
		Quaternion qi = Quaternion.Slerp(from, to, t);
		PosePart(heads[headID], qi);
	}

	// Generates the spline, but only in the controlPoints. No visual objects are crated here.
	public override void GenerateSpline()
	{
		CardinalHermiteSplineComponent splineComponent = CreateSpline();
		// check if only one part
		if (partChain.Count == 1)
		{
			// A single part gets two points, the positions of its previous and next connectors.
			GenerateSplineForSinglePart(splineComponent, partChain[ 0 ]);
		}
		else
		{
			CalculateStartAndEndPartPositionOffset();
			// The first point is part 0's connector on the side away from part 1, then one point
			// per joint between neighbours, then the last part's end. Three parts give 1 + 2 + 1 =
			// 4 points, the n+1 count that the distance lookup below depends on.
			splineComponent.spline.controlPoints.Add(partChain[ 0 ].GetOppositeConnectorPosition(partChain[ 1 ]));
			for( int i = 0; i < partChain.Count - 1; i++ )
			{
				splineComponent.spline.controlPoints.Add(partChain[i].GetConnectorPositionFor(partChain[i+1]));
			}
			Vector3 lastPartEndPosition = partChain[ partChain.Count - 1 ].GetPartEndPosition();
			splineComponent.spline.controlPoints.Add(lastPartEndPosition);
		}
	}

	public List<AtomicPart> GetUnassignedConnectedParts( List<AtomicPart> assignedList )
	{
		List<AtomicPart> parts = new List<AtomicPart>();
		
		// A part that touches several chain parts is added once per neighbour, so the result can
		// hold duplicates. Chain members themselves appear unless they are in assignedList.
		Func< AtomicPart, int, bool> iterFunc = delegate (AtomicPart part, int entry) 
		{ 
			List<AtomicPart> connectedParts = part.GetConnectedParts();
			for (int i = 0; i < connectedParts.Count; i++)
			{
				if (!assignedList.Contains(connectedParts[i]))
					parts.Add(connectedParts[i]);
			}
			return false;
		};
		IterateOverChain( iterFunc );
		
		return parts;
	}
	
	public bool IsMalformed()
	{
		CardinalHermiteSpline spline = GetSpline();
		// The spline counts as malformed when its measured length is approximately zero by
		// Mathf.Approximately.
		if (Mathf.Approximately(spline.GetSplineLength(25), 0.0f))
		{
			return true;
		}
		return false;
	}

	void GenerateSplineForSinglePart(CardinalHermiteSplineComponent splineComponent, AtomicPart part)
	{
		splineComponent.spline.controlPoints.Add(CalculatePartPreviousConnectorPosition(0));
		splineComponent.spline.controlPoints.Add(CalculatePartNextConnectorPosition(0));
	}
	public void FindMultipartSpine(AtomicPart rootPart, List<AtomicPart> assignedParts)
	{
		Transform rootPartTransform = rootPart.GetTransform();
		// TransformVector applies the root's scale, so the axis is normalized before it is used in
		// dot products.
		Vector3 spinePrimaryAxis = rootPartTransform.TransformVector(rootPart.GetPrimaryAxis());
		spinePrimaryAxis.Normalize();
		RecursivelyFindSpine(rootPart, assignedParts, spinePrimaryAxis);
		// The order matters: FindHeads reads partChain[0], which is only meaningful after the
		// sort.
		LinearlyOrderSpine(spinePrimaryAxis);
		FindHeads();

	}

	void LinearlyOrderSpine(Vector3 primaryAxis)
	{
		// Sorts in descending order of signed distance along the axis, so partChain[0] is the part
		// furthest in the axis direction.
		partChain.Sort(
			delegate(AtomicPart x, AtomicPart y)
			{
				if (CalculateDistanceAlongAxis(primaryAxis, x.GetPosition()) >
					CalculateDistanceAlongAxis(primaryAxis, y.GetPosition()))
				{
					return -1;
				}
				else
				{
					return 1;
				}
			});
	}

	void FindHeads()
	{
		// Only parts attached to the first ordered part are considered heads.
		List<AtomicPart> spineConnectedParts = partChain[0].GetConnectedParts();
		for (int i = 0; i < spineConnectedParts.Count; i++)
		{
			if (spineConnectedParts[i].partType == PartControl.PartType.HEAD)
			{
				heads.Add(spineConnectedParts[i]);
			}
		}
	}

	public List<Quaternion> GetHeadOrientations()
	{
		List<Quaternion> headOrients = new List<Quaternion>();
		for (int i = 0; i < heads.Count; i++)
		{
			headOrients.Add( heads[i].GetRelativeOrientation() );
		}
		return headOrients;
	}

	public void AlignHeadsToHeadList(List<Quaternion> headOrientations)
	{
		if (null == headOrientations)
			return;

		// Pairs heads and orientations by index and stops at the shorter list; a null list does
		// nothing.
		for (int i = 0; i < heads.Count && i < headOrientations.Count; ++i)
		{
			PosePart(heads[ i ], headOrientations[ i ]);
		}
	}

	float CalculateDistanceAlongAxis(Vector3 axis, Vector3 point)
	{
		// Returns the signed length of the point's projection onto the axis. For axis (0,1,0) and
		// point (3,-2,5) the projection is (0,-2,0), whose dot with the axis is negative, giving
		// -2.
		Vector3 projection = Vector3.Project( point, axis );
		float dot = Vector3.Dot( axis, projection );
		if (dot < 0)
			return -Vector3.Distance(Vector3.zero, projection);
		else
			return Vector3.Distance(Vector3.zero, projection);
	}

	void RecursivelyFindSpine(AtomicPart currentPart, List<AtomicPart> assignedParts, Vector3 spineDirection)
	{
		// A part is added to assignedParts on entry and checked before each recursion, so it joins
		// the chain at most once.
		partChain.Add(currentPart);
		assignedParts.Add(currentPart);
		List<AtomicPart> connectedParts = currentPart.GetConnectedParts();
		float spineThreshold = currentPart.GetSpineThreshold();
		Vector3 partPosition = currentPart.GetPosition();
		for (int i = 0; i < connectedParts.Count; i++)
		{
			if (!assignedParts.Contains(connectedParts[i]))
			{
				Vector3 connectedPartPosition = connectedParts[i].GetPosition();
				Vector3 direction = (connectedPartPosition - partPosition).normalized;
				// The absolute dot accepts neighbours in either direction along the axis. With a
				// threshold of 0.7, a neighbour 45 degrees off gives about 0.707 and is followed,
				// and one 60 degrees off gives 0.5 and is not.
				float alignment = Mathf.Abs(Vector3.Dot(spineDirection, direction));
				if (alignment > spineThreshold)
				{
					RecursivelyFindSpine(connectedParts[i], assignedParts, spineDirection);
				}
			}
		}
	}

	// https://stackoverflow.com/questions/3120357/get-closest-point-to-a-line
	Vector3 GetClosestPointOnLineSegment(Vector3 start, Vector3 end, Vector3 point)
	{
	    Vector3 startToPoint = point - start;
	    Vector3 startToEnd = end - start;
	    float startToEndSqrMag = startToEnd.sqrMagnitude;
	    // normalizedDot is the fraction along start-to-end where the point projects, clamped to
	    // the ends. For start (0,0,0), end (2,0,0) and point (1,1,0) it is 2 / 4 = 0.5, which
	    // returns (1,0,0).
	    float normalizedDot = Vector3.Dot(startToEnd, startToPoint)/startToEndSqrMag;
	    
	    if (normalizedDot <= 0)
	    {
	        return start;
	    }
	    if (normalizedDot >= 1)
	    {
	        return end;
	    }
	    return start + startToEnd * normalizedDot;
	}
	
	public float FindApproximateNormalizedDistanceDownSpineToClosestPoint(Vector3 point)
	{
		CardinalHermiteSplineComponent splineComponent = GetSplineComponent();
		// This is the starting best squared distance, so if every segment is 5000 or more squared
		// units away, sample stays 0.
		const float HIGH_SCORE = 5000;
		
		float totalDistance = 0;
		
		float sampleDistance = HIGH_SCORE;
		float sample = 0;
		// The loop needs partChain.Count + 1 control points, which GenerateSpline produces.
		// Segments are weighted by squared length: segments of length 1 and 2 give totalDistance
		// 5, and a closest point 1 unit into the second gives (1 + 1) / 5 = 0.4.
		for (int i = 0; i < partChain.Count; i++)
		{
			Vector3 s = splineComponent.spline.controlPoints[i];
			Vector3 e = splineComponent.spline.controlPoints[i + 1];
			
			Vector3 n = GetClosestPointOnLineSegment(s, e, point);
			float d = (point - n).sqrMagnitude;
			if ( d < sampleDistance )
			{
				sampleDistance = d;
				sample = totalDistance + (n - s).sqrMagnitude;
			}
			totalDistance += (e - s).sqrMagnitude;
		}
		return (sample/totalDistance);
	}
}

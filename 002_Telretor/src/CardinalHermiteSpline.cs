using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cardinal spline: each point's tangent comes from its neighbours, and each pair of adjacent
/// points is joined by a cubic Hermite segment.
/// </summary>
public class CardinalHermiteSpline: ICardinalHermiteSpline {
	/// <summary>
	/// Steepness of slope at each control point, defined as tangent = Tension(P2 - P1)
	/// </summary>
	public float tension;
	/// <summary>
	/// Since the end points don't have a second point to use for tangent calc,
	/// we create a tangent by extending the first segment in the chain.
	/// The tension multiplied by this multiplier will be used for the tangent end pieces.
	/// </summary>
	public float endPointModifier;

	public List<Vector3> controlPoints = new List<Vector3>();


	public CardinalHermiteSpline(float tension, float endPointModifier) {
		this.tension = tension;
		this.endPointModifier = endPointModifier;
	}


	/// <summary>
	///  Get length of spline by querying the length of each segment for the current set of control points and tangents.
	/// </summary>
	/// <returns>Length of the spline at its current values</returns>
	/// <param name="steps">Number of samples along each spline segment</param>
	public float GetSplineLength(int steps=25) {
		var tangents = BuildTangents();

		var index = 0;
		var splineLength = 0f;
		// n points give n - 1 segments. With no points this returns 0. A single point throws
		// inside BuildTangents because the first tangent reads index 1.
		while(index < controlPoints.Count - 1) {
			splineLength += GetSegmentLength(index, index + 1, steps, tangents);
			index++;
		}

		return splineLength;
	}

	/// <summary>
	/// Gets the length of a given segment (between two provided indices)
	/// </summary>
	/// <returns>The segment length.</returns>
	/// <param name="segmentIndex">Segment index (starts at zero).</param>
	/// <param name="steps">Steps / number of samples to take along the stretch.</param>
	public float GetSegmentLength(int segmentIndex, int steps) {
		// -1 marks an index past the last segment.
		if(segmentIndex > controlPoints.Count - 2) {
			Debug.LogWarning("Querying past end of segments in spline.");
			return -1;
		}
		var tangents = BuildTangents();
		return GetSegmentLength(segmentIndex, segmentIndex + 1, steps, tangents);
	}

	float GetSegmentLength(int start, int end, int steps, List<Vector3> tangents) {
		var inbetween = 0f;
		var last = controlPoints[start];
		// steps + 1 samples give steps chords. Sample 0 is p1 itself, so its chord adds 0. steps
		// must be at least 1, since 0 makes t NaN.
		for(int segment = 0; segment <= steps; segment++) {
			var t = segment / (float)steps;
			var try1 = CalculateSegmentPositionAt(start, end, t, tangents);
			inbetween += (try1 - last).magnitude;
			last = try1;
		}

		return inbetween;
	}

	/// <summary>
	/// Build tangents along the control points.
	/// </summary>
	/// <returns>A new list of tangents, not cached.</returns>
	public List<Vector3> BuildTangents() {
		var tangents = new List<Vector3>();
		// One tangent per control point, indexed the same as controlPoints.
		for(int index = 0; index < controlPoints.Count; index++) {
			var tangent = CalculateTangentForIndex(index);
			tangents.Add(tangent);
		}
		return tangents;
	}

	Vector3 CalculateTangentForIndex(int index) {
		// End points have one neighbour, so their difference spans one segment instead of two.
		// With evenly spaced points, endPointModifier = 2 makes end tangents the same size as
		// interior ones.
		float modifiedTension = tension * endPointModifier;

		// the start
		if(index == 0) {
			return CalculateTangent(modifiedTension, controlPoints[index + 1], controlPoints[index]);
		// the end
		}else if(index == controlPoints.Count - 1) {
			return CalculateTangent(modifiedTension, controlPoints[index], controlPoints[index-1]);
		} else {
			return CalculateTangent(tension, controlPoints[index + 1], controlPoints[index - 1]);
		}
	}

	Vector3 CalculateTangent(float tangentTension, Vector3 point1, Vector3 point2) {
		// Find Tangent:
		// m_k = tau(p_k+1 - P_k-1)
		// Where tau is the tension

		return tangentTension * (point1 - point2);
	}

	/// <summary>
	/// Calculates what the position is between two given points, on the requested segment (between first and second points)
	/// </summary>
	/// <returns>Global point on the hermite spline.</returns>
	/// <param name="firstIndex">First index in segment.</param>
	/// <param name="secondIndex">The index of the second point in the segment.</param>
	/// <param name="t">A float between 0 and 1 representing distance along curve.</param>
	/// <param name="tangents">List of tangents, as created for this spline.</param>
	public Vector3 CalculateSegmentPositionAt(int firstIndex, int secondIndex, float t, List<Vector3> tangents) {
		var p1 = controlPoints[firstIndex];
		var p2 = controlPoints[secondIndex];

		var m0 = tangents[firstIndex];
		var m1 = tangents[secondIndex];
		
		// need to cube it
		var tcubed = Mathf.Pow(t, 3f);
		var tsquared = Mathf.Pow(t, 2f);

		// At t = 0 only p1 counts and at t = 1 only p2. At t = 0.5: h00 = 0.5, h10 = 0.5, h01 =
		// 0.125, h11 = -0.125.
		var h00 = 2*tcubed - 3 * tsquared + 1;
		var h10 = -2*tcubed + 3 * tsquared;
		var h01 = tcubed - 2*tsquared + t;
		var h11 = tcubed - tsquared;

		return h00 * p1 + h10 * p2 + h01 * m0 + h11 * m1;
	}

	/// <summary>
	/// Moves all control points by amount.
	/// </summary>
	public void Translate(Vector3 amount) {
		for(int index = 0; index < controlPoints.Count; index++) {
			controlPoints[index] += amount;
		}
	}

	public void Scale(float amount) {
		// The first point is the pivot and stays fixed. An empty list throws here.
		var origin = controlPoints[0];
		for(int index = 1; index < controlPoints.Count; index++) {
			controlPoints[index] = origin + (controlPoints[index] - origin) * amount;
		}
	}

	public void RotateAround(Vector3 center, Quaternion rotation) {
		for(int index = 0; index < controlPoints.Count; index++) {
			var transform = controlPoints[index] - center;
			transform = rotation * transform;
			controlPoints[index] = transform + center;
		}
	}

	/// <summary>
	/// Calculates the position at a given value along a spline as a whole.
	/// </summary>
	/// <returns>The spline position at.</returns>
	/// <param name="t">Value between 0 (start) and control points.Count - 1 (end).</param>
	/// <param name="tangents">Tangents.</param>
	public Vector3 CalculateSplinePositionAt(float t, List<Vector3> tangents) {
		// Get the truncated value of t, to figure out what segment to sample
		// We use truncated value in order to avoid duplicate work across two segments
		//   When plotting final path

		var tFloor = Mathf.FloorToInt(t);

		// The decimal part of t keeps track of what position on the segment selected via tFloor to sample
		var tHermite = t - tFloor;
		
		// t = 2.25 samples segment 2→3 at 0.25. t must stay below Count - 1, because secondIndex
		// is tFloor + 1.
		return CalculateSegmentPositionAt(tFloor, tFloor + 1, tHermite, tangents);
	}

	/// <summary>
	/// Gets the position on spline for origin and distance.
	/// </summary>
	/// <returns>The position on spline for origin and distance.</returns>
	/// <param name="origin">Origin.</param>
	/// <param name="distance">Distance.</param>
	/// <param name="t">Inout value, send in last frame position and return value will hold good place to start next loop.</param>
	public Vector3 GetPositionOnSplineForOriginAndDistance(Vector3 origin, float distance, ref float t) {
		var distFromOrigin = 0f;
		var ret = Vector3.zero;
		var tangents = BuildTangents();
		var lastDiff = 0f;
		// Marches t in steps of 0.01 until one of three things happens: the distance is within
		// 0.05 of the target, the last segment is reached, or the error changes sign between
		// samples. distFromOrigin starts at 0, so a target of 0.05 or less skips the loop and
		// returns Vector3.zero.
		while(Mathf.Abs(distFromOrigin - distance) > 0.05f && (t < controlPoints.Count - 1)) {
			ret = CalculateSplinePositionAt(t, tangents);
			distFromOrigin = Vector3.Distance(ret, origin);
			// t moves past the sample just taken, so on return it sits one step beyond ret.
			t += 0.01f;
			var diff = distFromOrigin - distance;
			// lastDiff starts at 0, so the first sample never breaks here.
			if(diff * lastDiff < 0f) {
				break;
			}
			lastDiff = diff;
		}

		return ret;
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A cardinal Hermite spline through control points (CardinalHermiteSpline, and the component that holds one).
/// </summary>
public interface ICardinalHermiteSpline
{
	float GetSplineLength(int steps = 25);
	float GetSegmentLength(int segmentIndex, int steps);
	Vector3 CalculateSegmentPositionAt(int firstIndex, int secondIndex, float t, List<Vector3> tangents);
}

/*
 * Wraps a CardinalHermiteSpline in a Unity component so tension and end-point settings come from
 * the inspector, forwards length and position queries to it, and draws it as Scene gizmos. The
 * spline is rebuilt on each enable with an empty control point list, and inspector values are
 * copied in only then.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardinalHermiteSplineComponent : MonoBehaviour, ICardinalHermiteSpline {
	public Color gizmoColor;
	public bool drawTangents;

	[Tooltip("Steepness of slope at each control point")]
	public float tension;
	[Tooltip("Used to resize the tangents at the end points.")]
	public float endPointModifier;

	private Transform goTransform;
	public CardinalHermiteSpline spline;

	public bool bDebugDraw;

	private void OnEnable() {
		spline = new CardinalHermiteSpline(tension, endPointModifier);
	}
	
	private void OnDrawGizmos() {
		if(bDebugDraw) {
			for(int index = 0; index < spline.controlPoints.Count; index++) {
				Gizmos.color = Color.yellow;
				Gizmos.DrawSphere(spline.controlPoints[index], 0.03f);
				var nextIndex = index + 1;

				if(nextIndex < spline.controlPoints.Count) {
					Gizmos.color = Color.grey;
					Gizmos.DrawLine(spline.controlPoints[index], spline.controlPoints[nextIndex]);
				}
			}
			
			// Tangents at index 0 read the point at index 1, so the curve is drawn only once two
			// points exist.
			if(spline.controlPoints.Count >= 2) {
				DrawSplineGizmo();
			}
		}
	}

	public float GetSplineLength(int steps = 25) {
		return spline.GetSplineLength(steps);
	}

	public float GetSegmentLength(int segmentIndex, int steps) {
		return spline.GetSegmentLength(segmentIndex, steps);
	}

	public Vector3 CalculateSegmentPositionAt(int firstIndex, int secondIndex, float t, List<Vector3> tangents) {
		return spline.CalculateSegmentPositionAt(firstIndex, secondIndex, t, tangents);
	}

	/// <summary>
	/// Tangents are built once and shared by every segment and by the tangent gizmos.
	/// </summary>
	void DrawSplineGizmo() {
		var tangents = spline.BuildTangents();
		var steps = 15;
		for(int index = 0; index < spline.controlPoints.Count - 1; index++) {
			DrawSplineSegmentGizmo(index, index + 1, steps, tangents);
		}

		if(drawTangents) { DrawTangentsGizmo(tangents); }
	}

	void DrawTangentsGizmo(List<Vector3> tangents) {
		for(int index = 0; index < tangents.Count; index++) {
			Gizmos.color = Color.magenta;
			var tangentOrigin = spline.controlPoints[index];
			Gizmos.DrawLine(tangentOrigin, tangentOrigin + tangents[index]);
		}
	}

	/// <summary>
	/// Samples steps + 1 values of t. With 15 steps, t runs 0, 1/15, … 1, and the t = 0 sample
	/// equals the start point, so each segment shows 15 visible lines.
	/// </summary>
	void DrawSplineSegmentGizmo(int start, int end, int steps, List<Vector3> tangents) {
		var lastP = spline.controlPoints[start];
		for(int segment = 0; segment <= steps; segment++) {
			var t = segment / (float)steps;
			var p = CalculateSegmentPositionAt(start, end, t, tangents);
			Gizmos.color = gizmoColor;
			Gizmos.DrawLine(lastP, p);
			lastP = p;
		}
	}
}

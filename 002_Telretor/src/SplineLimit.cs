using UnityEngine;

public static class SplineLimit
{
	public static float labelAngle;

	 public enum SocketType
	 {
		 Open,
		 Closed,
		 TopOpen,
		 BotOpen,
		 Slot,
	 };
	
	/// <summary>
	/// Clamps rotation so that currentAxis, once rotated, stays within a cone around neutralAxis
	/// whose width depends on the direction measured from secondaryAxis.
	/// </summary>
	public static Quaternion LimitRotation(Quaternion rotation, Vector3 neutralAxis, Vector3 secondaryAxis, Vector3 currentAxis, AnimationCurve spline)
    {
        // no limiter set
        if (neutralAxis == Vector3.zero || currentAxis == Vector3.zero)
        {
            return rotation;
        }
		// Identity needs no clamping.
		if (rotation == Quaternion.identity)
		{
			return rotation;
		}
       
        //NOTE: currentAxis must already be normalized
        neutralAxis = neutralAxis.normalized;
        currentAxis = currentAxis.normalized;
        
		// As we want the right angle of the angle cone we have to create a plane which cuts it in half
		// This plane has its normal orthogonal to the right vector of the current rotation and the secondary neutral axis
		Vector3 rightVectorSecondaryAxisPlane = Vector3.Cross(neutralAxis, secondaryAxis);

		// rotate our primary axis
		Vector3 rotatedAxis = rotation * currentAxis;
		// get primary rotated primary axis with the normal of the orthoganal plane
		// to determine the angle between our primary axis and our new secondary axis (angle[deg])
		float angle = GetOrthogonalAngle(rotatedAxis, secondaryAxis, neutralAxis);

		// The sign shows which side of the plane spanned by neutralAxis and secondaryAxis the
		// rotated axis lies on.
		float dot = Vector3.Dot(rotatedAxis, rightVectorSecondaryAxisPlane);

		if (dot < 0)
		{
			// Vector3.Angle only yields 0..180, so the side test mirrors results into 180..360 to
			// give a full circle around neutralAxis, e.g. 30 on the negative side becomes 330.
			// Every default spline covers 0..360 to match.
			angle = 180f + (180f - angle);
		}

		// Shared static field, overwritten by every call, so it holds only the last call's angle.
		labelAngle = angle;
		
		// The curve value is the largest allowed angle in degrees between neutralAxis and the
		// rotated axis in this direction; it is the step size for RotateTowards below.
		float limit = spline.Evaluate(angle);
		
        // create the rotation which rotates the neutralAxis (defined in local space) onto the rotated axis (in bot space)
        Quaternion q1 = Quaternion.FromToRotation(neutralAxis, rotatedAxis);

        // shorten the rotation up to the point where the angle limit is just met
        Quaternion q2 = Quaternion.RotateTowards(Quaternion.identity, q1, limit);

        // transform back from q1 into identity
        Quaternion q3 = Quaternion.FromToRotation(rotatedAxis, q2 * neutralAxis);
        
        // combine all operations into a single quaternion again
        return q3 * rotation;
    }
	
	// this function calculates the angle between v1 and v2 projected onto the plane with the given normal
	public static float GetOrthogonalAngle(Vector3 v1, Vector3 v2, Vector3 normal)
	{
		// project both vectors onto the plane
		Vector3.OrthoNormalize(ref normal, ref v1);
		Vector3.OrthoNormalize(ref normal, ref v2);

		return Vector3.Angle(v1, v2);
	}
	
	public static AnimationCurve GetDefaultSpline(SocketType type)
	{
		const float closedAngle = 45;
		const float opendAngle = 110;
		const float slotAngle = 20;

		Keyframe[] keyframes = null;

		if (type == SocketType.Closed) {
			keyframes = new Keyframe[7];
			// The first key sits at 0.01, so evaluating at 0 holds the first key's value.
			keyframes[0].time = 0.01f;
			keyframes[0].value = closedAngle;
			keyframes[1].time = 90f;
			keyframes[1].value = closedAngle;
			keyframes[2].time = 150;
			keyframes[2].value = closedAngle;
			keyframes[3].time = 180;
			keyframes[3].value = closedAngle;
			keyframes[4].time = 210;
			keyframes[4].value = closedAngle;
			keyframes[5].time = 270;
			keyframes[5].value = closedAngle;
			keyframes[6].time = 360;
			keyframes[6].value = closedAngle;
		}

		if (type == SocketType.Open)
		{
			keyframes = new Keyframe[13];
			keyframes[0].time = 0.01f;
			keyframes[0].value = opendAngle;
			// Two keys 0.2 apart with steep tangents give a near step between 110 and 45 at 45
			// degrees instead of a slow blend; the same pattern repeats at 135, 225 and 315.
			keyframes[1].time = 45 - 0.1f;
			keyframes[1].value = opendAngle;
			keyframes[1].inTangent = 0;
			keyframes[1].outTangent = -(opendAngle - closedAngle);
			keyframes[2].time = 45 + 0.1f;
			keyframes[2].value = closedAngle;
			keyframes[2].inTangent = -(opendAngle - closedAngle);
			keyframes[2].outTangent = 0;
			keyframes[3].time = 90;
			keyframes[3].value = closedAngle;
			keyframes[4].time = 134.9f;
			keyframes[4].value = closedAngle;
			keyframes[4].inTangent = 0;
			keyframes[4].outTangent = (opendAngle - closedAngle);
			keyframes[5].time = 135.1f;
			keyframes[5].value = opendAngle;
			keyframes[5].inTangent = (opendAngle - closedAngle);
			keyframes[5].outTangent = 0;
			keyframes[6].time = 180;
			keyframes[6].value = opendAngle;
			keyframes[7].time = 224.9f;
			keyframes[7].value = opendAngle;
			keyframes[7].inTangent = 0;
			keyframes[7].outTangent = -(opendAngle - closedAngle);
			keyframes[8].time = 225.1f;
			keyframes[8].value = closedAngle;
			keyframes[8].inTangent = -(opendAngle - closedAngle);
			keyframes[8].outTangent = 0;
			keyframes[9].time = 270;
			keyframes[9].value = closedAngle;
			keyframes[10].time = 314.9f;
			keyframes[10].value = closedAngle;
			keyframes[10].inTangent = 0;
			keyframes[10].outTangent = (opendAngle - closedAngle);
			keyframes[11].time = 315.1f;
			keyframes[11].value = opendAngle;
			keyframes[11].inTangent = (opendAngle - closedAngle);
			keyframes[11].outTangent = 0;
			keyframes[12].time = 360f;
			keyframes[12].value = opendAngle;
		}
		if( type == SocketType.BotOpen )
		{
			keyframes = new Keyframe[13];
			keyframes[0].time = 0.01f;
			keyframes[0].value = opendAngle;
			keyframes[1].time = 45 - 0.1f;
			keyframes[1].value = opendAngle;
			keyframes[1].inTangent = 0; 
			keyframes[1].outTangent = -(opendAngle - slotAngle);
			keyframes[2].time = 45+0.1f;
			keyframes[2].value = slotAngle;
			keyframes[2].inTangent = -(opendAngle - slotAngle);
			keyframes[2].outTangent = 0;
			keyframes[3].time = 90;
			keyframes[3].value = slotAngle;
			keyframes[4].time = 135-0.1f;
			keyframes[4].value = slotAngle;
			keyframes[5].time = 135+0.1f;
			keyframes[5].value = slotAngle;
			keyframes[6].time = 180;
			keyframes[6].value = slotAngle;
			keyframes[7].time = 225-0.1f;
			keyframes[7].value = slotAngle;
			keyframes[8].time = 225.1f;
			keyframes[8].value = slotAngle;
			keyframes[9].time = 270;
			keyframes[9].value = slotAngle;
			keyframes[10].time = 315-0.1f;
			keyframes[10].value = slotAngle;
			keyframes[10].inTangent = 0;
			keyframes[10].outTangent = (opendAngle-slotAngle);
			keyframes[11].time = 315.1f;
			keyframes[11].value = opendAngle;
			keyframes[11].inTangent = (opendAngle-slotAngle);
			keyframes[11].outTangent = 0;
			keyframes[12].time = 360;
			keyframes[12].value = opendAngle;
		}
		if( type == SocketType.TopOpen )
		{
			keyframes = new Keyframe[13];
			keyframes[0].time = 0.01f;
			keyframes[0].value = slotAngle;
			keyframes[1].time = 45 - 0.1f;
			keyframes[1].value = slotAngle;
			keyframes[2].time = 45+0.1f;
			keyframes[2].value = slotAngle;
			keyframes[3].time = 90;
			keyframes[3].value = slotAngle;
			keyframes[4].time = 135-0.1f;
			keyframes[4].value = slotAngle;
			keyframes[4].inTangent = 0;
			keyframes[4].outTangent = (opendAngle-slotAngle);
			keyframes[5].time = 135+0.1f;
			keyframes[5].value = opendAngle;
			keyframes[5].inTangent = (opendAngle-slotAngle);
			keyframes[5].outTangent = 0;
			keyframes[6].time = 180;
			keyframes[6].value = opendAngle;
			keyframes[7].time = 225-0.1f;
			keyframes[7].value = opendAngle;
			keyframes[7].inTangent = 0;
			keyframes[7].outTangent = -(opendAngle-slotAngle);
			keyframes[8].time = 225.1f;
			keyframes[8].value = slotAngle;
			keyframes[8].inTangent = -(opendAngle-slotAngle);
			keyframes[8].outTangent = 0;
			keyframes[9].time = 270;
			keyframes[9].value = slotAngle;
			keyframes[10].time = 315-0.1f;
			keyframes[10].value = slotAngle;
			keyframes[11].time = 315.1f;
			keyframes[11].value = slotAngle;
			keyframes[12].time = 360;
			keyframes[12].value = slotAngle;
		}

		if( type == SocketType.Slot )
		{
			// A limit of 0 in every direction locks the rotated axis onto neutralAxis.
			keyframes = new Keyframe[2];
			keyframes[0].time = 0.01f;
			keyframes[0].value = 0;
			keyframes[1].time = 360f;
			keyframes[1].value = 0;
		}
		return new AnimationCurve( keyframes );
	}
	
	public static Quaternion LimitTwist(Quaternion rotation, Vector3 axis, Vector3 orthoAxis, float twistLimit)
	{
		// The int cast drops the fraction before clamping, e.g. 45.7 becomes 45; values of 180 or
		// more mean no limit.
		twistLimit = Mathf.Clamp((int)twistLimit, 0, 180);
		if (twistLimit >= 180) return rotation; // no limit? the quaternion stays the same
		
		Vector3 normal = (rotation * axis).normalized;
		Vector3 orthXOld = (orthoAxis).normalized;
		Vector3 orthX = (rotation * orthXOld).normalized;
		
		Vector3.OrthoNormalize(ref normal, ref orthXOld);
		Vector3.OrthoNormalize(ref normal, ref orthX);
		
		// Rotation with its spin about the rotated axis removed, so orthoAxis keeps its old
		// direction.
		Quaternion twist = Quaternion.FromToRotation(orthX, orthXOld) * rotation;
		if (twistLimit <= 0) return twist; // fix to axis? no need to continue :)

		// Allows back up to twistLimit degrees of the removed spin.
		return Quaternion.RotateTowards(twist, rotation, twistLimit);
	}
}

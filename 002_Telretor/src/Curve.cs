using UnityEngine;
using System;

// *************************************************
/// <summary>
/// Curve.
/// The animation data  is separated from the
/// GameObjects it is applied to. This allows for
/// saving animations in a ScriptableObject, adapting
/// the timewarp function and restarting at any time.
/// Also, built-in Mecanim Curves can easily be used.
/// Curve is an abstract base class.
/// </summary>
public class Curve
{
	/// <summary>
	/// Times on the Time.time clock, in seconds; end - start is the curve's length.
	/// </summary>
	public float start;
	public float end;
	/// <summary>
	/// Receives the clamped position in [0, 1], and its result is used as the blend weight as is. A
	/// warp that leaves [0, 1] drives the value past from or to, and one that ends at 0 (a pulse)
	/// ends back at from.
	/// </summary>
	public Func<float,float> timeWarp = Interpol.IdentityTimewarp;

	public virtual void SetTimewarp (Func<float,float> tw)
	{
		timeWarp = tw;
	}

	// Compute the fractional position on the curve between 0 and 1
	// denotes the start and end of the curve
	public float Position (float t)
	{
		// The floor of 0.0001 keeps a zero or negative length from dividing by zero: such a curve
		// reads 0 before start and 1 from start on. Example: start 2, end 4, t 3 gives 0.5.
		float length = Mathf.Max (end - start, 0.0001f);
		return Mathf.Clamp ((t - start) / length, 0, 1);
	}

	public float Position ()
	{
		return Position (Time.time);
	}

	// Indicates whether this time is past the end of the curve
	public bool Done (float t)
	{
		// True at t == end already, and for every later t; the time warp plays no part.
		return Position (t) >= 1;
	}

	public bool Done ()
	{
		return Position (Time.time) >= 1;
	}

	// abstract functions==== are designed to be overriden for new types. Do not call these.
	public virtual Vector3  VVector3 (float t)
	{
		Debug.Log ("Abstract base class call to VVector3");
		return new Vector3 (0, 0, 0);
	}

	public virtual Quaternion  VQuaternion (float t)
	{
		Debug.Log ("Abstract base class call to VQuatnerion");
		return Quaternion.identity;
	}

	// Convenient shorthands for VVector3 ====
	// single float
	public float V (float t)
	{
		// The float setters fill all three components with the same value, so x carries it.
		return VVector3 (t).x;
	}

	public Vector2 VVector2 (float t)
	{
		Vector3 v = VVector3 (t);
		return new Vector2 (v.x, v.y);
	}

	public float V ()
	{
		return VVector3 (Time.time).x;
	}

	public Vector2 VVector2 ()
	{
		Vector3  v = VVector3 (Time.time);
		return new Vector2 (v.x, v.y);
	}

	// Vector3
	public Vector3 VVector3 ()
	{
		return VVector3 (Time.time);
	}

	// Vector4
	public Quaternion VQuaternion ()
	{
		return VQuaternion (Time.time);
	}

	// Color
	public Color VColor (float t)
	{
		Vector3 v = VVector3 (t);
		// Alpha is always 1; the setters keep only r, g and b.
		return new Color (v.x, v.y, v.z, 1);
	}

	public Color VColor ()
	{
		Vector3  v = VVector3 ();
		return new Color (v.x, v.y, v.z, 1);
	}
	// Convenient shorthands for VVector3 ==== end

	// Convenient shorthands for Set  ====
	public virtual void SetVector3 (Vector3 from, Vector3 to)
	{
		Debug.Log ("Abstract base class call to Set(Vector3)");
	}

	public void SetQuaternion (Quaternion from, Quaternion to)
	{
		Debug.Log ("Abstract base class call to Set(Quaternion3)");
	}

	// Explicit start time and length, end is not updated
	public Curve Set (Vector3 from, Vector3 to, float length, float start)
	{
		// SetVector3 is virtual. On the base class it only logs, so these Set overloads change the
		// values only on a subclass that overrides it.
		SetVector3 (from, to);
		this.start = start;
		end = start + length;
		return this;
	}

	public Curve Set (float from, float to, float length, float start)
	{
		SetVector3 (new Vector3 (from, from, from), new Vector3 (to, to, to));
		this.start = start;
		end = start + length;
		return this;
	}

	public Curve Set (Color from, Color to, float length, float start)
	{
		SetVector3 (new Vector3 (from.r, from.g, from.b), new Vector3 (to.r, to.g, to.b));
		this.start = start;
		end = start + length;
		return this;
	}

	// Start time set to now
	public Curve Set (Vector3 from, Vector3 to, float length)
	{
		SetVector3 (from, to);
		start = Time.time;
		end = start + length;
		return this;
	}

	public Curve Set (float from, float to, float length)
	{
		SetVector3 (new Vector3 (from, from, from), new Vector3 (to, to, to));
		start = Time.time;
		end = start + length;
		return this;
	}

	public Curve Set (Color from, Color to, float length)
	{
		SetVector3 (new Vector3 (from.r, from.g, from.b), new Vector3 (to.r, to.g, to.b));
		start = Time.time;
		end = start + length;
		return this;
	}
	// Start to current value
	public Curve Set (Vector3 to, float length)
	{
		// The current value, read at Time.time under the old from, to and timing, becomes the new
		// from, so the curve continues without a jump.
		SetVector3 (VVector3 (), to);
		start = Time.time;
		end = start + length;
		return this;
	}

	public Curve Set (float to, float length)
	{
		SetVector3 (VVector3 (), new Vector3 (to, to, to));
		start = Time.time;
		end = start + length;
		return this;
	}

	public Curve Set (Color to, float length)
	{
		SetVector3 (VVector3 (), new Vector3 (to.r, to.g, to.b));
		start = Time.time;
		end = start + length;
		return this;
	}
	// Explicit to with start and end unchanged except to preserve duration if it's currently in the past
	public Curve Set (Vector3 to)
	{
		// Keeps the length. Past end (now 5, end 4, length 4) the curve restarts at now: start 5,
		// end 9. Before end (start 0, end 4, now 1) start becomes 1 - 3 = -2 and end 2, so the new
		// segment is 3/4 through at now.
		float currLength = end - start;
		float now = Time.time;
		// Read at now, before start and end change, so from is the value shown at this moment.
		SetVector3 (VVector3 (now), to);
		start = now > end ? now : now - (end - now);
		end = start + currLength;
		return this;
	}

	// Explicit to with start and end unchanged except to preserve duration if it's currently in the past
	// This version is polymorphic for convenience
	public Curve Set (float to)
	{
		Set (new Vector3 (to, to, to));
		return this;
	}

	// === end Convenient shorthands for Set

	// Start time set to now
	public virtual Curve Replay ()
	{
		// Keeps the length and restarts at Time.time; from and to stay.
		float len = end - start;
		start = Time.time;
		end = start + len;
		return this;
	}

	public virtual Curve Delay (float delay)
	{
		// Both ends move together, so the length is kept; a negative delay moves the curve
		// earlier.
		start += delay;
		end += delay;
		return this;
	}
}
// *************************************************
/// <summary>
/// LinearInterpol.
/// A curve that represents linear interpolation
/// from from to to.
/// </summary>
public class LinearInterpol : Curve
{
	public Vector3 from;
	public Vector3 to;

	// Constructors
	public LinearInterpol (float from, float to, float length, float start)
	{
		// A float fills all three components, as Curve.Set(float ...) does.
		this.from = new Vector3 (from, from, from);
		this.to = new Vector3 (to, to, to);
		this.start = start;
		end = start + length;
	}

	public LinearInterpol (Vector2 from, Vector2 to, float length, float start)
	{
		// Vector2 values lie in the xy plane with z 0; VVector2 drops z again.
		this.from = new Vector3 (from.x, from.y, 0);
		this.to = new Vector3 (to.x, to.y, 0);
		this.start = start;
		end = start + length;
	}

	public LinearInterpol (Vector3 from, Vector3 to, float length, float start)
	{
		this.from = from;
		this.to = to;
		this.start = start;
		this.start = start;
		end = start + length;
	}

	public LinearInterpol (Color from, Color to, float length, float start)
	{
		// Goes through the virtual SetVector3, which this class overrides to store from and to.
		Set (from, to, length, start);
	}

	public LinearInterpol (float from, float to, float length)
	{
		this.from = new Vector3 (from, from, from);
		this.to = new Vector3 (to, to, to);
		start = Time.time;
		end = start + length;
	}

	public LinearInterpol (Vector2 from, Vector2 to, float length)
	{
		this.from = new Vector3 (from.x, from.y, 0);
		this.to = new Vector3 (to.x, to.y, 0);
		start = Time.time;
		end = start + length;
	}

	public LinearInterpol (Vector3 from, Vector3 to, float length)
	{
		this.from = from;
		this.to = to;
		start = Time.time;
		end = start + length;
	}

	public LinearInterpol (Color from, Color to, float length)
	{
		Set (from, to, length, Time.time);
	}


	// Static non animated value
	public LinearInterpol (float value)
	{
		// start and end stay 0, and with from equal to to the value is the same at any t.
		from = to = new Vector3 (value, value, value);
	}

	public LinearInterpol (Vector2 value)
	{
		from = to = new Vector3 (value.x, value.y, 0);
	}



	public LinearInterpol (Vector3 value)
	{
		from = to = value;
	}



	public LinearInterpol (Color value)
	{
		from = to = new Vector3 (value.r, value.g, value.b);
	}
	// constructors end

	public LinearInterpol ()
	{
	}
	// virtual function overrides
	public override Vector3  VVector3 (float t)
	{
		float length = Mathf.Max (end - start, 0.0001f);

		// Clamped before the warp, so the warp always gets [0, 1]. Example: from 0, to 10, start
		// 0, end 4, t 1, no warp: pos 0.25, value 2.5.
		float pos = timeWarp (Mathf.Clamp ((t - start) / length, 0f, 1f));
		return from * (1 - pos) + to * pos;
	}

	public override Quaternion  VQuaternion (float t)
	{
		// The vector is read as Euler angles in degrees.
		return Quaternion.Euler (VVector3 (t));
	}

	public override void SetVector3 (Vector3 from, Vector3 to)
	{
		this.from = from;
		this.to = to;
	}
}



// *************************************************
/// <summary>
/// SphericalInterpol.
/// Curve that represents spherical interpolation from Quaternimon from to Quaternion to.
/// </summary>
public class SphericalInterpol : Curve
{
	public Quaternion from;
	public Quaternion to;

	public SphericalInterpol (Quaternion from, Quaternion to, float length, float start)
	{
		this.from = from;
		this.to = to;
		this.start = start;
		end = start + length;
	}

	public SphericalInterpol (Quaternion from, Quaternion to, float length)
	{
		this.from = from;
		this.to = to;
		start = Time.time;
		end = start + length;
	}

	public void Set (Quaternion from, Quaternion to, float length, float start)
	{
		this.from = from;
		this.to = to;
		this.start = start;
		end = start + length;
	}

	public void Set (Quaternion to, float length)
	{
		// from is the value at Time.time under the old timing, so the rotation continues without a
		// jump.
		from = VQuaternion ();
		this.to = to;
		start = Time.time;
		end = start + length;
	}

	public void Set (Quaternion to)
	{
		float len = end - start;
		float now = Time.time;
		from = VQuaternion (now);
		this.to = to;
		// Same timing rule as Curve.Set(Vector3).
		start = now > end ? now : now - (end - now);
		end = start + len;
	}

	public override Vector3  VVector3 (float t)
	{
		// Euler angles in degrees, each in [0, 360) as Quaternion.eulerAngles gives them.
		return VQuaternion (t).eulerAngles;
	}

	public override Quaternion  VQuaternion (float t)
	{
		float length = Mathf.Max (end - start, 0.0001f);
		float pos = timeWarp (Mathf.Clamp ((t - start) / length, 0, 1));
		return Quaternion.Lerp (from, to, pos);
	}
}

// *************************************************
/// <summary>
/// Rect interpol.
/// Curve that a RectTransform based on two
/// LinearInterpols, one for RectTransform.position
/// and one for RectTransform.sizeDelta.
/// The reason for using two seperate interpolations
/// is that it makes it easier to switch to any given
/// representation of the RectTransform, e.g.
/// RectTransform.rect.
/// </summary>
public class RectInterpol : Curve
{
	public LinearInterpol pos;
	public LinearInterpol size;
	// Construktors
	public RectInterpol (Rect from, Rect to, float length, float start)
	{
		// pos and size get the same start and length as this curve; Replay, Delay and the end
		// setter keep the three in step.
		pos = new LinearInterpol (new Vector2 (from.x, from.y), new Vector2 (to.x, to.y), length, start);
		size = new LinearInterpol (new Vector2 (from.width, from.height), new Vector2 (to.width, to.height), length, start);
		this.start = start;
		base.end = start + length;
	}

	public RectInterpol (Rect from, Rect to, float length)
	{
		float now = Time.time;
		pos = new LinearInterpol (new Vector2 (from.x, from.y), new Vector2 (to.x, to.y), length, now);
		size = new LinearInterpol (new Vector2 (from.width, from.height), new Vector2 (to.width, to.height), length, now);
		start = now;
		base.end = now + length;
	}

	public RectInterpol (Rect value)
	{
		// Static: start and end stay 0 on all three, and each sub-curve holds one value.
		pos = new LinearInterpol (new Vector2 (value.x, value.y));
		size = new LinearInterpol (new Vector2 (value.width, value.height));
	}

	// Methods
	public void Set (Rect from, Rect to, float length, float start)
	{
		pos = new LinearInterpol (new Vector2 (from.x, from.y), new Vector2 (to.x, to.y), length, start);
		size = new LinearInterpol (new Vector2 (from.width, from.height), new Vector2 (to.width, to.height), length, start);
		this.start = start;
		base.end = start + length;
	}

	public void Set (Rect to)
	{
		float currLength = base.end - start;
		float now = Time.time;
		// VRect(now) is read before Set replaces pos and size, so the rectangle continues from
		// where it is now. The start follows the rule of Curve.Set(Vector3).
		Set (VRect (now), to, currLength, now > base.end ? now : now - (base.end - now));
		// The end property below has no getter, so reads in this class go through base.end. This
		// assignment goes to its setter, which writes pos and size too.
		end = start + currLength;
	}
	// Returns computed Rect
	public Rect VRect (float t)
	{
		Vector2 p = pos.VVector2 (t);
		Vector2 s = size.VVector2 (t);
		return new Rect (p.x, p.y, s.x, s.y);
	}

	public Rect VRect ()
	{
		return VRect (Time.time);
	}

	public override void SetTimewarp (Func<float,float> tw)
	{
		// timeWarp here is the property below, so the warp reaches pos and size, which compute
		// VRect.
		timeWarp = tw;
	}

	public override Curve Replay ()
	{
		// All three restart at the same Time.time, so they stay aligned.
		base.Replay ();
		pos.Replay ();
		size.Replay ();
		return this;
	}

	public override Curve Delay (float delay)
	{
		base.Delay (delay);
		pos.Delay (delay);
		size.Delay (delay);
		return this;
	}
	// Properties
	// Accessor means that scope of both interpolations must be identical
	public new float end {
		set {
			base.end = value;
			// Recursive end is updated in the subfields
			pos.end = value;
			size.end = value;
		}
	}
	// Accessor means that the function is distributed to the two subfields
	public new Func<float,float> timeWarp {
		set {
			pos.timeWarp = value;
			size.timeWarp = value;
		}
	}
}

// *************************************************
/// <summary>
/// Pulser.
/// Curve that pulses from from to to and back to from.
/// If sharpness == 1, the curve will be the same as
/// Mathf.Sin. If sharpness == 0, the curve will be the
/// same as Mathf.Cos. Values inbetween will be blends
/// between Mathf.Sin and Mathf.Cos.
/// </summary>
public class Pulser : LinearInterpol
{
	private float sharpness;

	public Pulser (float from, float to, float length, float start, float sharpness) : base(from,to,length,start)
	{
		this.sharpness = sharpness;
	}

	public Pulser (float from, float to, float length, float sharpness = 1f) : base(from,to,length)
	{
		this.sharpness = sharpness;
	}

	public override Vector3  VVector3 (float t)
	{
		float length = Mathf.Max (end - start, 0.0001f);
		float pos0 = timeWarp (Mathf.Clamp ((t - start) / length, 0f, 1f));
		// pos1 and pos2 both run 0 at pos0 0, 1 at 0.5 and 0 at 1, so the value goes from, to,
		// from. pos1 leaves and returns with a slope, pos2 flat. Example at pos0 0.25: pos1 0.707,
		// pos2 0.5, and sharpness 0.5 blends them to about 0.6.
		float pos1 = Mathf.Sin (pos0 * Mathf.PI); // standard fn
		float pos2 = Mathf.Cos (pos0 * Mathf.PI * 2 - Mathf.PI) * 0.5f + 0.5f; // also monotonic
		float pos = sharpness * pos1 + (1 - sharpness) * pos2;
        return from * (1 - pos) + to * pos;
	}
}

// *************************************************
/// <summary>
/// Curve Blender.
/// Interploates between two curves.
/// </summary>
public class CurveBlender : Curve
{
	private Curve fromCurve;
	private Curve toCurve;

	public CurveBlender (Curve fromCurve, Curve toCurve, float length, float start)
	{
		this.fromCurve = fromCurve;
		this.toCurve = toCurve;
		this.start = start;
		end = start + length;
	}

	public override Vector3  VVector3 (float t)
	{
		// The blend weight comes from the blender's own start and end. Both curves are read at the
		// same t under their own timing, so they keep moving during the blend.
		float length = Mathf.Max (end - start, 0.0001f);
		float pos = timeWarp (Mathf.Clamp ((t - start) / length, 0f, 1f));
		return fromCurve.VVector3 (t) * (1 - pos) + toCurve.VVector3 (t) * pos;
	}

	public override Quaternion  VQuaternion (float t)
	{
		float length = Mathf.Max (end - start, 0.0001f);
		float pos = timeWarp (Mathf.Clamp ((t - start) / length, 0f, 1f));
		return Quaternion.Lerp (fromCurve.VQuaternion (t), toCurve.VQuaternion (t), pos);
	}
}

// *************************************************
/// <summary>
/// Interpol.
/// Collection of curve shape functions intended as arguments
/// to SetTimewarp().
/// </summary>
public class Interpol
{
	public Interpol ()
	{
	}

	// map [0, 1] to [0, 1] in a differentiable way
	public static float IdentityTimewarp (float f)
	{
		return f;
	}

	public static float SineSlowStart (float f)
	{
		// 0 at 0, about 0.293 at 0.5, 1 at 1; slope 0 at the start.
		return Mathf.Cos (Mathf.PI + f * 0.5f * Mathf.PI) + 1;
	}

	public static float SineSlowEnd (float f)
	{
		// About 0.707 at 0.5; slope 0 at the end.
		return Mathf.Sin (f * 0.5f * Mathf.PI);
	}

	public static float SineSlowStartEnd (float f)
	{
		// 0, 0.5 and 1 at 0, 0.5 and 1; slope 0 at both ends.
		return Mathf.Cos (Mathf.PI + f * Mathf.PI) * 0.5f + 0.5f;
	}

	public static float SineSharpPulse (float f)
	{
		// Back to 0 at f = 1 with its peak of 1 at 0.5, so as a warp the curve goes to to and back
		// to from.
		return Mathf.Sin (f * Mathf.PI);
	}

	public static float SineSmoothPulse (float f)
	{
		// The same 0, 1, 0 shape as SineSharpPulse, but with slope 0 at both ends; 0.5 at f =
		// 0.25.
		return Mathf.Cos (f * Mathf.PI * 2 - Mathf.PI) * 0.5f + 0.5f;
	}
	// swing setting ranges between no effect and extreme effect
	public static float SkewedSineSlowStartEnd (float x, float swing)
	{
		// For swing 1 both branches equal SineSlowStartEnd. A larger swing flattens the ends: x
		// 0.25 gives 0.146 at swing 1 and 0.043 at swing 2. Swing 0 gives 0.5 everywhere, since a
		// power of 0 is 1.
		float arg = x * Mathf.PI - Mathf.PI * 0.5f; // run between [-pi/2,pi/2]
        float res = 0;
		if (arg <= 0) {
			res = Mathf.Sin (arg) + 1;
			return Mathf.Pow (res, swing) * 0.5f;
		} else {
			res = Mathf.Sin (-arg) + 1;
			// Mirrors the first half about (0.5, 0.5), so x = 1 gives 1 and x = 0.5 gives 0.5 for
			// any swing.
			return 1 - Mathf.Pow (res, swing) * 0.5f;
		}
	}
}

/*
 * Animates Transform position, rotation and scale, Light intensity and SpriteRenderer alpha over
 * time from one shared registry, and runs callbacks once a target has nothing left animating. Each
 * Add method builds an eased curve, wraps it in an InterpolatorCurve subclass bound to its target,
 * appends it to the static list and returns it so the caller can stop it later. Curves advance
 * only while some Interpolator component's Update runs. Each frame, Update drives every registered
 * curve and drops the ones that report they are done. It then fires and discards each callback
 * whose target no longer has any registered curve.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class Interpolator : MonoBehaviour
{
	/// <summary>
	/// Static, so every Interpolator component and all the static Add and Stop methods share this
	/// one list of running curves.
	/// </summary>
	private static readonly List<InterpolatorCurve> curves = new List<InterpolatorCurve>();
	/// <summary>
	/// Pending callbacks keyed by target; checked against the curves list at the end of every
	/// Update.
	/// </summary>
	private static readonly List<InterpolatorCallback> callbacks = new List<InterpolatorCallback>();

	public static TransformCurve AddPositionInterpolator(Transform transform, Vector3 startPosition, Vector3 endPosition, float length, float start = -1.0f, bool localSpace = false, bool relative = false, bool componentAbsolute = false)
	{
		// -1 marks the default, so the animation starts at the current Time.time; any other value
		// is used as the start time as given.
		if (start == -1.0f)
			start = Time.time;

		LinearInterpol positionCurve = new LinearInterpol(startPosition, endPosition, length, start);
		positionCurve.timeWarp = Interpol.SineSlowStartEnd;

		TransformCurve curve = new TransformCurve(transform, positionCurve, null, null);
		curve.localSpace = localSpace;
		curve.relative = relative;
		curve.componentAbsolute = componentAbsolute;
		curves.Add(curve);

		return curve;
	}

	public static TransformCurve AddPositionInterpolator(Transform transform, Vector3 startPosition, Vector3 endPosition, Vector3 blendPosition, float length, float start = -1.0f, bool localSpace = false, bool relative = false, bool componentAbsolute = false)
	{
		if (start == -1.0f)
			start = Time.time;

		// Both legs share the same length and start time, and the easing is set on the
		// CurveBlender that combines them, not on the two legs.
		LinearInterpol firstPositionCurve = new LinearInterpol(startPosition, blendPosition, length, start);
		LinearInterpol secondPositionCurve = new LinearInterpol(blendPosition, endPosition, length, start);

		CurveBlender curveBlender = new CurveBlender(firstPositionCurve, secondPositionCurve, length, start);
		curveBlender.timeWarp = Interpol.SineSlowStartEnd;

		TransformCurve transformCurve = new TransformCurve(transform, curveBlender, null, null);
		transformCurve.localSpace = localSpace;
		transformCurve.relative = relative;
		transformCurve.componentAbsolute = componentAbsolute;
		curves.Add(transformCurve);

		return transformCurve;
	}

	public static TransformCurve AddRotationInterpolator(Transform transform, Quaternion startRotation, Quaternion endRotation, float length, float start = -1.0f, bool localSpace = false)
	{
		if (start == -1.0f)
			start = Time.time;

		SphericalInterpol rotationCurve = new SphericalInterpol(startRotation, endRotation, length, start);
		rotationCurve.timeWarp = Interpol.SineSlowStartEnd;

		TransformCurve curve = new TransformCurve(transform, null, rotationCurve, null);
		curve.localSpace = localSpace;
		curves.Add(curve);

		return curve;
	}

	/// <summary>
	/// Unlike the position and rotation helpers, the start time has no default here and scale has
	/// no space option, because TransformCurve always writes localScale.
	/// </summary>
	public static TransformCurve AddScaleInterpolator(Transform transform, Vector3 startScale, Vector3 endScale, float length, float start)
	{
		LinearInterpol scaleCurve = new LinearInterpol(startScale, endScale, length, start);
		scaleCurve.timeWarp = Interpol.SineSlowStartEnd;

		TransformCurve curve = new TransformCurve(transform, null, null, scaleCurve);
		curves.Add(curve);

		return curve;
	}

	public static TransformCurve AddScaleInterpolatorSlowStart(Transform transform, Vector3 startScale, Vector3 endScale, float length, float start)
	{
		LinearInterpol scaleCurve = new LinearInterpol(startScale, endScale, length, start);
		scaleCurve.timeWarp = Interpol.SineSlowStart;

		TransformCurve curve = new TransformCurve(transform, null, null, scaleCurve);
		curves.Add(curve);

		return curve;
	}

	public static TransformCurve AddScaleInterpolatorSlowEnd(Transform transform, Vector3 startScale, Vector3 endScale, float length, float start)
	{
		LinearInterpol scaleCurve = new LinearInterpol(startScale, endScale, length, start);
		scaleCurve.timeWarp = Interpol.SineSlowEnd;

		TransformCurve curve = new TransformCurve(transform, null, null, scaleCurve);
		curves.Add(curve);

		return curve;
	}

	public static LightCurve AddIntensityInterpolator(Light light, float startIntensity, float endIntensity, float length, float start)
	{
		LinearInterpol intensityCurve = new LinearInterpol(startIntensity, endIntensity, length, start);
		intensityCurve.timeWarp = Interpol.SineSlowStartEnd;

		LightCurve lightCurve = new LightCurve(light, intensityCurve);
		curves.Add(lightCurve);

		return lightCurve;
	}

	public static SpriteCurve AddAlphaInterpolator(SpriteRenderer spriteRenderer, float startAlpha, float endAlpha, float length, float start)
	{
		LinearInterpol alphaCurve = new LinearInterpol(startAlpha, endAlpha, length, start);
		alphaCurve.timeWarp = Interpol.SineSlowStartEnd;

		SpriteCurve spriteCurve = new SpriteCurve(spriteRenderer, alphaCurve);
		curves.Add(spriteCurve);

		return spriteCurve;
	}

	/// <summary>
	/// Only clears the curve's inner curves; the entry stays in the list until the next Update sees
	/// UpdateCurve return false and removes it, leaving the target at its last written value.
	/// </summary>
	public static void StopInterpolator(InterpolatorCurve curve)
	{
		curve.Stop();
	}

	/// <summary>
	/// Matches by reference against each curve's target, which is the Transform, Light or
	/// SpriteRenderer passed to the Add method.
	/// </summary>
	public static void StopAllOnTarget(object target)
	{
		for (int i = 0; i < curves.Count; ++i)
		{
			if (curves[i].target == target)
				curves[i].Stop();
		}
	}

	/// <summary>
	/// The callback fires at the end of the first Update in which no registered curve has this
	/// target; if the target has no curves when this is called, that is the very next Update.
	/// </summary>
	public static void AddInterpolatorCallback(object target, Action callback)
	{
		InterpolatorCallback newCallback = new InterpolatorCallback();
		newCallback.target = target;
		newCallback.callback = callback;
		callbacks.Add(newCallback);
	}

	public static void RemoveInterpolatorCallbacks(object target)
	{
		// Drops every pending callback for this target by reference match, without calling any of
		// them.
		callbacks.RemoveAll(delegate(InterpolatorCallback item) { return item.target == target; });
	}

	public static bool HasCallback(object target)
	{
		for (int i = 0; i < callbacks.Count; ++i)
		{
			if (callbacks[i].target == target)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Curves are updated first and finished ones removed, so a curve that finishes this frame lets
	/// its target's callbacks fire in the same frame.
	/// </summary>
	public void Update()
	{
		// Finished curves are gathered first and removed afterwards, so the list is not changed
		// while it is being indexed.
		List<InterpolatorCurve> finishedCurves = new List<InterpolatorCurve>();

		for (int i = 0; i < curves.Count; ++i)
		{
			if (!curves[i].UpdateCurve())
				finishedCurves.Add(curves[i]);
		}

		for (int i = 0; i < finishedCurves.Count; ++i)
		{
			curves.Remove(finishedCurves[i]);
		}

		// A callback is complete when no remaining curve shares its target.
		List<InterpolatorCallback> finishedCallbacks = new List<InterpolatorCallback>();

		for (int i = 0; i < callbacks.Count; ++i)
		{
			object target = callbacks[i].target;
			bool complete = true;

			for (int j = 0; j < curves.Count; ++j)
			{
				if (curves[j].target == target)
				{
					complete = false;
					break;
				}
			}

			if (complete)
				finishedCallbacks.Add(callbacks[i]);
		}

		// Each callback is removed before it runs; callbacks it registers land in the main list
		// and wait for the next Update, while the others already gathered for this frame still
		// fire.
		for (int i = 0; i < finishedCallbacks.Count; ++i)
		{
			callbacks.Remove(finishedCallbacks[i]);
			finishedCallbacks[i].callback();
		}
	}
}

/// <summary>
/// Base for one animated target; UpdateCurve returns true while work remains, and the base version
/// returns false so a bare instance is removed on its first Update.
/// </summary>
public class InterpolatorCurve
{
	public object target;

	public virtual bool UpdateCurve() { return false; }
	public virtual void Stop() { }
}

/// <summary>
/// Drives up to three independent inner curves on one Transform; each becomes null when it
/// finishes, and the whole curve is done once all three are null.
/// </summary>
public class TransformCurve : InterpolatorCurve
{
	public Transform transform;
	public Curve positionCurve;
	public SphericalInterpol rotationCurve;
	public LinearInterpol scaleCurve;
	public bool localSpace;
	public bool relative;
	public bool componentAbsolute;

	/// <summary>
	/// Curve value from the previous frame, used as the baseline for the relative and
	/// componentAbsolute modes.
	/// </summary>
	public Vector3 lastPosition;

	public TransformCurve(Transform transform, Curve positionCurve, SphericalInterpol rotationCurve, LinearInterpol scaleCurve)
	{
		this.transform = transform;
		target = transform;
		this.positionCurve = positionCurve;
		this.rotationCurve = rotationCurve;
		this.scaleCurve = scaleCurve;

		// Seeded with the curve's value at its start time, so the first relative delta is measured
		// from there.
		if (positionCurve != null)
			lastPosition = positionCurve.VVector3(positionCurve.start);
	}

	public override bool UpdateCurve()
	{
		// A destroyed Unity object compares equal to null, so the curve reports done and Update
		// removes it.
		if (transform == null)
			return false;

		if (positionCurve != null)
		{
			if (!relative)
			{
				// Only axes whose curve value changed since last frame are written; for a path
				// from (0,0,0) to (5,0,0) only x changes, so y and z keep whatever other code set.
				if (componentAbsolute)
				{
					Vector3 newPosition = positionCurve.VVector3();

					Vector3 outputPosition;
					if (localSpace)
						outputPosition = transform.localPosition;
					else
						outputPosition = transform.position;

					if (newPosition.x != lastPosition.x)
						outputPosition.x = newPosition.x;

					if (newPosition.y != lastPosition.y)
						outputPosition.y = newPosition.y;

					if (newPosition.z != lastPosition.z)
						outputPosition.z = newPosition.z;

					lastPosition = newPosition;

					if (localSpace)
						transform.localPosition = outputPosition;
					else
						transform.position = outputPosition;
				}
				else if (localSpace)
					transform.localPosition = positionCurve.VVector3();
				else
					transform.position = positionCurve.VVector3();
			}
			else
			{
				// Adds the frame's change instead of setting a value; last (1,0,0) and new
				// (1.5,0,0) add (0.5,0,0) to wherever the transform is now.
				Vector3 newPosition = positionCurve.VVector3();
				Vector3 delta = newPosition - lastPosition;
				lastPosition = newPosition;

				if (localSpace)
					transform.localPosition += delta;
				else
					transform.position += delta;
			}

			// The final value is written before the curve is dropped, so the target finishes
			// exactly on the curve's last value.
			if (positionCurve.Position() >= 1.0f)
				positionCurve = null;
		}

		if (rotationCurve != null)
		{
			if (localSpace)
				transform.localRotation = rotationCurve.VQuaternion();
			else
				transform.rotation = rotationCurve.VQuaternion();

			if (rotationCurve.Position() >= 1.0f)
				rotationCurve = null;
		}

		if (scaleCurve != null)
		{
			// Scale always goes to localScale, whatever localSpace says.
			transform.localScale = scaleCurve.VVector3();

			if (scaleCurve.Position() >= 1.0f)
				scaleCurve = null;
		}

		// Stays registered while any of the three inner curves remains.
		return (positionCurve != null || rotationCurve != null || scaleCurve != null);
	}

	public override void Stop()
	{
		positionCurve = null;
		rotationCurve = null;
		scaleCurve = null;
	}
}

public class LightCurve : InterpolatorCurve
{
	public Light light;
	LinearInterpol intensityCurve;

	/// <summary>
	/// The Light is the target, so StopAllOnTarget and the callbacks match it by the Light
	/// reference.
	/// </summary>
	public LightCurve(Light light, LinearInterpol intensityCurve)
	{
		target = light;
		this.light = light;
		this.intensityCurve = intensityCurve;
	}

	public override bool UpdateCurve()
	{
		if (light == null)
			return false;

		if (intensityCurve != null)
		{
			light.intensity = intensityCurve.V();

			if (intensityCurve.Position() >= 1.0f)
				intensityCurve = null;
		}

		return (intensityCurve != null);
	}

	public override void Stop()
	{
		intensityCurve = null;
	}
}

public class SpriteCurve : InterpolatorCurve
{
	public SpriteRenderer spriteRenderer;
	LinearInterpol alphaCurve;

	public SpriteCurve(SpriteRenderer spriteRenderer, LinearInterpol alphaCurve)
	{
		target = spriteRenderer;
		this.spriteRenderer = spriteRenderer;
		this.alphaCurve = alphaCurve;
	}

	public override bool UpdateCurve()
	{
		if (spriteRenderer == null)
			return false;

		if (alphaCurve != null)
		{
			// Color is a struct, so the color is read into a copy, its alpha changed, and the
			// whole value written back.
			Color color = spriteRenderer.color;
			color.a = alphaCurve.V();
			spriteRenderer.color = color;

			if (alphaCurve.Position() >= 1.0f)
				alphaCurve = null;
		}

		return (alphaCurve != null);
	}

	public override void Stop()
	{
		alphaCurve = null;
	}
}

/// <summary>
/// Pairs a target with the action to run once nothing animates that target.
/// </summary>
public class InterpolatorCallback
{
	public object target;
	public Action callback;
}

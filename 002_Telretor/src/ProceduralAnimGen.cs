/*
 * Builds legacy animations at runtime for Transform and other component properties. Each builder
 * asks the caller's curve factory for one curve per animated channel, running from time 0 to
 * length, and binds it to a property on the given clip. The Euler-angle helpers turn their angles
 * into quaternions and pass them on to RotationQuat. Initialize provides the Animation component.
 * AddClip or AddClipAndPlay then add an end-of-clip event, smooth the quaternion keys and register
 * the clip, so the curves must already be on the clip when it is added.
 */
using UnityEngine;
using System;

public static class ProceduralAnimGen
{
    /// <summary>
    /// Animates localRotation by giving each of the four quaternion components its own curve, so
    /// between keys the components are interpolated separately, not as one rotation. For a 0 to 90
    /// degree X turn with linear curves, the keys are (0,0,0,1) and about (0.707,0,0,0.707), and
    /// the halfway sample is about (0.354,0,0,0.854).
    /// </summary>
    public static void RotationQuat(AnimationClip animationClip,
                                             float length,
                                             Quaternion startRotation,
                                             Quaternion endRotation,
                                             Func<float, float, float, float, AnimationCurve> animationCreation)
    {
        // The factory takes (startTime, startValue, endTime, endValue), the same order as
        // AnimationCurve.Linear and AnimationCurve.EaseInOut, so either can be passed directly as
        // a method group.
        AnimationCurve rotXCurve = animationCreation(0,
                                                startRotation.x,
                                                length,
                                                endRotation.x);
        AnimationCurve rotYCurve = animationCreation(0,
                                                startRotation.y,
                                                length,
                                                endRotation.y);
        AnimationCurve rotZCurve = animationCreation(0,
                                                startRotation.z,
                                                length,
                                                endRotation.z);
        AnimationCurve rotWCurve = animationCreation(0,
                                                startRotation.w,
                                                length,
                                                endRotation.w);

        // Unity supports SetCurve at runtime only on legacy clips, which are the kind the
        // Animation component plays. Every builder sets this flag, so each one works on its own.
        animationClip.legacy = true;

        // An empty path binds the curve to the object that plays the clip, not to a child. Calling
        // SetCurve again for the same property replaces that curve, so builders for different
        // properties can share one clip.
        animationClip.SetCurve(string.Empty, typeof(Transform), "localRotation.x", rotXCurve);
        animationClip.SetCurve(string.Empty, typeof(Transform), "localRotation.y", rotYCurve);
        animationClip.SetCurve(string.Empty, typeof(Transform), "localRotation.z", rotZCurve);
        animationClip.SetCurve(string.Empty, typeof(Transform), "localRotation.w", rotWCurve);
    }

    public static void RotateXYZ(AnimationClip animationClip,
                                             float length,
                                             Vector3 startRotation,
                                             Vector3 endRotation,
                                             Func<float, float, float, float, AnimationCurve> animationCreation)
    {
        // The angles are in degrees and are converted only at the two endpoints, so the clip moves
        // between the two resulting orientations and does not pass through the intermediate Euler
        // angles.
        Quaternion startRotQuat = Quaternion.Euler(startRotation);
        Quaternion endRotQuat = Quaternion.Euler(endRotation);

        RotationQuat(animationClip, length, startRotQuat, endRotQuat, animationCreation);
    }

    public static void RotateX(AnimationClip animationClip,
                                               float length,
                                               float startX,
                                               float endX,
                                               Func<float, float, float, float, AnimationCurve> animationCreation)
    {
        // The whole quaternion is animated and the other two axes are fixed at zero, so for the
        // clip's full length any Y and Z rotation on the object is also held at zero.
        Vector3 startRotation = new Vector3(startX, 0, 0);
        Vector3 endRotation = new Vector3(endX, 0, 0);

        Quaternion startRotQuat = Quaternion.Euler(startRotation);
        Quaternion endRotQuat = Quaternion.Euler(endRotation);

        RotationQuat(animationClip, length, startRotQuat, endRotQuat, animationCreation);
    }

    public static void RotateY(AnimationClip animationClip,
                                               float length,
                                               float startY,
                                               float endY,
                                               Func<float, float, float, float, AnimationCurve> animationCreation)
    {
        // As in RotateX, X and Z rotation stay at zero while Y changes.
        Vector3 startRotation = new Vector3(0, startY, 0);
        Vector3 endRotation = new Vector3(0, endY, 0);

        Quaternion startRotQuat = Quaternion.Euler(startRotation);
        Quaternion endRotQuat = Quaternion.Euler(endRotation);

        RotationQuat(animationClip, length, startRotQuat, endRotQuat, animationCreation);
    }

    public static void RotateZ(AnimationClip animationClip,
                                               float length,
                                               float startZ,
                                               float endZ,
                                               Func<float, float, float, float, AnimationCurve> animationCreation)
    {
        // Here only Z varies; X and Y rotation are held at zero for the whole clip.
        Vector3 startRotation = new Vector3(0, 0, startZ);
        Vector3 endRotation = new Vector3(0, 0, endZ);

        Quaternion startRotQuat = Quaternion.Euler(startRotation);
        Quaternion endRotQuat = Quaternion.Euler(endRotation);

        RotationQuat(animationClip, length, startRotQuat, endRotQuat, animationCreation);
    }

    /// <summary>
    /// Each axis gets its own curve from the factory, so with linear curves the object moves in a
    /// straight line. Positions are local, relative to the parent transform.
    /// </summary>
    public static void Translate(AnimationClip animationClip,
                                             float length,
                                             Vector3 startPosition,
                                             Vector3 endPosition,
                                             Func<float, float, float, float, AnimationCurve> animationCreation)
    {
        AnimationCurve posXCurve = animationCreation(0,
                                                     startPosition.x,
                                                     length,
                                                     endPosition.x);
        AnimationCurve posYCurve = animationCreation(0,
                                                     startPosition.y,
                                                     length,
                                                     endPosition.y);
        AnimationCurve posZCurve = animationCreation(0,
                                                     startPosition.z,
                                                     length,
                                                     endPosition.z);

        animationClip.legacy = true;

        animationClip.SetCurve(string.Empty, typeof(Transform), "localPosition.x", posXCurve);
        animationClip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", posYCurve);
        animationClip.SetCurve(string.Empty, typeof(Transform), "localPosition.z", posZCurve);
    }

    public static void TranslateX(AnimationClip animationClip,
                                               float length,
                                               float start,
                                               float end,
                                               Func<float, float, float, float, AnimationCurve> animationCreation)
    {
        // Only localPosition.x is bound, so Y and Z stay under whatever else drives them. Using
        // TranslateX and TranslateY on one clip gives two independent channels.
        AnimationCurve posXCurve = animationCreation(0,
                                                     start,
                                                     length,
                                                     end);

        animationClip.legacy = true;

        animationClip.SetCurve(string.Empty, typeof(Transform), "localPosition.x", posXCurve);
    }

    public static void TranslateY(AnimationClip animationClip,
                                               float length,
                                               float start,
                                               float end,
                                               Func<float, float, float, float, AnimationCurve> animationCreation)
    {
        AnimationCurve posXCurve = animationCreation(0,
                                                     start,
                                                     length,
                                                     end);

        animationClip.legacy = true;

        // The curve drives localPosition.y; the local variable's name has no effect on which
        // channel is driven.
        animationClip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", posXCurve);
    }

    public static void TranslateZ(AnimationClip animationClip,
                                               float length,
                                               float start,
                                               float end,
                                               Func<float, float, float, float, AnimationCurve> animationCreation)
    {
        AnimationCurve posXCurve = animationCreation(0,
                                                     start,
                                                     length,
                                                     end);

        animationClip.legacy = true;

        // This curve drives localPosition.z.
        animationClip.SetCurve(string.Empty, typeof(Transform), "localPosition.z", posXCurve);
    }

    /// <summary>
    /// The values multiply the object's local axes, so (1,1,1) is its unscaled size, and each axis
    /// follows its own curve.
    /// </summary>
    public static void Scale(AnimationClip animationClip,
                                          float length,
                                          Vector3 startScale,
                                          Vector3 endScale,
                                          Func<float, float, float, float, AnimationCurve> animationCreation)
    {
        AnimationCurve sclXCurve = animationCreation(0,
                                                     startScale.x,
                                                     length,
                                                     endScale.x);
        AnimationCurve sclYCurve = animationCreation(0,
                                                     startScale.y,
                                                     length,
                                                     endScale.y);
        AnimationCurve sclZCurve = animationCreation(0,
                                                     startScale.z,
                                                     length,
                                                     endScale.z);

        animationClip.legacy = true;

        animationClip.SetCurve(string.Empty, typeof(Transform), "localScale.x", sclXCurve);
        animationClip.SetCurve(string.Empty, typeof(Transform), "localScale.y", sclYCurve);
        animationClip.SetCurve(string.Empty, typeof(Transform), "localScale.z", sclZCurve);
    }

    /// <summary>
    /// A general single-channel builder. type names the component class on the animated object and
    /// attribute names the property path on it; both go unchanged to SetCurve, with the same empty
    /// path as the other builders.
    /// </summary>
    public static void Float(AnimationClip animationClip,
                                              float length,
                                              float startValue,
                                              float endValue,
                                              Type type,
                                              string attribute,
                                              Func<float, float, float, float, AnimationCurve> animationCreation)
    {
        AnimationCurve floatCurve = animationCreation(0,
                                                     startValue,
                                                     length,
                                                     endValue);

        animationClip.legacy = true;

        animationClip.SetCurve(string.Empty, type, attribute, floatCurve);
    }

    // Must be called after creating animation curves
    public static Animation Initialize(GameObject source)
    {
        // Reuses an existing Animation component, so clips already registered on it stay
        // available, and adds a new one only when none is present.
        Animation anim = source.GetComponent<Animation>();
        if (anim == null)
        {
            anim = source.AddComponent<Animation>();
        }
        return anim;
    }

    public static void Finalize(AnimationClip animationClip)
    {
        // Flips quaternion keys where needed so that neighbouring keys share a sign. q and -q
        // describe the same orientation, and mixed signs make the interpolation take the long way
        // round.
        animationClip.EnsureQuaternionContinuity();
    }

    public static void AddClip(Animation anim, string name, AnimationClip animClip)
    {
        // An event at the clip's last time calls a method named EndOfProcAnimation on the object's
        // components through message sending, passing the clip name as a string, so a listener can
        // tell which procedural clip ended.
        var animEvent = new AnimationEvent();
        // length comes from the curves already on the clip, so a clip added before its curves are
        // set has a length of zero and the event fires at the start.
        animEvent.time = animClip.length;
        // With DontRequireReceiver, no error is raised when no component defines the handler.
        animEvent.messageOptions = SendMessageOptions.DontRequireReceiver;
        animEvent.functionName = "EndOfProcAnimation";
        animEvent.stringParameter = name;
        animClip.AddEvent(animEvent);

        // Continuity is applied here too, so callers need not call Finalize before adding the
        // clip.
        animClip.EnsureQuaternionContinuity();
        
        // This name is the key that Play uses and the string that the end event reports.
        anim.AddClip(animClip, name);
    }

    public static void AddClipAndPlay(Animation anim, string name, AnimationClip animClip)
    {
        AddClip(anim, name, animClip);
        // Play with only a name uses the default mode, which stops other clips on the same layer
        // before this one starts.
        anim.Play(name);
    }
}

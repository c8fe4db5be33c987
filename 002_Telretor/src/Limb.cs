/*
 * Stores one limb's pose as a spline chain plus placement data: depth, distance down the spine,
 * and forward, spine and sagittal position enums. A limb can be built from a live LimbChain, from
 * raw values, or from a TelretorData.Limb message. It can be written back out as a dictionary or
 * as a message. CompareTo scores how far a limb's placement is from a requested one, and lower
 * scores mean a closer match.
 */
using UnityEngine;
using System.Collections.Generic;
using Telretor.Extensions;
using TelretorData;

public class Limb : GeneralizedChain {
    int depth;

    float distanceDownSpine;
    public Vector3 endPartOrientation;

    public LimbForwardPosition forwardPosition;
    LimbSpinePosition spinePosition;
    LimbSagitalPosition sagitalPosition;

    /// <summary>
    /// Takes the chain's own control point and orientation lists and copies its placement fields.
    /// </summary>
    public Limb(LimbChain chain) : base(chain.GetSpline().controlPoints, chain.ControlPointOrientations) {
        depth = chain.depth;
        forwardPosition = chain.limbForwardPosition;
        spinePosition = chain.limbSpinePosition;
        sagitalPosition = chain.limbSagitalPosition;
        distanceDownSpine = chain.spinePosition;
        endPartOrientation = chain.EndPartOrientation;
    }

    public Limb(List<Vector3> controlPoints, int depth, float distanceDownSpine,
                LimbForwardPosition forwardPosition, LimbSpinePosition spinePosition,
                LimbSagitalPosition sagitalPosition, Vector3 endPartOrientation)
       	: base(controlPoints, null) {
        spline.controlPoints = controlPoints;
        this.depth = depth;
        this.distanceDownSpine = distanceDownSpine;
        this.forwardPosition = forwardPosition;
        this.spinePosition = spinePosition;
        this.sagitalPosition = sagitalPosition;
        this.endPartOrientation = endPartOrientation;
    }

    /// <summary>
    /// Runs the parameterless base constructor, which creates the spline, then fills control points
    /// and orientations from the message. The enum fields are cast from the stored ints, the
    /// reverse of LimbAsProtoBufObject.
    /// </summary>
    public Limb(TelretorData.Limb limbData) {
        List<Vector3> controlPoints = new List<Vector3>();
        for (int i = 0; i < limbData.LimbControlPoints.Count; i++) {
            Position position = limbData.LimbControlPoints[i];
            controlPoints.Add(new Vector3(position.X, position.Y, position.Z));
        }

        List<Vector3> orientations = new List<Vector3>();
        for (int i = 0; i < limbData.LimbControlPointOrientations.Count; i++) {
            Position position = limbData.LimbControlPointOrientations[i];
            orientations.Add(new Vector3(position.X, position.Y, position.Z));
        }

        this.controlPointOrientations = orientations;
        spline.controlPoints = controlPoints;
        this.depth = limbData.Depth;
        this.distanceDownSpine = limbData.DistanceDownSpine;
        this.forwardPosition = (LimbForwardPosition)limbData.forwardPosition;
        this.sagitalPosition = (LimbSagitalPosition)limbData.sagitalPosition;
        this.spinePosition = (LimbSpinePosition)limbData.spinePosition;

        Position endPos = limbData.EndPartOrientation;
        endPartOrientation = new Vector3(endPos.X, endPos.Y, endPos.Z);
    }

    // For old .tak format that required JsonFX serialization
    // Keeping around if still using CachedKeyFrames in LimbPosing, or need serialization to do a .tak->JSON->.tak transformation
    public Dictionary<string, object> LimbParametersAsDict() {
        // Only the control points go into the dictionary. Orientations are left out.
        Dictionary<string, object> limbData = new Dictionary<string, object> {
			{"depth", depth},
			{"distanceDownSpine", distanceDownSpine},
			{"forwardPosition", forwardPosition},
			{"spinePosition", spinePosition},
			{"sagitalPosition", sagitalPosition},
			{"spline", spline.controlPoints},
			{"endPartOrientation", endPartOrientation}
		};
        return limbData;
    }

    public TelretorData.Limb LimbAsProtoBufObject() {
        TelretorData.Limb limb = new TelretorData.Limb();
        limb.Depth = this.depth;
        limb.DistanceDownSpine = this.distanceDownSpine;
        limb.forwardPosition = (int)this.forwardPosition;
        limb.spinePosition = (int)this.spinePosition;
        limb.sagitalPosition = (int)this.sagitalPosition;
        // Each control point is written with the orientation at the same index, so the orientation
        // list must be at least as long as the control point list.
        for (int i = 0; i < spline.controlPoints.Count; i++) {
            limb.LimbControlPoints.Add(spline.controlPoints[i].GetAsPosition());
            limb.LimbControlPointOrientations.Add(controlPointOrientations[i].GetAsPosition());
        }
        limb.EndPartOrientation = endPartOrientation.GetAsPosition();

        return limb;
    }

    /// <summary>
    /// Returns a weighted distance. Each step of depth difference costs 2000, each spine enum step
    /// and each unit of spine distance 500, each sagittal step 250 and each forward step 10. A flat
    /// 15000 is added when a TAIL limb is requested and this one is not. For example, depth off by
    /// 1, spine distance off by 0.2, sagittal off by 1 and forward off by 2 gives 2000 + 100 + 250
    /// + 20 = 2370.
    /// </summary>
    public float CompareTo(int depth, float distanceDownSpine, LimbForwardPosition forward, LimbSagitalPosition sagital,
                           LimbSpinePosition spine) {
        float diff = 0;
        int depthDiff = Mathf.Abs(this.depth - depth);
        int forwardDiff = Mathf.Abs((int)forwardPosition - (int)forward);
        int sagitalDiff = Mathf.Abs((int)sagitalPosition - (int)sagital);
        int spineDiff = Mathf.Abs((int)spinePosition - (int)spine);
        float spineDistDiff = Mathf.Abs(this.distanceDownSpine - distanceDownSpine);

        if (spine == LimbSpinePosition.TAIL && this.spinePosition != LimbSpinePosition.TAIL)
            diff = 15000;

        diff += 2000 * depthDiff;
        diff += 500 * spineDiff;
        diff += 500 * spineDistDiff;
        diff += 250 * sagitalDiff;
        diff += 10 * forwardDiff;

        return diff;
    }
}

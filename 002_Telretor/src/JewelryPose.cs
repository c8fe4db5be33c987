/*
 * Moves a jewelry chain's pose between a live PartChain, the TelretorData Pose message and an
 * in-memory GeneralizedChain. Both constructors fill the spline control points and orientations.
 * GetAsProtoBufObjects writes them back out as Position entries and tags the pose as JEWELRY.
 */
using UnityEngine;
using System.Collections.Generic;
using Telretor.Extensions;
using TelretorData;

public class JewelryPose {
    private GeneralizedChain jewelryChain;

    public JewelryPose(PartChain chain) {
        jewelryChain = new GeneralizedChain(chain.GetSpline().controlPoints, chain.ControlPointOrientations);
    }

    public JewelryPose(Pose pose) {
        List<Vector3> controlPoints = new List<Vector3>();
        List<Vector3> orientations = new List<Vector3>();
        // Control points and orientations are copied in separate loops, so each list's count comes
        // from the message and the two can differ.
        for (int i = 0; i < pose.JewelryPose.ControlPoints.Count; i++) {
            Position position = pose.JewelryPose.ControlPoints[i];
            controlPoints.Add(new Vector3(position.X, position.Y, position.Z));
        }

        for (int i = 0; i < pose.JewelryPose.ControlPointOrientations.Count; i++) {
            Position position = pose.JewelryPose.ControlPointOrientations[i];
            orientations.Add(new Vector3(position.X, position.Y, position.Z));
        }

        jewelryChain = new GeneralizedChain(controlPoints, orientations);
    }

    public GeneralizedChain JewelryChain {
        get { return jewelryChain; }
        set { }
    }

    public Pose GetAsProtoBufObjects() {
        Pose newPose = new Pose();
        newPose.JewelryPose = new TelretorData.JewelryPose();
        newPose.Type = Pose.PoseType.JEWELRY;

        CardinalHermiteSpline spline = jewelryChain.Spline;
        // Orientations are read at the same index as control points, so the chain needs at least
        // as many orientations as control points, or indexing throws.
        for (int i = 0; i < spline.controlPoints.Count; i++) {
            newPose.JewelryPose.ControlPoints.Add(spline.controlPoints[i].GetAsPosition());
            newPose.JewelryPose.ControlPointOrientations.Add(jewelryChain.Orientations[i].GetAsPosition());
        }

        return newPose;
    }
}

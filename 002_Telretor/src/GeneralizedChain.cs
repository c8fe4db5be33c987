/*
 * Holds a chain as a cardinal Hermite spline of control points plus a separate list of orientation
 * vectors, one per control point, which jewelry poses and limbs build on.
 */
using UnityEngine;
using System.Collections.Generic;

public class GeneralizedChain {
    protected CardinalHermiteSpline spline;
    protected List<Vector3> controlPointOrientations;

    public GeneralizedChain() {
        spline = new CardinalHermiteSpline(0.5f, 0.5f);
    }

    /// <summary>
    /// Constructors that build their own spline pass 0.5 for both spline parameters. The lists
    /// passed in are stored, not copied. The default and spline-only constructors leave
    /// orientations null.
    /// </summary>
    public GeneralizedChain(List<Vector3> controlPoints, List<Vector3> orientations) {
        spline = new CardinalHermiteSpline(0.5f, 0.5f);
        spline.controlPoints = controlPoints;
        controlPointOrientations = orientations;
    }

    public GeneralizedChain(List<Vector3> orientations) {
        spline = new CardinalHermiteSpline(0.5f, 0.5f);
        controlPointOrientations = orientations;
    }

    public GeneralizedChain(CardinalHermiteSpline spline) {
        this.spline = spline;
    }

    public CardinalHermiteSpline Spline {
        get { return spline; }
        set {}
    }

    public List<Vector3> Orientations {
        get { return controlPointOrientations; }
        set {}
    }
}

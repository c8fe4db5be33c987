/*
 * Moves along a quadratic Bezier from a point fixed to one transform to a point fixed to another.
 * It recomputes world positions on each call so moving ends are followed, and reuses the last
 * values once a transform becomes null. Rotation blends from a world rotation captured at
 * construction to the target transform's current rotation times toRot. Both use the inherited
 * timeWarp on the clamped progress.
 */
using UnityEngine;

public class FlyBetweenCurve : Curve
{
    
    public Transform fromCoords;
    public Transform toCoords;

    public Vector3 fromPos;
    public Quaternion fromRot;
    public Vector3 toPos;
    public Quaternion toRot;
    
    public Vector3 p1From;
    public Vector3 p1To;
    
    public Vector3 lastFromPos;
    public Vector3 lastToPos;
    public Vector3 lastp1From;
    public Vector3 lastp1To;
    public Quaternion lastToRot;

    public FlyBetweenCurve(
        Transform fromCoords,
        Vector3 fromPos,
        Transform toCoords,
        Vector3 toPos,
        Vector3 ctrlPos,
        Quaternion fromRot,
        Quaternion toRot,
        float length,
        float start
    )
    {
        this.fromCoords = fromCoords;
        this.fromPos = fromPos;
        this.toCoords = toCoords;
        this.toPos = toPos;
        // The control point is stored in both local frames, and VVector3 lerps between the two
        // world results so it drifts toward the target frame.
        p1From = this.fromCoords.InverseTransformPoint(ctrlPos);
        p1To = this.toCoords.InverseTransformPoint(ctrlPos);
        this.toRot = toRot;
        // fromRot becomes a world rotation frozen here, while toRot stays relative and is combined
        // on each evaluation.
        this.fromRot = fromCoords.rotation * fromRot;
        
        this.start = start;
        this.end = start + length;
        
        // Evaluating at the start fills the last-value caches, giving a fallback if a transform
        // later becomes null.
        VVector3(this.start);
        VQuaternion(this.start);
    }
    
    public override Vector3 VVector3(float t)
    {
        // The floor prevents division by zero for a zero length; halfway through, progress is 0.5
        // before timeWarp is applied.
        float warpLength = Mathf.Max(end - start, 0.0001f );
        float warped = timeWarp.Invoke(Mathf.Clamp((t - start) / warpLength, 0, 1));

        Vector3 coordsFrom = (fromCoords != null) ? fromCoords.TransformPoint(fromPos) : lastFromPos;
        Vector3 coordsTo = (toCoords != null) ? toCoords.TransformPoint(toPos) : lastToPos;
        
        Vector3 coordsAFrom = (fromCoords != null) ? fromCoords.TransformPoint(p1From) : lastp1From;
        Vector3 coordsATo = (toCoords != null) ? toCoords.TransformPoint(p1To) : lastp1To;
        
        lastFromPos = coordsFrom;
        lastToPos = coordsTo;
        lastp1From = coordsAFrom;
        lastp1To = coordsATo;

        float wInverse = 1f - warped;
        
        Vector3 coordsP01 = coordsAFrom * wInverse + coordsATo * warped;
        
        // With warped = 0.5 these nested lerps give 0.25·from + 0.5·control + 0.25·to.
        Vector3 aSide = coordsFrom * wInverse + coordsP01 * warped;
        Vector3 bSide = coordsP01  * wInverse + coordsTo  * warped;
        
        Vector3 coords =  aSide * wInverse + bSide * warped;
        
        return coords;
        
    }
    
    
    
    public override Quaternion VQuaternion(float t)
    {
        float warpLength = Mathf.Max(end - start, 0.0001f );
        float warped = timeWarp.Invoke(Mathf.Clamp((t - start) / warpLength, 0, 1));
       
        Quaternion newToQRot = (toCoords != null) ? toCoords.rotation * toRot : lastToRot;
        lastToRot = newToQRot;
        
 
        return Quaternion.Lerp(fromRot, newToQRot, warped);
    }
}

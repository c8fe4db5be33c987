/*
 * Collects a chain of parts from one terminating part up toward the body, draws a spline through
 * it and classifies where the limb sits relative to a spine. AnalyzeTerminatingPart fills
 * partChain and must run before GenerateSpline or ClassifyFromSpine, which both read the chain's
 * first and last entries. Classification sets three public enum fields plus the normalized
 * spinePosition.
 */
using UnityEngine;

using Telretor;

public class LimbChain : PartChain
{
    public int depth;
    
    public float spinePosition;
    
    public LimbSpinePosition limbSpinePosition;
    public LimbForwardPosition limbForwardPosition;
    public LimbSagitalPosition limbSagitalPosition;
    
    public LimbChain(BotControl botControl, GameObject splinePrefab, int depth) : base(botControl, splinePrefab)
    {
        this.depth = depth;
        SetColor(Color.yellow);        
    }
    
    public bool IsLimb()
    {
        // A single-part chain is not counted as a limb.
        return partChain.Count > 1;
    }
    
    public override void GenerateSpline()
    {
        CardinalHermiteSplineComponent spline = CreateSpline();
        
        for (int i = 0; i < partChain.Count; i++)
        {
            // Each part contributes its parent connector, so n parts give n + 1 control points
            // once the end point is added.
            Vector3 position = partChain[i].GetParentConnectorPosition();
            spline.spline.controlPoints.Add(position);
        }
        
        // Add the approximate end position of the final part as another control point.
        Vector3 endPartPosition = partChain[partChain.Count - 1].GetPartEndPosition();
        spline.spline.controlPoints.Add(endPartPosition);
    }
    
    public void AnalyzeTerminatingPart(AtomicPart part)
    {
        partChain.Add(part);
        
        AtomicPart tempPart = part.AtomicParent;
        AtomicPart rootPart = botControl.GetRootAtomicPart();
        
        // The walk stops at a null parent, an empty hub or the root, and none of these is added to
        // the chain.
        while (tempPart != null && !tempPart.IsEmptyHub() && tempPart != rootPart)
        {
            partChain.Add(tempPart);
            tempPart = tempPart.AtomicParent;
        }
        
        // The walk collected parts tip-first, so reversing puts the part nearest the body at index
        // 0, which ClassifyFromSpine reads as the limb root.
        ReverseChain();
    }
    
    private void ClassifySpinePosition(SpineChain spine, Vector3 rootConnectorPosition)
    {
        // Determine how far down the spine (on a normalized scale from 0 to 1) this limb is positioned.
        spinePosition = spine.FindApproximateNormalizedDistanceDownSpineToClosestPoint(rootConnectorPosition);
        
        // For example, 0.1 gives TOP, 0.5 MIDDLE and 0.85 BOTTOM.
        if (spinePosition < 0.2f)
        {
            limbSpinePosition = LimbSpinePosition.TOP;
        }
        else if (spinePosition > 0.8f)
        {
            limbSpinePosition = LimbSpinePosition.BOTTOM;
        }
        else
        {
            limbSpinePosition = LimbSpinePosition.MIDDLE;
        }
    }
    
    private void ClassifyForwardPosition(Vector3 relativeRootPositionNormalized, Vector3 forward)
    {
        // With a unit forward vector, a root pointing straight forward gives 1 (FRONT), and one at
        // 90 degrees gives 0 (MIDDLE).
        float forwardPosition = Vector3.Dot(relativeRootPositionNormalized, forward);
        
        if (forwardPosition > 0.3f)
        {
            limbForwardPosition = LimbForwardPosition.FRONT;
        }
        else if (forwardPosition < -0.3f)
        {
            limbForwardPosition = LimbForwardPosition.BACK;
        }
        else
        {
            limbForwardPosition = LimbForwardPosition.MIDDLE;
        }
    }
    
    private void ClassifyRightPosition(Vector3 relativeRootPositionNormalized, Vector3 right)
    {
        float rightPosition = Vector3.Dot(relativeRootPositionNormalized, right);
        
        // The side band (±0.2) is narrower than the forward band (±0.3).
        if (rightPosition > 0.2f)
        {
            limbSagitalPosition = LimbSagitalPosition.RIGHT;
        }
        else if (rightPosition < -0.2f)
        {
            limbSagitalPosition = LimbSagitalPosition.LEFT;
        }
        else
        {
            limbSagitalPosition = LimbSagitalPosition.MIDDLE;
        }
    }
    
    public void ClassifyFromSpine(SpineChain spine, Vector3 forward, Vector3 right)
    {
        Vector3 rootPosition = partChain[0].GetParentConnectorPosition();
        
        Vector3 relativePosition = spine.Center;
        
        // If the root coincides with the spine center, Unity's normalized returns a zero vector,
        // so both dot-product classifications fall to MIDDLE.
        Vector3 relativeRootPositionNormalized = (rootPosition - relativePosition).normalized;
        
        ClassifyForwardPosition(relativeRootPositionNormalized, forward);
        ClassifyRightPosition(relativeRootPositionNormalized, right);
        ClassifySpinePosition(spine, rootPosition);
        
        // Detect special case: If this is bottom-most limb positioned on the spine then this is actually a tail.
        if (limbSpinePosition == LimbSpinePosition.BOTTOM && limbSagitalPosition == LimbSagitalPosition.MIDDLE && spinePosition > 0.9f)
        {
            // For example, spinePosition 0.95 on the midline becomes TAIL, while 0.85 stays
            // BOTTOM.
            limbSpinePosition = LimbSpinePosition.TAIL;
        }
    }
}

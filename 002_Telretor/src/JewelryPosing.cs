/*
 * Finds the longest run of connected atomic parts on a bot and poses it by fitting the run to a
 * stored spline, either at once or by easing between two cached keyframes over several frames.
 * AnalyzePose builds the chain, orients it left to right and clears the cache, so it must run
 * before ApplyPose, which uses the chain directly; SavePose runs it on first use or when the bot
 * is dirty. Keyframes are cached by filename, and fromPose, toPose and bAnimateToPose carry an
 * animation from ApplyPose into Update. Posing steps run with the bot rotated to local space and
 * then restored.
 */
using UnityEngine;
using System.Collections.Generic;
using Telretor;
using TelretorData;

public class JewelryPosing : PosingInterface {
    /// <summary>
    /// Start and end of the running animation, set by ApplyPose and read each frame by Update.
    /// </summary>
    private JewelryCachedKeyframe fromPose;
    private JewelryCachedKeyframe toPose;

    private JewelryChain jewelryLoop;
    /// <summary>
    /// Keyed by pose filename; cleared on every AnalyzePose because keyframes describe the chain
    /// found then.
    /// </summary>
    private KeyframeCache<JewelryCachedKeyframe> keyframeCache = new KeyframeCache<JewelryCachedKeyframe>();

    public JewelryPosing(BotControl botControl, GameObject splinePrefab, bool animate, float animationTime) {
        bAnimateToPose = false;
        this.botControl = botControl;
        this.splinePrefab = splinePrefab;
        this.animate = animate;
        this.animateTime = animationTime;

        GameObject manager = GameObject.FindWithTag(Tags.MANAGERS);
        modelPersistence = manager.GetComponent<ModelPersistence>();
    }

    public override void Update() {
        if (bAnimateToPose) {
            bool bDone = false;
            accumulatedAnimationTime += Time.deltaTime;
            if (accumulatedAnimationTime >= animateTime)
                bDone = true;

            // Min holds t at 1 when a frame's deltaTime pushes the accumulated time past
            // animateTime.
            float t = Mathf.Min(1, Util.CubicEaseInOut(accumulatedAnimationTime, animateTime, 0, 1));
            PoseFromInterpolatedCachedKeyframes(fromPose, toPose, t);

            // Ensures all target transforms are set back
            if (bDone) {
                // Runs once at the end, since the flag is cleared right after, and saves the
                // finished structure.
                foreach (PartControl partControl in botControl.Parts) {
                    partControl.CleanTransforms();
                }

                this.bAnimateToPose = false;
                modelPersistence.SaveActiveStructure(false);
            }
        }
    }

    // Parses .tak file, and calculates keyframe
    // Restores Bot rotation to non-global orientation after calculating keyframe
    public override void ApplyPose(TelretorData.Pose pose, string filename) {
        // Offsets are refreshed so the captured keyframes match the chain's current part
        // positions.
        jewelryLoop.CalculateStartAndEndPartPositionOffset();
        JewelryPose desiredPose = new JewelryPose(pose);
        if (animate) {
            RotateBotControlToLocalSpace();
            fromPose = new JewelryCachedKeyframe(jewelryLoop);
            RestoreBotWorldOrientation();

            if (keyframeCache.Contains(filename)) {
                toPose = keyframeCache.Get(filename);
            } else {
                // Creating the target keyframe actually moves the parts, so the current pose is
                // snapshotted first.
                JewelryCachedKeyframe curPoseStore = new JewelryCachedKeyframe(jewelryLoop);
                toPose = CreateCachedKeyframe(desiredPose);
                // Puts the parts back so the animation starts from where the bot was, not from the
                // target.
                PoseFromCachedKeyframe(curPoseStore); // Resets the part back to initial position
                keyframeCache.Add(filename, toPose);
            }

            this.bAnimateToPose = true;
            accumulatedAnimationTime = 0;
        } else {
            ApplyPoseNoAnimation(desiredPose, filename);
            modelPersistence.SaveActiveStructure(false);
        }
    }

    /// <summary>
    /// On a cache miss the parts are left in the newly computed pose; on a hit they are posed from
    /// the stored keyframe.
    /// </summary>
    private void ApplyPoseNoAnimation(JewelryPose pose, string filename) {
        RotateBotControlToLocalSpace();
        JewelryCachedKeyframe cacheKeyframe;
        if (keyframeCache.Contains(filename)) {
            cacheKeyframe = keyframeCache.Get(filename);
            PoseFromCachedKeyframe(cacheKeyframe);
        } else {
            cacheKeyframe = CreateCachedKeyframe(pose);
            keyframeCache.Add(filename, cacheKeyframe);
        }
        RestoreBotWorldOrientation();
    }

    public JewelryCachedKeyframe CreateCachedKeyframe(JewelryPose pose) {
        RotateBotControlToLocalSpace();
        PoseJewelry(pose);
        JewelryCachedKeyframe cacheKeyframe = new JewelryCachedKeyframe(jewelryLoop);
        RestoreBotWorldOrientation();
        return cacheKeyframe;
    }

    // Sets the bot with the desired pose as if it is rotated towards global +z
    // Does not touch the bot's gameobject rotation
    // BotControl can handle the bot in any rotation state
    private void PoseJewelry(JewelryPose pose) {
        // Posing the chain can shift the root, so its position is recorded and restored at the
        // end.
        Vector3 initialRootPosition = rootPart.GetPosition();

        jewelryLoop.GenerateSpline();

        CardinalHermiteSpline desiredChainSpline = pose.JewelryChain.Spline;
        CardinalHermiteSpline curChainSpline = jewelryLoop.GetSpline();

        // Make sure the spline ends are near each other
        desiredChainSpline.Translate(curChainSpline.controlPoints[0] - desiredChainSpline.controlPoints[0]);

        // Both lengths are sampled with 25 segments; a current length of 10 and a desired length
        // of 5 give scale 2, stretching the desired spline to the chain's length.
        float scale = curChainSpline.GetSplineLength(25) / desiredChainSpline.GetSplineLength(25);
        desiredChainSpline.Scale(scale);
        jewelryLoop.AlignChainToSpline(desiredChainSpline, pose.JewelryChain.Orientations);

        rootPart.MoveWithAtomicChildrenToTarget(initialRootPosition);
    }

    /// <summary>
    /// An existing cache entry is kept, but a fresh snapshot is returned either way.
    /// </summary>
    public JewelryCachedKeyframe CacheKeyframe(string filename) {
        JewelryCachedKeyframe cacheKeyframe = new JewelryCachedKeyframe(jewelryLoop);
        if (!keyframeCache.Contains(filename)) {
            keyframeCache.Add(filename, cacheKeyframe);
        }

        return cacheKeyframe;
    }

    // Moves the parts in the chain without moving the part in gameworld space
    private void PoseFromCachedKeyframe(JewelryCachedKeyframe pose) {
        jewelryLoop.PoseFromKeyframe(pose.GetChain());
    }

    public void PoseFromInterpolatedCachedKeyframes(JewelryCachedKeyframe fromKeyframe, JewelryCachedKeyframe toKeyframe, float t) {
        RotateBotControlToLocalSpace();
        jewelryLoop.InterpolatePoseFromKeyframe(fromKeyframe.GetChain(), toKeyframe.GetChain(), t);
        RestoreBotWorldOrientation();
    }

    // Stores the pose as a .tak file
    public override void SavePose(string filename) {
        // Re-analysis rebuilds the chain and empties the keyframe cache before the pose is
        // captured.
        if (botControl.IsDirtyForPosing() || firstAnalyze) {
            AnalyzePose();
            botControl.SetIsDirtyForPosing(false);
        }

        RotateBotControlToLocalSpace();

        jewelryLoop.GenerateSpline();
        // The spline was just regenerated so the pose reflects the chain as it now stands.
        JewelryPose pose = new JewelryPose(jewelryLoop); // Store bot locally to jewelry chain
        this.CacheKeyframe(filename);

        // Store as .tak file
        ProtoLoader.saveObjectToPath(filename, pose.GetAsProtoBufObjects());

        RestoreBotWorldOrientation();
    }

    public override void Remove(string filename) {
        keyframeCache.Remove(filename);
    }

    public override bool AnalyzePose() {
        firstAnalyze = false;
        Reset();

        RotateBotControlToLocalSpace();

        rootPart = botControl.GetRootAtomicPart();

        // Splits the parts into leaf parts and all other parts to traverse
        List<AtomicPart> atomicParts = botControl.AtomicParts;
        List<AtomicPart> terminatingParts = new List<AtomicPart>();
        SortParts(atomicParts, terminatingParts);
        // With no terminating part, the walk starts from the root part.
        if (terminatingParts.Count == 0) {
            terminatingParts.Add(rootPart);
        }

        // Stays null when no chain length exceeds 0, since the comparison is strict; on equal
        // lengths the first chain found wins.
        jewelryLoop = FindLongestChain(terminatingParts);

        if (jewelryLoop != null) {
            jewelryLoop.ForceChainLeftToRight();
            jewelryLoop.GenerateSpline();
        }

        RestoreBotWorldOrientation();

        return true;
    }

    private void SortParts(List<AtomicPart> allParts, List<AtomicPart> terminatingParts) {
        for (int i = 0; i < allParts.Count; i++) {
            AtomicPart part = allParts[i];
            if (part.IsTerminatingPart()) {
                terminatingParts.Add(part);
            }
        }
    }

    private JewelryChain FindLongestChain(List<AtomicPart> terminatingParts) {
        JewelryChain longestChain = null;
        float longestLength = 0.0f;
        for (int i = 0; i < terminatingParts.Count; i++) {
            AtomicPart part = terminatingParts[i];
            JewelryChain chain = GetChainForTerminatingPart(part);
            chain.CalculateStartAndEndPartPositionOffset();

            float chainLength = chain.ChainLength;
            if (chainLength > longestLength) {
                longestLength = chainLength;
                longestChain = chain;
            }
        }

        return longestChain;
    }

    /// <summary>
    /// Walks outward from a terminating part: first its parent, then each time the part on the
    /// opposite connector from the one just left. For A(terminating)-B-C(terminating) the chain
    /// becomes A, B, C and stops at C.
    /// </summary>
    private JewelryChain GetChainForTerminatingPart(AtomicPart terminatingPart) {
        JewelryChain chain = new JewelryChain(botControl, splinePrefab);

        chain.AddToEnd(terminatingPart);

        AtomicPart prevPart = terminatingPart.AtomicParent;
        AtomicPart currentPart = terminatingPart;
        while (prevPart != null) {
            chain.AddToEnd(prevPart);
            // Reaching another terminating part ends the chain there.
            if (prevPart.IsTerminatingPart()) {
                prevPart = null;
                break;
            }

            AtomicPart nextPart = prevPart.GetOppositeConnectorPart(currentPart);
            currentPart = prevPart;
            prevPart = nextPart;
        }

        return chain;
    }

    /// <summary>
    /// Stops any running animation so Update does not interpolate stale keyframes.
    /// </summary>
    private void Reset() {
        keyframeCache.Clear();

        bAnimateToPose = false;
        accumulatedAnimationTime = 0;
    }
}

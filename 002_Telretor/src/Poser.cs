/*
 * Lets the user pose a jointed part model by dragging a part and by turning it with a rotation
 * gizmo. ActivatePose picks the touched part, builds a drag plane and walks the connection graph
 * to record where this part meets its parent. While posing, Update runs chain IK toward the drag
 * target, Pose moves that target on each drag and pops or detaches the part when the finger pulls
 * far enough away on screen. Posers coordinate through their PartControl neighbours, through
 * posing/isMovable flags that pin and free the chain above a posed part, and through events so
 * that opening a gizmo on one part closes gizmos on the others. DeactivatePose and EndGizmo save
 * the structure only when the part really moved.
 */
using UnityEngine;
using System;
using Telretor;
using TelretorData.Serialization.Protobuf;

public class Poser : MonoBehaviour, IGizmoContainer {

    [HideInInspector]
    public PartControl partControl;
    /// <summary>
    /// The part that was hit when the drag began; Update, Pose and DeactivatePose do nothing useful
    /// until it is set.
    /// </summary>
    private PartControl pickedPart;
    /// <summary>
    /// World offset from the drag-plane point to the picked part's position, computed once in
    /// SetupDataFromPickedPart.
    /// </summary>
    private Vector3 poseOffset;
    /// <summary>
    /// Offset from the picked part's centre to the grabbed point, in the picked part's local space,
    /// so it follows the part as it rotates.
    /// </summary>
    private Vector3 localPoseOffset;
    /// <summary>
    /// Plane the finger drag is mapped onto; its normal comes from the IK base part or falls back
    /// to -Vector3.forward.
    /// </summary>
    private Plane posePlane;
    /// <summary>
    /// Neighbour on the parent side of this part, found by StartCheckTargetDist or CheckTargetDist
    /// when called with initial set.
    /// </summary>
    public PartControl lowerPart;
    /// <summary>
    /// Local point where this part meets lowerPart; joint positions are already local, socket
    /// positions are converted from world space.
    /// </summary>
    public Vector3 localLowerConnectionPosition;
    public Vector3 lowerConnectionPosition;
    public Vector3 localConnectionVector;
    public Vector3 connectionVector;
    public Vector3 localLowerConnectionVector;
    public Vector3 lowerConnectionVector;
    public Vector3 polyEdgeVector;
    /// <summary>
    /// World point the gizmo rotates around, cached by FindParentConnectionPosition before each
    /// gizmo touch and move.
    /// </summary>
    private Vector3 parentConnectionPosition;

    [HideInInspector]
    public Axis poseAxis;
    /// <summary>
    /// IK end target: the plane point shifted by the grab offset.
    /// </summary>
    private Vector3 poseTarget;
    /// <summary>
    /// The raw plane point under the finger; Update drives the grabbed point toward this, not
    /// toward poseTarget.
    /// </summary>
    private Vector3 realPoseTarget;
    public Vector3 localEndPoint;
    public Vector3 endPoint;

    public bool posing = false;
    /// <summary>
    /// Both limits are passed straight to IK.ChainIK each frame while posing.
    /// </summary>
    int ikIterations = 3;
    int ikMaxSteps = 14;
    /// <summary>
    /// Cleared by CheckTargetDist on parts at a branch or the root, and by PinUpper on the first
    /// posing ancestor; Update only runs IK when it is set.
    /// </summary>
    public bool isMovable = true;

    [HideInInspector]
    public bool targetedEndEffector = false;
    public float iterationTime;
    public float rotateTime;
    public bool isParented = false;
    public bool isParent = false;

    [HideInInspector]
    public Quaternion ikRotation;

    [HideInInspector]
    public Vector3 ikPosition;

    [HideInInspector]
    public Vector3 localScale = Vector3.one;

    [HideInInspector]
    public Vector3 rootRelativePosition;

    [HideInInspector]
    public Quaternion rootRelativeRotation;

    [HideInInspector]
    public PartFrameInfo savedFrameInfo;

    /// <summary>
    /// Distance tolerance handed to IK.ChainIK for reaching the target.
    /// </summary>
    private float ikTargetThreshold = 0.15f;

    /// <summary>
    /// Pop and detach limits are fractions of Screen.width, compared in Pose against how much
    /// farther the finger is from the parent connection than the grabbed point is.
    /// </summary>
    private float popDistance = 0.13f;
    /// <summary>
    /// World distance the part (with children) moves away from its parent connection while popped.
    /// </summary>
    private float popDisplacement = 0.15f;
    private bool popped = false;
    /// <summary>
    /// Displacement applied by the current pop, kept in the picked part's local space so Unpop can
    /// reverse it after the part turns.
    /// </summary>
    private Vector3 popVector;
    private float detachDistance = 0.19f;

    private Vector3 poseStartPosition;
    private Quaternion poseStartRotation;
    /// <summary>
    /// Movement above this, or any rotation change, makes DeactivatePose and EndGizmo save the
    /// structure.
    /// </summary>
    private float positionSaveThreshold = 0.001f;
    /// <summary>
    /// Quaternion.Dot of unit rotations reaches 1 only when they are identical, so with a threshold
    /// of 1 any measurable rotation counts as a change.
    /// </summary>
    private float rotationSaveThreshold = 1f;

    /// <summary>
    /// Rotation limit curve for this part, set in Init from the part's socket type and used by
    /// MoveGizmo through SplineLimit.LimitRotation.
    /// </summary>
    private AnimationCurve splineConstraint;
    public AnimationCurve SplineConstraint {
        get {return splineConstraint;}
    }

    [HideInInspector]
    private RotationGizmo gizmo;
    /// <summary>
    /// Set when the last gizmo move turned the part on an accessory connector; EndGizmo then snaps
    /// the part back into alignment and clears it.
    /// </summary>
    private bool gizmoOnAccessory = false;

    /// <summary>
    /// A one-frame close request: Update closes the gizmo if the camera is still, then resets the
    /// flag either way.
    /// </summary>
    public bool closeGizmo;

    private GameObject contextSphere;
    /// <summary>
    /// Seconds the context sphere stays open before Update removes it.
    /// </summary>
    private float contextSphereTime = 3f;
    private float contextSphereTimer;

    public bool painted;

    /// <summary>
    /// Lets other code call Init before Start without Start running it twice.
    /// </summary>
    private bool hasInit = false;

    private ModelPersistence modelPersistence;
    private GUIAudio guiAudio;
    private Camera editorCamera;
    private StateControl appState;

    private bool isCameraMoving = false;
    private bool userIsPosing = false;

    /// <summary>
    /// This part's own connector toward its parent, chosen from joints or sockets by
    /// StartCheckTargetDist; LowerConnectionPos and MoveGizmo prefer it to the cached vectors.
    /// </summary>
    private Connector lowerConnector;

    /// <summary>
    /// The manager and audio lookups are optional and leave their fields null when absent, but a
    /// camera tagged MAIN_CAMERA must exist because its Camera component is used without a check.
    /// </summary>
    public void Start () {
        if(!hasInit) {
            Init();
        }
        GameObject manager = GameObject.FindWithTag(Tags.MANAGERS);
        if(manager != null) {
            modelPersistence = manager.GetComponent<ModelPersistence>();
            appState = manager.GetComponent<StateControl>();
        }

        GameObject audioObject = GameObject.FindWithTag(Tags.AUDIO);
        if(audioObject != null) {
            guiAudio = audioObject.GetComponent<GUIAudio>();
        }

        GameObject camera = GameObject.FindWithTag(Tags.MAIN_CAMERA);
        editorCamera = camera.GetComponent<Camera>();

        // These listeners feed the camera-moving and user-posing flags that Update uses to close
        // the gizmo and context sphere.
        EventMessenger.AddListener<GizmoOpenedOnPartEvent>(OnGizmoOpened);
        EventMessenger.AddListener<MovingCameraEvent>(OnMovingCameraEvent);
        EventMessenger.AddListener<PosingEvent>(OnPosingStatusChanged);
    }

    public void OnPosingStatusChanged(PosingEvent eventInfo) {
        userIsPosing = eventInfo.isPosing;
    }

    public void OnMovingCameraEvent(MovingCameraEvent eventInfo) {
        isCameraMoving = eventInfo.isMoving;
    }

    /// <summary>
    /// Finds the PartControl on this object and loads the default rotation limit for its socket
    /// type; Start calls it only if hasInit is still false.
    /// </summary>
    public void Init () {
        partControl = GetComponent<PartControl>();
        if(partControl == null) {
            Debug.Log("PartControl not found on "
                + "gameObject with Poser component."
            );
        }
        splineConstraint = SplineLimit.GetDefaultSpline(partControl.socketType);
        hasInit = true;
    }

    /// <summary>
    /// The connection points and vectors are rebuilt from their local forms every frame, so they
    /// follow the part and its lower neighbour as they move.
    /// </summary>
    public void Update () {
        ikRotation = transform.rotation;
        ikPosition = transform.position;
        lowerConnectionPosition
            = transform.TransformPoint(localLowerConnectionPosition);
        if(lowerPart != null) {
            lowerConnectionVector
                = lowerPart.transform.TransformDirection(
                    localLowerConnectionVector
                  );
            connectionVector
                = transform.TransformDirection(localConnectionVector);
        }

        endPoint = transform.TransformPoint(localEndPoint);
        // IK runs only during a drag, while this part is movable and a part was picked; the
        // effector is the grabbed point, rebuilt each frame from localPoseOffset.
        if(posing && isMovable && partControl != null && pickedPart != null) {
            IK.ChainIK(
                realPoseTarget,
                ikTargetThreshold,
                pickedPart
                  .transform
                  .TransformPoint(localPoseOffset),
                pickedPart,
                ikIterations,
                ikMaxSteps
              );
            if(partControl.children.Count > 0) {
                isParent = true;
                isParent = false;
            }
        }
        // The gizmo follows this part, then closes while the user drags, outside edit and
        // animation modes, or on a close request made while the camera is still.
        if(gizmo != null) {
            gizmo.transform.position = transform.position;
            if(userIsPosing
                || (appState != null &&
                    appState.mode != Modes.EDIT_MODE &&
                    appState.mode != Modes.ANIM_MODE)
                || (closeGizmo && !isCameraMoving)
              ) {
                CloseGizmo();
            }
            closeGizmo = false;
        }
        // The context sphere times out after contextSphereTime seconds and also closes on camera
        // movement, dragging or a mode change, removing the highlight as it goes.
        if(contextSphere != null && partControl != null) {
            contextSphereTimer += Time.deltaTime;
            if(contextSphereTimer >= contextSphereTime
                || isCameraMoving
                || userIsPosing
                || (appState != null && appState.mode != Modes.EDIT_MODE
                    && appState.mode != Modes.ANIM_MODE)
              ) {
                contextSphere
                  .GetComponent<ContextSphere>()
                  .DestroySphere();
                partControl.UnHighlight(false);
                contextSphere = null;
            }
        }
    }

    /// <summary>
    /// Every Poser listens for this event, so opening a gizmo on one part closes the gizmos on all
    /// others; the sender ignores its own event.
    /// </summary>
    public void OnGizmoOpened(GizmoOpenedOnPartEvent eventInfo){
        if(eventInfo.part != partControl) {
            CloseGizmo();
        }
    }

    /// <summary>
    /// Entry point of the connection walk: asks each neighbour to continue the walk away from this
    /// part, and when initial is set records the connection to the parent as the lower connection.
    /// Joints are searched first; finding the parent stops the search, so socket neighbours are
    /// visited only when no joint leads to the parent.
    /// </summary>
    public void StartCheckTargetDist(Vector3 target, bool initial) {
        bool found = false;

        for(int i = 0; i < partControl.JointConnections.Length; i++) {
            if(partControl.JointConnections[i] == null) {
                continue;
            }
            PartControl part = partControl.JointConnections[i];
            if(part != null) {
                part.poser.CheckTargetDist(target, partControl, initial);
            }
            if(initial && part == partControl.ParentPart
                && partControl.ParentPart != null
              ) {
                lowerPart = part;
                // Joint positions are stored in local space, so they can be used directly.
                localLowerConnectionPosition
                    = partControl.JointPositions[i];
                // The lower vector comes from the parent's matching socket, since a joint on this
                // part plugs into a socket on the parent.
                localLowerConnectionVector
                    = lowerPart.SocketDirections[
                        Util.GetSocketIndex(lowerPart, partControl)
                      ];
                localConnectionVector
                    = partControl.JointDirections[i];
                lowerConnectionPosition
                    = transform.TransformPoint(
                        localLowerConnectionPosition
                      );
                found = true;
                lowerConnector
                    = partControl.ConnectorsOfType<Telretor.Joint>()[i];
                break;
            }
        }
        if(!found) {
            for(int i = 0; i < partControl.SocketConnections.Length; i++) {
                if(partControl.SocketConnections[i] != null) {
                    partControl
                        .SocketConnections[i]
                        .poser
                        .CheckTargetDist(target, partControl, initial);
                }
                if(initial && partControl.SocketConnections[i]
                    == partControl.ParentPart && partControl.ParentPart != null
                  ) {
                    lowerPart = partControl.SocketConnections[i];
                    // Sockets are Transforms, so their world position is converted into this
                    // part's local space to match the joint case.
                    localLowerConnectionPosition
                        = transform.InverseTransformPoint(
                            partControl.Sockets[i].position
                          );
                    // Mirror of the joint case: this part's socket pairs with a joint on the
                    // parent, so the lower vector comes from that joint.
                    localLowerConnectionVector
                        = lowerPart.JointDirections[
                            Util.GetJointIndex(lowerPart, partControl)
                          ];
                    localConnectionVector
                        = partControl.SocketDirections[i];
                    lowerConnectionPosition
                        = transform.TransformPoint(
                            localLowerConnectionPosition
                          );
                    lowerConnector
                        = partControl.ConnectorsOfType<Telretor.Socket>()[i];
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Continues the walk away from upper, the part that made the call; skipping upper keeps the
    /// recursion from bouncing back. A part with no parent or more than one child stops the walk
    /// and becomes immovable, so IK chains end at the root or at a branch. With initial set, each
    /// visited neighbour is recorded as lowerPart in turn, so the last one visited is kept.
    /// </summary>
    public void CheckTargetDist(
        Vector3 target,
        PartControl upper,
        bool initial
      ) {
        if(partControl.ParentPart == null
            || partControl.children.Count > 1) {
            isMovable = false;
        } else {
            for(int i = 0; i < partControl.JointConnections.Length; i++) {
                if(partControl.JointConnections[i] == null) {
                    continue;
                }
                PartControl part = partControl.JointConnections[i];
                if(part != null && upper != part) {
                    part.poser.CheckTargetDist(target, partControl, initial);
                    if(initial) {
                        lowerPart = part;
                        localLowerConnectionPosition
                            = partControl.JointPositions[i];
                        localLowerConnectionVector
                            = lowerPart.SocketDirections[
                                Util.GetSocketIndex(lowerPart, partControl)
                              ];
                        localConnectionVector
                            = partControl.JointDirections[i];
                        lowerConnectionPosition
                            = transform.TransformPoint(
                                localLowerConnectionPosition
                              );
                    }
                }
            }
            for(int i = 0; i < partControl.SocketConnections.Length; i++) {
                if(partControl.SocketConnections[i] != null
                    && upper != partControl.SocketConnections[i]) {
                    partControl.SocketConnections[i]
                     .poser
                     .CheckTargetDist(target, partControl, initial);
                    if(initial) {
                        lowerPart = partControl.SocketConnections[i];
                        localLowerConnectionPosition
                            = transform.InverseTransformPoint(
                                partControl.Sockets[i].position
                              );
                        localLowerConnectionVector
                            = lowerPart.JointDirections[
                                Util.GetJointIndex(lowerPart, partControl)
                              ];
                        localConnectionVector
                            = partControl.SocketDirections[i];
                        lowerConnectionPosition
                            = transform.TransformPoint(
                                localLowerConnectionPosition
                              );
                    }
                }
            }
        }
    }

    public int ParentChildren() {
        return 1;
    }

    public void UnParentChildren(Transform parent, bool stopAtPosing) {
    }

    public void UnParentChildren(Transform parent) {
        UnParentChildren(parent, false);
    }

    /// <summary>
    /// Walks up the parent chain while each part is movable and finds the first ancestor that is
    /// itself posing; that ancestor is unparented and marked immovable so it holds still during
    /// this drag. FreeNextPosing undoes this.
    /// </summary>
    public void PinUpper() {
        Poser parent = this;
        while(parent.isMovable && parent.partControl.ParentPart != null) {
            parent = parent.partControl.ParentPart.poser;
            if(parent.posing) {
                parent.UnParentChildren(parent.transform.parent);
                parent.isMovable = false;
                break;
            }
        }
    }

    /// <summary>
    /// Depth-first search of all descendants; true as soon as any of them is being posed.
    /// </summary>
    public bool PosingLower() {
        foreach(PartControl part in partControl.children) {
            if(part.poser.posing) {
                return true;
            } else {
                if(part.poser.PosingLower()) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Walks all the way to the root and makes the first posing ancestor movable again, reversing
    /// PinUpper when a drag ends.
    /// </summary>
    public void FreeNextPosing() {
        Poser parent = this;
        while(parent.partControl.ParentPart != null) {
            parent = parent.partControl.ParentPart.poser;
            if(parent.posing) {
                parent.isMovable = true;
                parent.ParentChildren();
                break;
            }
        }
    }

    /// <summary>
    /// Climbs from this part while the current part has a parent and fewer than two children, so
    /// the result is the root or the first branching part. Example: in a chain root, A, B where A
    /// has two children, calling this on B returns A.
    /// </summary>
    public PartControl GetIKBasePart() {
        PartControl result = partControl;
        while(result.ParentPart != null && result.children.Count < 2) {
            result = result.ParentPart;
        }
        return result;
    }

    /// <summary>
    /// Reads the pickedPart field, not the part argument, so callers assign pickedPart first.
    /// Trace: with plane point P and picked centre C, poseOffset is C - P and poseTarget ends up
    /// equal to C, so localEndPoint comes out as the picked part's local origin.
    /// </summary>
    private void SetupDataFromPickedPart(PartControl part,
            Vector3 planeNormal,
            Vector3 pickedPosition,
            Vector3 startPosition
        ) {
        posePlane = new Plane(planeNormal, pickedPosition);
        poseTarget = Util.GetPointInPlane(posePlane, startPosition);
        poseOffset = pickedPart.transform.position - poseTarget;
        localPoseOffset
            = pickedPart.transform.InverseTransformDirection(-poseOffset);
        realPoseTarget = poseTarget;
        poseTarget = poseTarget + poseOffset;
        localEndPoint = pickedPart.transform.InverseTransformPoint(poseTarget);
        // FindClosestLocalAxis returns one of this transform's exact axis directions, so WhichAxis
        // always finds a match for it.
        Vector3 localAxis = FindClosestLocalAxis(-Vector3.forward);
        poseAxis = WhichAxis(localAxis);
    }

    /// <summary>
    /// Sets up a drag on a given part without a touch, using the part's own position both as the
    /// plane point and as the start point.
    /// </summary>
    public void SetPickedPart(PartControl part) {
        Vector3 planeNormal = Util.GetPartNormal(GetIKBasePart());
        if(planeNormal == Vector3.zero) {
            Debug.Log("Normal not found");

            planeNormal = -Vector3.forward;
        }
        pickedPart = part;
        Vector3 obPosition = part.transform.position;
        SetupDataFromPickedPart(part, planeNormal, obPosition, obPosition);
    }

    /// <summary>
    /// Starts a drag from a touch: skips non-interactive and blueprint parts, picks the hit part
    /// along a 1000-unit ray from the finger's start position, and walks the connection graph to
    /// find the lower connection. posing is set even when the ray hits nothing, but Update, Pose
    /// and DeactivatePose stay inactive without a picked part.
    /// </summary>
    public void ActivatePose(Finger finger) {

        if(partControl.nonInteractive || partControl.blueprint) {
            return;
        }

        partControl.Highlight();

        Vector3 fingerPoint = finger.startPosition;
        Vector3 planeNormal = Util.GetPartNormal(GetIKBasePart());
        if(planeNormal == Vector3.zero) {
            Debug.Log("Normal not found");

            planeNormal = -Vector3.forward;
        }
        Ray ray = editorCamera.ScreenPointToRay(fingerPoint);

        PartControl.PickInfo info = partControl.Pick(ray, 1000f);
        pickedPart = info.pickedPart;

        if(pickedPart != null) {
            SetupDataFromPickedPart(
                pickedPart,
                planeNormal,
                info.pickLocation,
                fingerPoint
              );
        }

        posing = true;

        // Either branch pins the nearest posing ancestor; a part with children stays immovable
        // when one of its descendants is already posing.
        if(partControl.children.Count > 0) {
            StartCheckTargetDist(poseTarget, true);
            isMovable = true;
            PinUpper();
            if(PosingLower()) {
                isMovable = false;
            } else {
                ParentChildren();
                isMovable = true;
            }
        } else {
            StartCheckTargetDist(poseTarget, true);
            PinUpper();
            isMovable = true;
        }
        // These starting values are compared in DeactivatePose to decide whether to save, and the
        // saved bot transforms are restored by Pose if the part detaches.
        poseStartPosition = transform.localPosition;
        poseStartRotation = transform.localRotation;

        partControl.botControl.SaveTransforms();
    }

    public void DeactivatePose() {
        DeactivatePose(true, true, false);
    }

    public void DeactivatePose(bool unpin) {
        DeactivatePose(unpin, true, false);
    }

    /// <summary>
    /// Ends a drag: undoes any pop, re-enables movement, frees the chain above when unpin is set,
    /// and opens the context sphere unless a gizmo is open or the part was detached. A painted part
    /// is not saved, and painted is cleared so that only one release is skipped.
    /// </summary>
    public void DeactivatePose(bool unpin, bool save, bool detached) {
        if(partControl == null || pickedPart == null) {
            return;
        }

        if(partControl.nonInteractive || partControl.blueprint) {
            return;
        }

        posing = false;

        Unpop();
        UnParentChildren(transform.parent, true);
        if(isMovable) {
            if(unpin) {
                FreeNextPosing();
            }
        } else {
            isMovable = true;
        }
        if(gizmo == null && !detached) {
            OpenContextSphere();
        }

        if(detached) {
            partControl.UnHighlight(false);
        }

        if(save && !painted && modelPersistence != null) {
            if(Vector3.Distance(
                    poseStartPosition,
                    pickedPart.transform.localPosition
                ) > positionSaveThreshold
                || Quaternion.Dot(
                    poseStartRotation,
                    pickedPart.transform.localRotation
                ) < rotationSaveThreshold
              ) {
                modelPersistence.SaveActiveStructure(false);
                poseStartPosition = transform.localPosition;
                poseStartRotation = transform.localRotation;
            }
        }
        painted = false;
    }

    /// <summary>
    /// Prefers the live connector position and falls back to the cached point when there is no
    /// lower connector.
    /// </summary>
    private Vector3 LowerConnectionPos {
        get {
            if(lowerConnector == null) {
                return lowerConnectionPosition;
            } else {
                return lowerConnector.WorldPosition;
            }
        }
    }

    /// <summary>
    /// Moves the drag target for a new finger position and returns false when the part was detached
    /// or there is nothing to pose. Pop and detach are checked only when no descendant is being
    /// posed.
    /// </summary>
    public bool Pose(Vector2 target) {

        if(partControl == null || pickedPart == null) {
            return false;
        }

        if(partControl.nonInteractive || partControl.blueprint) {
            return false;
        }

        poseTarget = Util.GetPointInPlane(posePlane, target);
        realPoseTarget = poseTarget;
        poseTarget = poseTarget + pickedPart.transform.TransformDirection(
                localPoseOffset
            );

        localEndPoint = pickedPart.transform.InverseTransformPoint(poseTarget);
        if(!PosingLower()) {
            Vector3 projLowerConnectionPosition = LowerConnectionPos;
            Vector3 projPickedPosition = pickedPart.transform.position;
            // While popped, both points are pulled back by the pop displacement, so the screen
            // distances are measured as if the part were still seated.
            if(popped) {
                projLowerConnectionPosition
                    -= (pickedPart.transform.position
                        - LowerConnectionPos).normalized
                       * popDisplacement;
                projPickedPosition
                    -= (pickedPart.transform.position - LowerConnectionPos)
                        .normalized
                       * popDisplacement;
            }

            Vector2 lowerConnectionScreenPosition
                = editorCamera.WorldToScreenPoint(projLowerConnectionPosition);
            Vector2 targetScreenPosition
                = editorCamera.WorldToScreenPoint(realPoseTarget);
            Vector2 pickedScreenPosition
                = editorCamera.WorldToScreenPoint(
                    projPickedPosition + pickedPart.transform.TransformDirection(
                        localPoseOffset
                    )
                  );

            float distance = Vector2.Distance(
                pickedScreenPosition,
                lowerConnectionScreenPosition
              );
            // How much farther the finger is from the parent connection than the grabbed point is,
            // in pixels. Example: on a 1000-pixel-wide screen with the grabbed point 200 px and
            // the finger 350 px from the connection, the result is 150 px, a ratio of 0.15: above
            // popDistance, so the part pops, but below detachDistance.
            float simTargetToCenterDist = Vector2.Distance(
                    targetScreenPosition,
                    lowerConnectionScreenPosition
             ) - distance;
             
            if(simTargetToCenterDist / Screen.width > popDistance) {
                if(!popped) {
                    popped = true;
                    // The pop direction points from the parent connection toward the picked part,
                    // and is then kept in local space for Unpop.
                    popVector
                        = (pickedPart.transform.position - LowerConnectionPos)
                          .normalized
                          * popDisplacement;
                    Pop(popVector);
                    popVector = pickedPart
                        .transform
                        .InverseTransformDirection(popVector);
                }
                // Draws a line between the live connector and its unpopped position to show the
                // gap.
                partControl.gizmo.SetConnectorLine(
                    LowerConnectionPos,
                    projLowerConnectionPosition
                  );
            } else {
                Unpop();
            }

            // Example: at 400 px from the connection against 200 px for the grabbed point on a
            // 1000-pixel screen, the ratio is 0.2, above 0.19, so the part detaches, the
            // transforms saved in ActivatePose are restored and the structure is saved.
            if(simTargetToCenterDist / Screen.width > detachDistance) {
                partControl.Detach(target);
                if(guiAudio != null) {
                    guiAudio.Play("object_loose");
                }
                partControl.botControl.RestoreTransforms();

                if(modelPersistence != null) {
                    modelPersistence.SaveActiveStructure(false);
                }

                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Moves this part and its children by the displacement.
    /// </summary>
    public void Pop(Vector3 displacement) {
        partControl.MoveWithChildren(displacement, false);
    }

    /// <summary>
    /// Records the picked part's position relative to the bot's root and its rotation. Only leaf
    /// parts are targeted; any other part passes the call down to its children.
    /// </summary>
    public void TargetEndEffectors() {

        rootRelativePosition = pickedPart.transform.position
            - partControl.botControl.RootPart.GetTransform().position;
        rootRelativeRotation = pickedPart.transform.rotation;

        if(partControl.children.Count == 0) {
            targetedEndEffector = true;
            StartCheckTargetDist(poseTarget, true);

            // The ray starts two lengths beyond the part on the far side from its lower connection
            // and points back at it, so it hits the part's own collider at its outer tip. Example:
            // lower connection at the origin, part at (0,1,0): the ray starts at (0,3,0) and
            // points down.
            Vector3 pickedForward = pickedPart.transform.position
                - LowerConnectionPos;
            Ray ray = new Ray(
                pickedPart.transform.position + 2 * pickedForward,
                -pickedForward
              );

            RaycastHit hit = new RaycastHit();
            GetComponent<Collider>().Raycast(ray, out hit, 100f);
            poseTarget = hit.point;
            localEndPoint = pickedPart.transform.InverseTransformPoint(
                poseTarget
              );
        } else {
            foreach(PartControl part in partControl.children) {
                part.poser.TargetEndEffectors();
            }
        }
    }

    /// <summary>
    /// Clears the targeted flag on this part and all of its descendants.
    /// </summary>
    public void UnTargetEndEffectors() {
        targetedEndEffector = false;
        foreach(PartControl part in partControl.children) {
            part.poser.UnTargetEndEffectors();
        }
    }

    public void Tap() {
        OpenGizmo();
    }

    public void OpenGizmoAxis(Vector3 axis) {
        OpenGizmo();
        gizmo.GetComponent<RotationGizmo>().SetAxis(axis);
    }

    /// <summary>
    /// Opens only for a part that is not floating and has no open gizmo, and only while the app
    /// state is known and not in animation mode. A ContextWheel is added once and kept, and the
    /// event closes gizmos on other parts.
    /// </summary>
    public void OpenGizmo() {
        if(!partControl.Floating && gizmo == null &&
            appState != null && appState.mode != Modes.ANIM_MODE
          ) {
            GameObject gizmoPrefab
                = (GameObject)Instantiate(
                    Resources.Load("Prefabs/Posing/TorusGizmo")
                  );
            gizmo = gizmoPrefab.GetComponent<RotationGizmo>();
            gizmo.Setup(
                transform,
                partControl.botControl.GetTransform(),
                partControl.PartBounds.size
              );
            ContextWheel contextWheel = GetComponent<ContextWheel>();
            if(contextWheel == null) {
                contextWheel = gameObject.AddComponent<ContextWheel>();
                contextWheel.target = gameObject;
                contextWheel.poser = this;
            }
            partControl.Highlight();
            EventMessenger.SendEvent(
                new GizmoOpenedOnPartEvent(){part = partControl}
              );
        }
    }

    /// <summary>
    /// The gizmo field is cleared before EndGizmo runs, so EndGizmo still saves the change and
    /// realigns an accessory connection.
    /// </summary>
    public void CloseGizmo() {

        if(gizmo == null) {
            return;
        }

        gizmo.DestroyGizmo();
        gizmo = null;
        EndGizmo();
        partControl.UnHighlight(false);
    }

    /// <summary>
    /// Not opened twice, nor in animation mode; it is parented to this part so it moves with it,
    /// and its timer restarts.
    /// </summary>
    public void OpenContextSphere() {

        if(contextSphere != null || (appState != null
            && appState.mode == Modes.ANIM_MODE)) {
            return;
        }
        partControl.CleanTransforms();
        contextSphere = (GameObject) Instantiate(
            Resources.Load("Poser/ContextSphere")
          );

        contextSphere.transform.position = transform.position;
        contextSphere.GetComponent<ContextSphere>().poser = this;
        contextSphere.transform.SetParent(transform);
        contextSphereTimer = 0f;
        partControl.Highlight();
    }

    /// <summary>
    /// True only when an open gizmo takes the touch; the pivot and starting pose are then captured
    /// for this gizmo drag, and the context wheel is removed.
    /// </summary>
    public bool TouchGizmo(Finger finger) {
        if(gizmo == null) {
            return false;
        }

        if(!gizmo.Touch(finger)) {
            return false;
        }

        FindParentConnectionPosition();

        ContextWheel contextWheel = GetComponent<ContextWheel>();
        if(contextWheel != null) {
            contextWheel.Destroy();
        }
        if(pickedPart != null) {
            poseStartPosition = pickedPart.transform.localPosition;
            poseStartRotation = pickedPart.transform.localRotation;
        }

        return true;
    }

    /// <summary>
    /// Applies the gizmo's rotation for this move. A non-root part turns about its parent
    /// connection; when its lower connector links to a non-accessory part, the rotation is first
    /// limited by a spline curve. A joint connector uses this part's curve, with the rotation
    /// inverted on the way in and back out, and a socket connector uses the curve of the part on
    /// the other side. The root turns about the picked part's position.
    /// </summary>
    public void MoveGizmo(Finger finger) {
        FindParentConnectionPosition();
        PlacementControl.SetControlsActive(false);
        Quaternion rotation = gizmo.Move(finger);
        float angle = 0;
        Vector3 axis = Vector3.zero;
        rotation.ToAngleAxis(out angle, out axis);

        if(angle != 0) {
            Vector3 lowerAxis = Vector3.zero;
            if(!partControl.IsRoot) {
                if(lowerConnector != null && lowerConnector.IsConnected) {
                    if(lowerConnector.IsAccessoryConnector) {
                        gizmoOnAccessory = true;
                    } else {
                        gizmoOnAccessory = false;
                        Telretor.Connector lowerToUpperConnector
                            = lowerConnector.Compliment;
                        if(lowerConnector is Telretor.Joint) {
                            rotation = Quaternion.Inverse(
                                SplineLimit.LimitRotation(
                                  Quaternion.Inverse(rotation),
                                  -lowerConnector.WorldDirection,
                                  lowerConnector.WorldUp,
                                  lowerToUpperConnector.WorldDirection,
                                  splineConstraint
                                )
                              );
                        } else {
                            rotation = SplineLimit.LimitRotation(rotation,
                                    -lowerToUpperConnector.WorldDirection,
                                    lowerToUpperConnector.WorldUp,
                                    lowerConnector.WorldDirection,
                                    lowerToUpperConnector
                                      .Part
                                      .poser
                                      .splineConstraint
                                );
                        }
                    }
                }
                // The limited rotation is turned back into an angle and axis; an identity rotation
                // gives no turn.
                rotation.ToAngleAxis(out angle, out lowerAxis);
                if(rotation == Quaternion.identity) angle = 0;
                // If the limit changed the axis by 6 degrees or more, both ways, the step is
                // dropped. Example: an axis turned 90 degrees by the limit gives an angle of 0, so
                // nothing moves.
                float realAngle = Vector3.Angle(lowerAxis, axis);
                float buffer = 6f;
                if(!(realAngle < buffer || 180f - realAngle < buffer)) angle = 0f;
                partControl.RotateWithChildrenAround(
                    parentConnectionPosition,
                    angle,
                    lowerAxis
                );
            } else {
                partControl.RotateWithChildrenAround(
                    pickedPart.transform.position,
                    angle,
                    axis
                );
            }
        }
    }

    /// <summary>
    /// Saves after a gizmo drag when the part moved past the thresholds, then realigns a part that
    /// was turned on an accessory connection so its connector lines up with the parent's again.
    /// </summary>
    public void EndGizmo() {
        if(modelPersistence != null && pickedPart != null) {
            if(Vector3.Distance(
                    poseStartPosition,
                    pickedPart.transform.localPosition
                ) > positionSaveThreshold
                || Quaternion.Dot(
                    poseStartRotation,
                    pickedPart.transform.localRotation
                ) < rotationSaveThreshold
              ) {
                modelPersistence.SaveActiveStructure(false);
                poseStartPosition = transform.localPosition;
                poseStartRotation = transform.localRotation;
            }
        }

        if(gizmoOnAccessory) {
            if(!partControl.IsRoot) {
                // One of these indices finds this part on the parent's sockets, the other on its
                // joints; the branch below that matches a pinned socket or slot joint supplies
                // both the parent's direction and this part's matching direction.
                int parentSocketIndex = Util.GetSocketIndex(
                        partControl.ParentPart,
                        partControl
                    );
                int parentJointIndex = Util.GetJointIndex(
                        partControl.ParentPart,
                        partControl
                    );

                Vector3 dirDown = Vector3.zero;
                Vector3 dirUp = Vector3.zero;
                Vector3 newDirDown = Vector3.zero;
                Vector3 newDirUp = Vector3.zero;
                Vector3 newPos = Vector3.zero;

                if(parentSocketIndex != -1 && Array.IndexOf(
                       partControl.ParentPart.pinSockets, parentSocketIndex
                    ) != -1
                  ) {
                    dirDown
                        = partControl
                          .ParentPart
                          .transform
                          .TransformDirection(
                              partControl
                                .ParentPart
                                .SocketDirections[parentSocketIndex]
                            );
                    dirUp
                        = partControl
                          .ParentPart
                          .transform
                          .TransformDirection(
                              partControl
                                .ParentPart
                                .SocketDirectionsUp[parentSocketIndex]
                            );
                    // Re-used here as the index of this part's joint that faces the parent.
                    parentJointIndex = Util.GetJointIndex(partControl,
                            partControl.ParentPart
                        );
                    newDirDown
                        = transform.TransformDirection(
                            partControl
                              .JointDirections[
                                  parentJointIndex]
                          );
                    newDirUp
                        = transform.TransformDirection(
                            partControl.JointDirectionsUp[parentJointIndex]
                          );
                    newPos
                        = transform.TransformPoint(
                            partControl.JointPositions[parentJointIndex]
                          );
                } else if(parentJointIndex != -1
                          && Array.IndexOf(partControl.ParentPart.slotJoints,
                              parentJointIndex) != -1
                         ) {
                    dirDown
                        = partControl.ParentPart
                            .transform
                            .TransformDirection(
                              partControl.ParentPart
                                .JointDirections[parentJointIndex]
                            );
                    dirUp
                        = partControl.ParentPart
                            .transform
                            .TransformDirection(
                              partControl.ParentPart
                                .JointDirectionsUp[parentJointIndex]
                            );
                    parentSocketIndex
                        = Util.GetSocketIndex(partControl,
                                partControl.ParentPart
                            );
                    newDirDown
                        = transform.TransformDirection(
                            partControl.SocketDirections[parentSocketIndex]
                          );
                    newDirUp
                        = transform.TransformDirection(
                            partControl.SocketDirectionsUp[parentSocketIndex]
                          );
                    newPos
                        = partControl.Sockets[
                            parentSocketIndex].position;
                }

                // Runs only when the two directions are not exactly parallel or opposite; if
                // neither branch matched, all vectors stay zero, Vector3.Angle gives 0 and nothing
                // moves.
                if(Vector3.Angle(dirDown, newDirDown) > 0f
                    && Vector3.Angle(-dirDown, newDirDown) > 0f
                  ) {
                    Quaternion rotateAmount = Quaternion.identity;
                    // Aligns to whichever of dirDown or -dirDown is closer. Example: at 30 degrees
                    // from dirDown (150 from -dirDown) it aligns to dirDown; at 120 degrees it
                    // aligns to -dirDown.
                    if(Vector3.Angle(dirDown, newDirDown)
                            < Vector3.Angle(-dirDown, newDirDown)
                      ) {
                        rotateAmount
                            = partControl.GetAlignRotation(
                                dirDown, dirUp, newDirDown, newDirUp, newPos
                              );
                    } else {
                        rotateAmount
                            = partControl.GetAlignRotation(
                                -dirDown, dirUp, newDirDown, newDirUp, newPos
                              );
                    }

                    // The part's position is first turned about the connection point newPos, then
                    // the part is rotated in place by the same amount.
                    partControl.MoveWithChildrenToTarget(
                        Util.RotateVectorAroundPoint(
                            transform.position, newPos, rotateAmount
                          )
                    );

                    partControl.RotateWithChildrenAround(
                        transform.position, rotateAmount
                    );

                    Debug.Log(
                        "Angle after "
                        + Vector3.Angle(dirDown, rotateAmount * newDirDown)
                    );
                }
            }
            gizmoOnAccessory = false;
        }
    }

    public bool IsGizmoOpen() {
        return gizmo != null;
    }

    /// <summary>
    /// Width of the open gizmo on its x scale, or 0 when no gizmo is open.
    /// </summary>
    public float GetGizmoScale() {
        if(gizmo != null) {
            return gizmo.transform.localScale.x;
        } else {
            return 0f;
        }
    }

    /// <summary>
    /// World point where this part meets its parent: joint positions are local and are transformed,
    /// sockets are read as Transforms. Returns Vector3.zero when no connection leads to the parent,
    /// as for the root.
    /// </summary>
    public Vector3 GetParentConnectionPosition() {
        for(int i = 0; i < partControl.JointConnections.Length; i++) {
            if(partControl.JointConnections[i] == null) {
                continue;
            }
            PartControl part = partControl.JointConnections[i];
            if(part == partControl.ParentPart) {
                return transform.TransformPoint(
                        partControl.JointPositions[i]
                    );
            }
        }
        for(int i = 0; i < partControl.Sockets.Length; i++) {
            if(partControl.SocketConnections[i]
                == partControl.ParentPart) {
                return partControl.Sockets[i].position;
            }
        }
        return Vector3.zero;
    }

    public void FindParentConnectionPosition() {
        parentConnectionPosition = GetParentConnectionPosition();
    }

    /// <summary>
    /// Uses Unity's Vector3 equality, which allows a tiny tolerance, so only a vector matching one
    /// of this transform's six axis directions gets a result; anything else is None.
    /// </summary>
    public Axis WhichAxis(Vector3 vector) {
        if(vector == transform.up) {
            return Axis.Up;
        } else if(vector == -transform.up) {
            return Axis.Down;
        } else if(vector == transform.right) {
            return Axis.Right;
        } else if(vector == -transform.right) {
            return Axis.Left;
        } else if(vector == transform.forward) {
            return Axis.Forward;
        } else if(vector == -transform.forward) {
            return Axis.Back;
        }
        return Axis.None;
    }

    /// <summary>
    /// Returns whichever of this transform's six axis directions, in world space, is at the
    /// smallest angle to the vector; checks run right, left, forward, back, up, down, and a strict
    /// comparison keeps the earlier axis on a tie. Example: for an unrotated part and
    /// -Vector3.forward the result is -transform.forward.
    /// </summary>
    public Vector3 FindClosestLocalAxis(Vector3 vector) {
        float angle = 0;
        Vector3 axis = Vector3.zero;

        angle = Vector3.Angle(transform.right, vector);
        axis = transform.right;

        if(Vector3.Angle(-transform.right, vector) < angle) {
            angle = Vector3.Angle(-transform.right, vector);
            axis = -transform.right;
        }

        if(Vector3.Angle(transform.forward, vector) < angle) {
            angle = Vector3.Angle(transform.forward, vector);
            axis = transform.forward;
        }

        if(Vector3.Angle(-transform.forward, vector) < angle) {
            angle = Vector3.Angle(-transform.forward, vector);
            axis = -transform.forward;
        }

        if(Vector3.Angle(transform.up, vector) < angle) {
            angle = Vector3.Angle(transform.up, vector);
            axis = transform.up;
        }

        if(Vector3.Angle(-transform.up, vector) < angle) {
            angle = Vector3.Angle(-transform.up, vector);
            axis = -transform.up;
        }
        return axis;
    }

    public string[] GetReplacementParts() {
        return partControl.GetReplacementParts();
    }

    /// <summary>
    /// Pads the displacer's part ID with leading zeros to at least five digits, so 42 becomes
    /// "00042"; returns an empty string when the part has no displacer.
    /// </summary>
    public string GetPartIDString() {
        if(partControl.displacer != null) {
            string id = partControl.displacer.partID.ToString();
            while(id.Length < 5) {
                id = "0" + id;
            }
            return id;
        }
        return String.Empty;
    }

    /// <summary>
    /// When set, the next DeactivatePose skips its save and clears the flag.
    /// </summary>
    public bool Painted {
        set {
            painted = value;
        }
        get {
            return painted;
        }
    }

    /// <summary>
    /// Reverses a pop: while the lower connector is still connected, the part moves by the gap
    /// between it and its complement, so it lands exactly on the connection; otherwise it moves
    /// back by the stored pop vector, turned to match the picked part's current rotation.
    /// </summary>
    private void Unpop() {
        if(popped) {
            popped = false;
            if(lowerConnector != null && lowerConnector.IsConnected) {
                Vector3 connectorDir = lowerConnector.Compliment.WorldPosition
                    - lowerConnector.WorldPosition;
                Pop(connectorDir);
            } else {
                Pop(-pickedPart.transform.TransformDirection(popVector));
            }
            partControl.gizmo.DestroyConnectorLine();
        }
    }

    /// <summary>
    /// Names the six directions of this transform's axes, with None when no axis matches.
    /// </summary>
    public enum Axis {
        None,
        Up,
        Down,
        Left,
        Right,
        Forward,
        Back,
    }
}

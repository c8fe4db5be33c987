/*
 * Drives the dragging of one editor part. Grab starts a drag and detaches or floats the part. Move
 * runs on each drag step to pick a snap target and steer the part. Drop commits the part to a
 * blueprint slot, a bot connector or the empty root, or else lets it float. Update eases the part
 * toward DesiredPosition and DesiredRotation each frame, and sets Aligning while the part still
 * turns; Move reads Aligning to decide how far the finger may stray before the target
 * (CurrentConnection or BlueprintPart, with Stickiness as its pixel allowance) is released.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telretor {
    /// <summary>
    /// Each instance wraps the PartControl given to the constructor, and every member reads or
    /// writes that part.
    /// </summary>
    public class PartGizmo {
        //in the screen space
        const float connectorLineMaxLength = 0.06f;
        /// <summary>
        /// Both max lengths are multiplied by Screen.width. At 1000 pixels wide, connector snapping
        /// works within 60 pixels and the empty-root claim works within 250.
        /// </summary>
        const float emptyRootLineMaxLength = 0.25f;
        /// <summary>
        /// Snap speeds scale Time.deltaTime in Update's Lerp and Slerp. At 60 frames per second the
        /// factor is 10/60, so about a sixth of the remaining gap closes each frame.
        /// </summary>
        const float positionSnapSpeed = 10f;
        const float rotationSnapSpeed = 10f;

        /// <summary>
        /// Update clears Detaching once the rotation settles. While it is true, Move skips
        /// re-measuring Stickiness during alignment.
        /// </summary>
        public bool Detaching = false;
        /// <summary>
        /// True while Update is still turning the part toward DesiredRotation.
        /// </summary>
        bool Aligning = false;
        /// <summary>
        /// The blueprint slot chosen by SearchBlueprintConnections. When set, it takes priority
        /// over CurrentConnection in the position and part getters.
        /// </summary>
        PartControl BlueprintPart;
        //Part being controlled
        PartControl Part;
        //The where the part is attempting to be placed
        public Vector3 DesiredPosition = Vector3.zero;
        /// <summary>
        /// Pairs a Joint with a Socket. BotConnector and PartConnector find which end belongs to
        /// the dragged part by comparing root parts.
        /// </summary>
        Connection CurrentConnection = Connection.Null;
        //The direction as the part approaches the desired
        Quaternion DesiredRotation = Quaternion.identity;
        /// <summary>
        /// Grab sets this and Drop clears it; Move does nothing while it is false.
        /// </summary>
        bool grabbed = false;
        /// <summary>
        /// The previous Move's pixel gap to the target, so that Stickiness only shrinks as the part
        /// approaches.
        /// </summary>
        float LastScreenDistance = float.MaxValue;
        /// <summary>
        /// The plane's normal points along -Z, so Plane.distance equals the z it sits at: a
        /// distance of 5 makes rays meet it at z = 5. Methods move it to the depth they need before
        /// each Raycast.
        /// </summary>
        public Plane ObjectPlane;
        /// <summary>
        /// The pixel gap within which the current target is kept; zero means not yet measured for
        /// this target.
        /// </summary>
        float Stickiness = 0;
        //The screen offset from the part where the grab occured
        Vector2 TouchOffset = Vector2.zero;
        /// <summary>
        /// Backing field for ConnectorLine; null until first use.
        /// </summary>
        LightningRenderer connectorLine;

        /// <summary>
        /// Seeds the desired pose from the part's current transform and places ObjectPlane at the
        /// part's z.
        /// </summary>
        public PartGizmo(PartControl part) {
            Part = part;
            DesiredPosition = Part.transform.position;
            DesiredRotation = Part.transform.rotation;
            ObjectPlane = new Plane(-Vector3.forward, Part.transform.position.z);
        }

        public bool Grabbed {
            get {
                return grabbed;
            }
        }

        /// <summary>
        /// Part-side point used to measure the snap gap. It is the part's own position for a
        /// blueprint target, the dragged part's connector for a bot connection, or the origin when
        /// there is no target.
        /// </summary>
        Vector3 ClosestPosition {
            get {
                if (ConnectedToBlueprint) {
                    return Part.transform.position;
                } else if (PartConnector != null) {
                    return PartConnector.WorldPosition;
                } else {
                    return Vector3.zero;
                }
            }
        }

        Vector2 ClosestScreenPosition {
            get {
                return Part.botControl.editorCamera.WorldToScreenPoint(ClosestPosition);
            }
        }

        /// <summary>
        /// Returns whichever end of CurrentConnection is not on the dragged part's root.
        /// PartConnector is its mirror, so the two name opposite ends.
        /// </summary>
        Connector BotConnector {
            get {
                if (!CurrentConnection.IsValid) {
                    return null;
                }
                if (CurrentConnection.Joint.Part.RootPart == Part.RootPart) {
                    return CurrentConnection.Socket;
                } else {
                    return CurrentConnection.Joint;
                }
            }
        }

        /// <summary>
        /// The target part: either the blueprint slot or the root of the part that owns
        /// BotConnector.
        /// </summary>
        PartControl ConnectedPart {
            get {
                if (ConnectedToBlueprint) {
                    return BlueprintPart;
                } else if (BotConnector == null) {
                    return null;
                } else {
                    return BotConnector.Part.RootPart;
                }
            }
        }

        /// <summary>
        /// Target-side counterpart of ClosestPosition; Move compares the two on screen.
        /// </summary>
        Vector3 ConnectedPosition {
            get {
                if (ConnectedToBlueprint) {
                    return ConnectedPart.transform.position;
                } else if (BotConnector != null) {
                    return BotConnector.WorldPosition;
                } else {
                    return Vector3.zero;
                }
            }
        }

        Vector2 ConnectedScreenPosition {
            get {
                return Part.botControl.editorCamera.WorldToScreenPoint(ConnectedPosition);
            }
        }

        bool ConnectedToBlueprint {
            get {
                return BlueprintPart != null;
            }
        }

        /// <summary>
        /// Adds a LightningRenderer to the part's GameObject on first access. Any read after
        /// DestroyConnectorLine creates a new one.
        /// </summary>
        LightningRenderer ConnectorLine {
            get {
                if (connectorLine == null) {
                    connectorLine = Part.gameObject.AddComponent<LightningRenderer>();
                }
                return connectorLine;
            }
        }

        Connector PartConnector {
            get {
                if (!CurrentConnection.IsValid) {
                    return null;
                }
                if (CurrentConnection.Joint.Part.RootPart == Part.RootPart) {
                    return CurrentConnection.Joint;
                } else {
                    return CurrentConnection.Socket;
                }
            }
        }

        /// <summary>
        /// Destroys the line component through the property and clears the field, so the next
        /// SetConnectorLine call adds a new component.
        /// </summary>
        public void DestroyConnectorLine() {
            GameObject.Destroy(ConnectorLine);
            connectorLine = null;
        }

        /// <summary>
        /// Index 0 is the start and index 1 the end; each call passes the bot's lightning material.
        /// </summary>
        public void SetConnectorLine(Vector3 start, Vector3 end) {
            ConnectorLine.SetPosition(0, start, Part.botControl.lightningMaterial);
            ConnectorLine.SetPosition(1, end, Part.botControl.lightningMaterial);
        }

        public void SetConnectorLineEnd(Vector3 end) {
            ConnectorLine.SetPosition(1, end, Part.botControl.lightningMaterial);
        }

        public void SetConnectorLineStart(Vector3 start) {
            ConnectorLine.SetPosition(0, start, Part.botControl.lightningMaterial);
        }

        /// <summary>
        /// Runs after a successful snap or root placement to select the dropped part in the poser.
        /// </summary>
        private void SetupPoserAfterDrop() {
            //this has to come before the OpenContext below as it triggers ShowToolHandles for build mode.
            Part.poser.SetPickedPart(Part);

            Part.poser.OpenContextSphere();
        }

        //Returns whether to increment piece count
        public bool Drop() {
            // A part without botControl cannot be placed. The failure is tracked and the method
            // returns before grabbed or the target are cleared.
            if (Part.botControl == null) { //must check for push & hold bug
                Tracking.PartFailedToConnect(Part.PartID);
                return false;
            }

            bool incrementPlayerCreatedParts = false;
            grabbed = false;
            DestroyConnectorLine();
            // Captured before the blueprint branch clears BlueprintPart, for the save call at the
            // end.
            bool wasConnectedToBlueprint = ConnectedToBlueprint;

            // Blueprint branch: the blueprint slot becomes the real part (its flag is cleared and
            // it gets the default material), and the dragged copy is destroyed. Unity defers
            // Destroy to the end of the frame, so Part can still be read below.
            if (ConnectedToBlueprint) {
                Part.botControl.RemoveGrabbedPart(Part);
                ConnectedPart.blueprint = false;
                ConnectedPart.SetMaterial(ConnectedPart.botControl.defaultMaterial);
                GameObject.Destroy(Part.gameObject);
                Part.botControl.CheckStep();
                BlueprintPart = null;
                incrementPlayerCreatedParts = true;
                Tracking.LogPartAddedFromBlueprint(Part.botControl.BlueprintName, Part.PartID, false);
                Part.PlaySound("object_stick");
            } else if (CurrentConnection.IsValid && !BotConnector.IsConnected) {
                Socket socket = CurrentConnection.Socket;
                Joint joint = CurrentConnection.Joint;

                // Bot-connector branch, taken only while the target connector is still free. The
                // part is parented to the target, passing the joint's root index when the bot end
                // is a Joint and -1 otherwise. It is then turned and shifted into place.
                Part.SetParent(ConnectedPart, BotConnector is Joint ? BotConnector.RootIndex : -1);
                // Alignment is skipped only when the part's end is not a Socket, the part was just
                // detached, and it returns to the part it last hung from, so it keeps its detach
                // orientation.
                if (PartConnector is Socket || !Part.justDetached || ConnectedPart != Part.lastConnectedPart) {
                    Part.Align(
                        BotConnector.WorldDirection,
                        BotConnector.WorldUp,
                        -PartConnector.WorldDirection,
                        PartConnector.WorldUp,
                        Part.transform.position);
                }
                // The offset is taken after Align because turning moves the part's connector. For
                // example, a bot connector at (2,1,0) and a part connector at (1.5,1,0) shift the
                // part and its children by (0.5,0,0).
                Vector3 difference = BotConnector.WorldPosition - PartConnector.WorldPosition;
                Part.MoveWithChildren(difference, false);

                CurrentConnection.ConnectRoots();
                Part.IKParent = ConnectedPart;
                Part.UnFloat();
                Part.lastConnectedPart = ConnectedPart;
                incrementPlayerCreatedParts = true;
                SetupPoserAfterDrop();
                Tracking.LogPartAddedFromScratch(Part.PartID, false, Part.DrawerSource);
                Part.PlaySound("object_stick");
            } else if (Part.connectedToRoot && Part.botControl.isEmpty 
                            && Part.appState != null 
                            && !Part.appState.IsInTrashZone(Part.transform.position)) {
                // Empty-root branch: taken only when Move claimed the root, the bot is empty and
                // the drop is outside the trash zone. The part is moved onto the empty root marker
                // and becomes the bot's root.
                Vector3 differenceRoot = Part.botControl.EmptyRootObject.transform.position - Part.transform.position;
                Part.MoveWithChildren(differenceRoot, false);

                Part.botControl.FillRoot();

                Part.botControl.SetRootPart(Part);
                Part.connectedToRoot = false;
                Part.UnFloat();
                incrementPlayerCreatedParts = true;
                
                // q = gridRotation * inverse(partRotation), so q * partRotation equals the grid
                // cube's rotation. orbitNormal is read after the turn.
                Quaternion differenceQuaternion = 
                    Part.botControl.gridCube.transform.rotation * Quaternion.Inverse(Part.transform.rotation);
                Part.RotateWithChildren(differenceQuaternion);
                Part.orbitNormal = Part.transform.up;
                Tracking.LogPartAddedFromScratch(Part.PartID, false, Part.DrawerSource);

                SetupPoserAfterDrop();
                Part.PlaySound("object_stick");
            } else {
                // Fallback: the part is released to float, and any leftover root claim is dropped
                // first.
                if (Part.connectedToRoot) {
                    Part.connectedToRoot = false;
                }

                Part.DropAndFloat();

                // A part fresh from the drawer is logged through the add calls with true as the
                // flag, by mode, or logged as trashed if it was swiped.
                if(Part.appState != null && Part.justPulledFromDrawer){
                    if(Part.appState.mode == Modes.Blueprint && !Part.swiped){
                        Tracking.LogPartAddedFromBlueprint(Part.botControl.BlueprintName, Part.PartID, true);
                    }else if(Part.appState.mode == Modes.Build && !Part.swiped){
                        Tracking.LogPartAddedFromScratch(Part.PartID, true, Part.DrawerSource);

                    } else if(Part.swiped){
                        Tracking.LogPartTrashed();
                    }
                }
                
                // A swiped part plays the trash sound; other parts play the stick sound unless
                // hovering. Swiped parts not fresh from the drawer are logged as trashed here, so
                // each swipe is logged once.
                if (!Part.swiped) {
                    if (!Part.hovering) {
                        Part.PlaySound("object_stick");
                    }
                } else {
                    Part.PlaySound("trash_part");
                    if (Part.appState != null && !Part.justPulledFromDrawer) {
                        Tracking.LogPartTrashed();
                    }
                }
            }

            //if the part isn't connected to anything, update the IsRootVariable
            if (Part.ParentPart != null) {
                Part.IsRoot = false;
            } else {
                Part.IsRoot = true;
            }

            // Clears the target and Stickiness for the next drag. justDetached and
            // justPulledFromDrawer last one drop only, and the event fires before the drawer flag
            // is cleared.
            ResetConnection();
            Part.justDetached = false;
            if (Part.justPulledFromDrawer) {
                EventMessenger.SendEvent<PartJustPulledFromDrawerEvent>(new PartJustPulledFromDrawerEvent());
            }
            Part.justPulledFromDrawer = false;
            Part.CleanTransforms();
            // Saving is skipped for swiped parts. The flag passed is true only for a blueprint
            // placement made outside Blueprint mode.
            if (!Part.swiped && Part.modelPersistence != null) {
                Part.modelPersistence.SaveActiveStructure(wasConnectedToBlueprint && Part.appState.mode != Modes.Blueprint);
            }
            return incrementPlayerCreatedParts;
        }

        /// <summary>
        /// Starts a drag at a screen position. Non-interactive parts and parts without botControl
        /// are ignored, which leaves grabbed false so Move does nothing either.
        /// </summary>
        public void Grab(Vector2 position) {
            if(Part.nonInteractive || Part.botControl == null){
                return;
            }
            if (Part.hovering) {
                Part.SetHovering(false);
                Part.UnHighlight(true);
            }

            grabbed = true;
            Part.UnGround();
            // TouchOffset is first taken from the part's projected screen position; the
            // fresh-floating branch below may replace it.
            TouchOffset = ProjectedTouchOffset(Part.transform.position);
            DesiredPosition = Part.transform.position;
            // A floating part with a parent is split from it. A floating part with no parent that
            // did not just come from the drawer is pulled to the bot's depth and placed under the
            // finger.
            if (Part.Floating) {
                Part.ShowWithChildren();
                if (Part.ParentPart != null) {
                    Part.Separate();
                    Part.ParentPart = null;
                    Part.CleanTransforms();
                } else if (!Part.justPulledFromDrawer) {
                    // The depth is the bot center's z, or the bot transform's z when the bot is
                    // empty.
                    if (!Part.botControl.IsEmpty) {
                        ObjectPlane.distance = Part.botControl.GetCenter().z;
                    } else {
                        ObjectPlane.distance = Part.botControl.GetTransform().position.z;
                    }
                    // The ray starts 0.6 cm above and 0.3 cm left of the touch. TouchOffset
                    // becomes the touch point minus that point, so later Move steps keep the part
                    // at the shifted spot instead of under the finger.
                    Ray ray = Part.botControl.editorCamera.ScreenPointToRay(position + Vector2.up * Util.CmToPixels(0.6f) + -Vector2.right * Util.CmToPixels(0.30f));
                    float enter = 0.0f;
                    if(!ObjectPlane.Raycast(ray, out enter)){
                        Debug.Log("screen ray not intersecting with object plane");
                    } else {
                        Vector3 origintTouch = ray.GetPoint(enter);
                        Vector3 touchPosition = Util.GetPointInPlane(ObjectPlane, position);
                        TouchOffset = touchPosition - origintTouch;

                        //move the part under your finger
                        Part.MoveWithChildren(touchPosition - DesiredPosition, false);
                    }
                }
            } else if (Part.ParentPart != null) {
                // A non-floating part hanging from a parent is split off and starts floating.
                Part.Separate();
                Part.ParentPart = null;
                Part.Float();
                Part.CleanTransforms();
            } else if (!Part.Floating && !Part.inDrawer) {
                // A non-floating part with no parent outside the drawer is treated as the bot's
                // root: it floats, becomes root, and the bot's root is emptied.
                Part.Float();
                Part.IsRoot = true;
                Part.botControl.EmptyRoot();
            }
            // Fresh sample lists for the SampleDelta calls Move makes during this drag.
            Part.deltaSamples = new List<Vector2>();
            Part.timeSamples = new List<float>();
            Part.RemoveFromFloatingList();
        }

        /// <summary>
        /// Called for each drag step with the current touch and its delta. Ignored unless Grab
        /// succeeded, and ignored for blueprint parts.
        /// </summary>
        public void Move(Vector2 position, Vector2 deltaPosition) {
            if (!grabbed || Part.nonInteractive || Part.blueprint || Part.botControl == null) {
                return;
            }

            // Hysteresis for an existing target: compares the target-side point with the part-side
            // point in pixels.
            if (ConnectedPart != null) {
                Vector3 connectedPosition = ConnectedPosition;
                Vector3 closestPosition = ClosestPosition;
                Vector2 connectedPositionScreen = ConnectedScreenPosition;
                Vector2 closestPositionScreen = ClosestScreenPosition;

                float screenDistance = Vector2.Distance(connectedPositionScreen, closestPositionScreen);
                // While Update is still turning the part, Stickiness is set once to the gap
                // expected after the turn. The part-side point is rotated about the part by the
                // remaining rotation and measured on screen.
                if (Aligning && !Detaching && Stickiness == 0) {
                    Quaternion q = DesiredRotation * Quaternion.Inverse(Part.transform.rotation);
                    Vector3 rotatedBlueprint = Util.RotateVectorAroundPoint(
                        closestPosition,
                        Part.transform.position,
                        q);
                    Vector2 rotatedBlueprintScreenPosition = Part.botControl.editorCamera.WorldToScreenPoint(rotatedBlueprint);
                    Stickiness = Vector2.Distance(connectedPositionScreen, rotatedBlueprintScreenPosition);
                } else if (!Aligning && screenDistance <= Stickiness) {
                    if (screenDistance < LastScreenDistance) {
                        Stickiness = screenDistance;
                    }
                } else if (screenDistance > Stickiness) {
                    // Beyond the allowance, this checks whether the target could still hold. The
                    // part is turned so its side point faces the target and connections are
                    // counted in that pose. The turn is undone before anything else reads the
                    // rotation.
                    Vector3 fromClosest = closestPosition - Part.transform.position;
                    Vector3 toConnected = connectedPosition - Part.transform.position;
                    Quaternion rotClosest = Quaternion.FromToRotation(fromClosest, toConnected); // shortest distance, not same basis.

                    Part.transform.rotation = rotClosest * Part.transform.rotation;
                    int nConnections = SearchConnections().nConnections;
                    Part.transform.rotation = Quaternion.Inverse(rotClosest) * Part.transform.rotation;

                    // Projects where the part-side point would land after that turn. The target is
                    // dropped if that point is more than connectorLineMaxLength * Screen.width
                    // pixels from the target (60 at 1000 wide), or if the turned pose sees several
                    // candidates.
                    float closestDistance = Vector3.Distance(Part.transform.position, closestPosition);
                    Vector3 desiredPosition = Part.transform.position + toConnected.normalized * closestDistance;
                    Vector2 desiredPositionScreen = Part.botControl.editorCamera.WorldToScreenPoint(desiredPosition);

                    if (Vector2.Distance(connectedPositionScreen, desiredPositionScreen) > connectorLineMaxLength * Screen.width
                        || nConnections > 1) {
                        ResetConnection();
                        Part.lastConnectedPart = null;
                    }
                }
                LastScreenDistance = screenDistance;
            }

            // With parts on the bot, a target is searched for only when none is held: connectors
            // in Build mode, blueprint slots in Blueprint mode.
            if (!Part.inDrawer && !Part.botControl.IsEmpty) {
                if (Part.appState != null && ConnectedPart == null) {
                    if (Part.appState.mode == Modes.Build) {
                        CurrentConnection = SearchConnections().bestConnection;
                    } else if (Part.appState.mode == Modes.Blueprint) {
                        SearchBlueprintConnections();
                    }
                }
                // Blueprint target: the part takes the slot's mirroring and, when it has no
                // children, its rotation at once. Its z is matched to the slot and it follows the
                // touch at that depth.
                if (ConnectedToBlueprint) {
                    SetConnectorLine(Part.transform.position, ConnectedPart.transform.position);
                    Part.Mirror(ConnectedPart.mirrored);
                    if (Part.children.Count == 0) {
                        Part.transform.rotation = ConnectedPart.transform.rotation;
                    }
                    DesiredRotation = ConnectedPart.transform.rotation;
                    DesiredPosition = Part.transform.position;
                    Part.MoveWithChildren(
                        new Vector3(
                            0.0f,
                            0.0f,
                            ConnectedPart.transform.position.z - Part.transform.position.z),
                        false);

                    ObjectPlane.distance = DesiredPosition.z;
                    Ray ray = Part.botControl.editorCamera.ScreenPointToRay(position);
                    float enter = 0.0f;
                    if(!ObjectPlane.Raycast(ray, out enter)){
                        Debug.Log("screen ray not intersecting with object plane");
                    } else {
                        Part.MoveWithChildrenToTarget(ray.GetPoint(enter) - (Vector3)TouchOffset, false);
                    }
                } else if (CurrentConnection.IsValid) {
                    // The bot connector's world z, used below as the drag depth so the part moves
                    // in the connector's plane.
                    float connectorDistance = BotConnector.Transform.TransformPoint(BotConnector.Position).z;

                    //Align to the desired rotation
                    Vector3 fromPivot = Vector3.zero;
                    Vector3 fromUp = Vector3.zero;
                    Vector3 toPivot = Vector3.zero;
                    Vector3 toUp = Vector3.zero;
                    SetConnectorLine(ClosestPosition, ConnectedPosition);

                    // Returning to the part it was just detached from reuses the saved detach
                    // orientation. Otherwise the target rotation aligns the part's connector
                    // opposite the bot connector with matching up vectors, and Update eases toward
                    // it.
                    if (Part.justDetached && ConnectedPart == Part.lastConnectedPart) {
                        DesiredRotation = Part.detachOrientation;
                    } else {
                        fromPivot = BotConnector.WorldDirection;
                        fromUp = BotConnector.WorldUp;
                        toPivot = -PartConnector.WorldDirection;
                        toUp = PartConnector.WorldUp;
                        Quaternion alignRotation = Part.GetAlignRotation(
                            fromPivot,
                            fromUp,
                            toPivot,
                            toUp,
                            Part.transform.position);
                        DesiredRotation = Part.transform.rotation * alignRotation;
                    }

                    ObjectPlane.distance = connectorDistance;
                    Part.MoveWithChildrenToTarget(Util.GetPointInPlane(ObjectPlane, position) - (Vector3)TouchOffset, true);
                } else {
                    // No target: hide the line and clear the connection.
                    DestroyConnectorLine();
                    CurrentConnection = Connection.Null;
                }
            } else if (!Part.inDrawer && Part.botControl.IsEmpty) {
                // Empty bot: the root marker is moved to the part's depth so that only the
                // on-screen gap counts. Within emptyRootLineMaxLength * Screen.width (250 pixels
                // at 1000 wide), the part claims the root unless another part already holds the
                // claim.
                Vector3 rootPosition = Part.botControl.EmptyRootObject.transform.position;
                rootPosition.z = Part.transform.position.z;
                Vector2 partPositionScreen = Part.botControl.editorCamera.WorldToScreenPoint(Part.transform.position);
                Vector2 rootPositionScreen = Part.botControl.editorCamera.WorldToScreenPoint(rootPosition);

                if (Vector2.Distance(partPositionScreen, rootPositionScreen) <= emptyRootLineMaxLength * Screen.width) {
                    if (!Part.connectedToRoot) {
                        bool eligibleConnection = true;
                        // Scans all active PartControl objects on each step; the first other
                        // claimant blocks this part.
                        PartControl[] parts = GameObject.FindObjectsOfType<PartControl>();
                        for (int i = 0; i < parts.Length; i++) {
                            if (parts[i] != Part && parts[i].IsConnectedToRoot()) {
                                eligibleConnection = false;
                                break;
                            }
                        }
                        if (eligibleConnection) {
                            Part.connectedToRoot = true;
                        }
                    }
                    if (Part.connectedToRoot) {
                        SetConnectorLine(Part.transform.position, Part.botControl.EmptyRootObject.transform.position);
                    }
                } else if (Part.connectedToRoot) {
                    // Moving out of range releases the claim and its line.
                    DestroyConnectorLine();
                    Part.connectedToRoot = false;
                }
            }

            // Every drag step ends by following the touch on a plane at DesiredPosition.z. If the
            // ray misses, the method returns before SampleDelta records the delta.
            if (!Part.inDrawer) {
                ObjectPlane.distance = DesiredPosition.z;
                Ray ray = Part.botControl.editorCamera.ScreenPointToRay(position);
                float enter = 0.0f;
                if(!ObjectPlane.Raycast(ray, out enter)){
                    Debug.Log("screen ray not intersecting with object plane");
                    return;
                }
                Part.MoveWithChildrenToTarget(ray.GetPoint(enter) - (Vector3)TouchOffset, true);

                Part.SampleDelta(deltaPosition);
            }
        }

        /// <summary>
        /// Clears both kinds of target and zeroes Stickiness, so the next target's allowance is
        /// measured afresh.
        /// </summary>
        public void ResetConnection() {
            BlueprintPart = null;
            CurrentConnection = Connection.Null;
            Stickiness = 0;
        }

        /// <summary>
        /// Per-frame easing. ObjectPlane follows the part's z. A floating part parked under
        /// floatingHolder has its desired pose synced to its current one, so it does not drift.
        /// </summary>
        public void Update() {
            ObjectPlane.distance = Part.transform.position.z;
            if (Part.Floating && Part.botControl != null && Part.transform.parent == Part.botControl.floatingHolder.transform) {
                DesiredPosition = Part.transform.position;
                DesiredRotation = Part.transform.rotation;
            }
            // Position eases only for a floating part that is not swiped, grounded or hovering. A
            // DesiredPosition of exactly Vector3.zero counts as unset and skips the lerp.
            if (!Part.swiped && Part.Floating && !Part.grounded && !Part.hovering) {
                if (DesiredPosition != Vector3.zero) {
                    Part.transform.position = Vector3.Lerp(
                        Part.transform.position,
                        DesiredPosition,
                        positionSnapSpeed * Time.deltaTime);
                }

                // Rotation is eased only for parts with no parent. With no target and not parked
                // under floatingHolder, the part turns back to identity.
                if (Part.ParentPart == null) {
                    if (ConnectedPart == null && Part.botControl != null && Part.transform.parent != Part.botControl.floatingHolder.transform) {
                        DesiredRotation = Quaternion.identity;
                    }

                    // This frame's step is the Slerp toward DesiredRotation taken relative to the
                    // current rotation. It is converted to an angle and axis so the part turns
                    // about its own position with its children.
                    Quaternion differenceQuaternion = Quaternion.Inverse(Part.transform.rotation)
                        * Quaternion.Slerp(Part.transform.rotation, DesiredRotation, rotationSnapSpeed * Time.deltaTime);
                    float angle = 0f;
                    Vector3 axis = Vector3.zero;
                    differenceQuaternion.ToAngleAxis(out angle, out axis);
                    // Aligning stays true while a nonzero step remains and the part is not being
                    // rotated by hand. Once settled, Detaching is cleared too.
                    if (!Part.rotatingGrabbed && !Mathf.Approximately(angle, 0)) {
                        Part.RotateWithChildrenAround(Part.transform.position, angle, axis, true, DesiredPosition);
                        Aligning = true;
                    } else {
                        Aligning = false;
                        Detaching = false;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the nearest active blueprint slot with the same GameObject name within 1 world
        /// unit, measured in XY only (the Vector2 conversion drops z). ResetConnection first clears
        /// any earlier target, so a miss leaves none. Returns how many slots lie within 1 unit.
        /// </summary>
        private int SearchBlueprintConnections() {
            int nConnections = 0;
            if (Part.botControl == null) { return 0; }
            ResetConnection();
            float minDist = 1f;
            for (int i = 0; i < Part.botControl.Parts.Count; i++) {
                PartControl partControl = Part.botControl.Parts[i];
                GameObject gameObject = partControl.gameObject;
                if (partControl.Blueprint && gameObject.name == Part.gameObject.name && gameObject.activeInHierarchy) {
                    Vector2 xy = Part.transform.position - partControl.GetTransform().position;
                    float dist = xy.magnitude;
                    if (dist < minDist) {
                        BlueprintPart = partControl;
                        minDist = dist;
                    }
                    if (dist < 1f) {
                        nConnections++;
                    }
                }
            }
            return nConnections;
        }

        /// <summary>
        /// Result of SearchConnections: the count of candidates in range and the closest pairing.
        /// </summary>
        struct SearchResult {
            public readonly int nConnections;
            public readonly Connection bestConnection;
            
            public SearchResult(int nConnections, Connection bestConnection) {
                this.nConnections = nConnections;
                this.bestConnection = bestConnection;
            }
        }

        /// <summary>
        /// Pairs each free connector of the dragged part with each open bot connector of the
        /// opposite kind and returns the closest visible pair on screen. The start threshold is
        /// 0.06 * Screen.width, so on a 1000-wide screen nothing beyond 60 pixels can win.
        /// </summary>
        private SearchResult SearchConnections() { //search everything
            if (Part.botControl == null) { return new SearchResult(0, Connection.Null); }
            float minDist = connectorLineMaxLength * Screen.width;
            float dist = 0;
            int nConnections = 0;
            RaycastHit connectorHit = new RaycastHit();
            Connection bestConnection = Connection.Null;

            Action<Connector[], Connector[]> doSearch = (partConnectors, botConnectors) => {
                foreach (Connector partConnector in partConnectors) {
                    // Connectors already in use are skipped.
                    if (partConnector.IsConnected) { continue; }
                    foreach (Connector botConnector in botConnectors) {
                        // Accessory connectors pair only with accessory connectors, and plain ones
                        // only with plain ones.
                        if ((partConnector.IsAccessoryConnector && !botConnector.IsAccessoryConnector)
                                || (!partConnector.IsAccessoryConnector && botConnector.IsAccessoryConnector)) {
                            continue;
                        }
                        Vector3 loc = botConnector.WorldPosition;
                        // For an inset connector, the test point is pushed 0.25 units along its
                        // direction, out of the surface.
                        if (botConnector.IsInset) {
                            loc += botConnector.WorldDirection.normalized * 0.5f * 0.5f;
                        }
                        Vector3 vprime = loc - Part.botControl.editorCamera.transform.position;
                        bool addCr = false;
                        // The dragged part goes to the Ignore layer during the ray so it cannot
                        // hide a connector, and the mask excludes that layer. A connector counts
                        // as visible if nothing is hit or the hit lies within 0.5 units of the
                        // test point. Afterwards the part is set to the Default layer.
                        Util.SetLayerRecursively(Part.gameObject, LayerMask.NameToLayer("Ignore"));
                        if (!Physics.Raycast(
                                Part.botControl.editorCamera.transform.position,
                                vprime,
                                out connectorHit,
                                vprime.magnitude,
                                ~(1 << LayerMask.NameToLayer("Ignore")))) {
                            Debug.DrawLine(Part.botControl.editorCamera.transform.position, loc, Color.blue);
                            addCr = true;
                        } else if (Vector3.Distance(loc, connectorHit.point) <= 0.5f) {
                            Debug.DrawLine(Part.botControl.editorCamera.transform.position, connectorHit.point, Color.blue);
                            addCr = true;
                        } else {
                            Debug.DrawLine(Part.botControl.editorCamera.transform.position, loc, Color.red);
                        }
                        Util.SetLayerRecursively(Part.gameObject, LayerMask.NameToLayer("Default"));
                        // Connectors on the dragged part's own root, and hidden ones, are dropped.
                        if (botConnector.Part.RootPart == Part.RootPart || !addCr) { continue; }
                        // Screen distance, with the bot end nudged by 0.2 along the XY of the
                        // direction from the test point toward the part connector.
                        dist = Vector2.Distance(
                            partConnector.ScreenPosition,
                            botConnector.ScreenPosition + (Vector2)((partConnector.WorldPosition - loc).normalized * 0.2f));
                        // A closer pair replaces the best one. The Connection is built with the
                        // Joint first, whichever side it came from.
                        if (minDist < 0 || dist < minDist) {
                            bestConnection = partConnector is Joint
                                ? new Connection(partConnector as Joint, botConnector as Socket)
                                : new Connection(botConnector as Joint, partConnector as Socket);
                            minDist = dist;
                        }
                        // Counts pairs within range; Move treats more than one as ambiguous.
                        if (dist <= connectorLineMaxLength * Screen.width) {
                            nConnections++;
                        }
                    }
                }
            };

            // Joints are tried against open sockets first, then sockets against open joints.
            doSearch(Part.ConnectorsOfType<Joint>(), Part.botControl.OpenConnectorsOfType<Socket>());
            doSearch(Part.ConnectorsOfType<Socket>(), Part.botControl.OpenConnectorsOfType<Joint>());

            return new SearchResult(nConnections, bestConnection);
        }

        //Project the position where the part was grabbed onto the plane containing the part
        private Vector2 ProjectedTouchOffset(Vector3 position) {
            // The part's screen point is shifted 0.6 cm down and 0.3 cm right and cast onto
            // ObjectPlane at the part's depth, and the XY difference from the part is returned.
            // Subtracting it in Move keeps the part about that far up and left of the finger. A
            // missed ray keeps the current TouchOffset.
            if (Part.botControl == null) { return Vector2.zero; }
            Vector2 newLocation = Part.botControl.editorCamera.WorldToScreenPoint(position)
                + (Vector3)(-Vector2.up * Util.CmToPixels(0.6f))
                + (Vector3)(Vector2.right * Util.CmToPixels(0.3f));
            ObjectPlane.distance = Part.transform.position.z;
            Ray ray = Part.botControl.editorCamera.ScreenPointToRay(newLocation);
            float enter = 0.0f;
            if(!ObjectPlane.Raycast(ray, out enter)){
                 Debug.Log("screen ray not intersecting with object plane " + ObjectPlane.distance + " " + ObjectPlane.normal);
                 return TouchOffset;
            }
            Vector2 projectedVec = (Vector2)ray.GetPoint(enter) - (Vector2)Part.transform.position;
            return projectedVec;
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

public class PartController : Controller {
    /*****************
    * HACKERY FOR CONTROLS
    * Using a modal format, different controls are activated
    * when the modal is enabled.
    * In POSE MODE, bot pieces respond to users attempting to 
    * manipulate them.
    */

    /* General Members*********************************/
    public PlacementControl placementController;

    private Finger passFinger;
    private Poser gizmoPart;
    private Finger gizmoFinger;

    // list of fingers that can eventually become a grab or pose
    readonly List<Finger> listeningFingers = new List<Finger>();

    // the arrays are indexed together
    readonly List<Finger> activeFingers = new List<Finger>();
    /// <summary>
    /// activeFingers, activeParts and activePosing are parallel lists. Add and Remove must touch
    /// all three at the same index, and rotatingGrabbedFinger is an index into them.
    /// </summary>
    readonly List<PartControl> activeParts = new List<PartControl>();
    readonly List<bool>activePosing = new List<bool>();

    private int rotatingGrabbedFinger = -1;
    private float rotateGrabbedDist = 2.5f;

    private BotControl currentBotControl;
    private GUIAudio guiAudio;
    private Camera editorCamera;
    private StateControl appState;
    private bool isCameraMoving = false;

    public void Start() {
        EventMessenger.AddListener<ActiveStructureChangedEvent>(OnActiveStructureChanged);
        GameObject audioObject = GameObject.FindWithTag(Tags.AUDIO);
        guiAudio = audioObject.GetComponent<GUIAudio>();

        GameObject gCameraController = GameObject.FindWithTag(Tags.MAIN_CAMERA);
        editorCamera = gCameraController.GetComponent<Camera>();

        GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
        appState = managers.GetComponent<StateControl>();

        //Hack to determine if user is attempting to move camera
        EventMessenger.AddListener<MovingCameraEvent>(OnMovingCameraEvent);
    }

    public void OnMovingCameraEvent(MovingCameraEvent eventInfo) {
        isCameraMoving = eventInfo.isMoving;
    }

    /******
    * EVENT HANDLING
    * Events sending key information to controller
    *
    *******/
    public void OnActiveStructureChanged(ActiveStructureChangedEvent eventInfo) {
        currentBotControl = eventInfo.newBotControl;
    }

    /******
     * TOUCH
     *
     * Handles the gameplay functions:
     ***** POSE MODE: Touched parts of the bot can be moved, snapping to flat surfaces and into receptors, posing the parts
     ***** BUILD MODE: Touched parts of the bot can be replaced by parts in the drawer
     *
     * Rotate: Any place of a bot takes touches to rotate
     * Grab: Top level parts (root or floating) to micromove and drop into the scene
     * Build: Flat parts to replace with parts from drawer.
     *//////////////////
    public override bool Touch(Finger finger, int catchOrder) {
        return Touch(finger, catchOrder, null);
    }

    public virtual bool Touch(Finger finger, int catchOrder, PartControl partControl) {
        if ((finger.part == null && isCameraMoving) ||
            (appState.mode != Modes.EditPose && appState.mode != Modes.Pose &&
                appState.mode != Modes.BuildMode && appState.mode != Modes.BuildGalleryView)) {
            return false;
        }

        // A finger with a nonzero catchOrder is only parked in listeningFingers. Move calls Touch
        // again with catchOrder 0 once that finger moves.
        if (catchOrder > 0) {
            this.listeningFingers.Add(finger);

            if (this.currentBotControl != null) {
                this.currentBotControl.UnHoverAll();
            }

            CloseOpenGizmos();

            return true;
        }

        // This needs currentBotControl, which is set by ActiveStructureChangedEvent.
        int nParts = this.currentBotControl.Parts.Count;

        PartControl tmpPartControl;

        //check through parts to see if the user touched the rotation gizmo
        for (int i = 0; i < nParts; i++) {
            tmpPartControl = this.currentBotControl.Parts[i];
            Poser thatPartsPoser = tmpPartControl.Poser_;
            if (thatPartsPoser != null && thatPartsPoser.TouchGizmo(finger)) {
                this.gizmoPart = thatPartsPoser;
                this.gizmoFinger = finger;
                return true;
            }
        }

        if(partControl == null) {
            partControl = Util.GetPartControlAtScreenPoint(
                    finger.position,
                    ~((1 << LayerMask.NameToLayer("Displacer")) |
                    (1 << LayerMask.NameToLayer("Ignore")))
                );
        }

        if (partControl != null) {

            // When a second finger touches the part already held, the holding finger becomes
            // passFinger. Its next Move ends the grab and lets this touch go to other controllers.
            if (this.activeFingers.Count == 1 && this.activeParts[0] == partControl) {
                this.passFinger = this.activeFingers[0];
                return false;
            }

            //If we are clicking on a blueprint, do nothing.
            if (partControl.blueprint) {
                return false;
            }




            /* RULES OF POSE MODE

            Parts inside the drawer can't be moved. sticking children can't be moved independently of parents. floating parts that are not attached to the bot can't be picked up.*/
            if (!partControl.inDrawer &&
                !partControl.botControl.InSelector &&
                (!partControl.Floating || partControl.ParentPart!=null) &&
                (!partControl.Floating || partControl.grounded) &&
                appState.mode == Modes.EditPose &&
                (partControl.hovering || partControl.Floating)
                ) {
                // Grabbing climbs to the topmost parent so the whole attached chain moves
                // together.
                while (partControl.ParentPart != null) {
                    partControl = partControl.ParentPart;
                }

                Grab(partControl, finger);
                CloseOpenGizmos();

                return true;
            }

            /* POSABLE PARTS IN POSE MODE
            Parts inside the drawer can't be moved. Sticking children can't be moved independently of parents. Floating parts in the air can't be posed.*/
            if (!partControl.inDrawer &&
                !partControl.botControl.InSelector &&
                (!partControl.Floating || partControl.ParentPart!=null) &&
                (!partControl.Floating || partControl.grounded) &&
                appState.mode == Modes.EditPose) {
                StartPose(partControl, finger);
                EventMessenger.SendEvent(new PosingEvent() { isPosing = true });
                this.guiAudio.Play("object_select");

                currentBotControl.UnHoverAll();
                return true;
            }




            /* RULES OF BUILD MODE

                Parts that are in the drawer and can be built onto. placed parts can't be picked up or moved. Blueprinted parts cannot be interacted with */
            if (!partControl.inDrawer &&
                !partControl.botControl.InSelector &&
                (!partControl.Floating || partControl.ParentPart!=null) &&
                (!partControl.Floating || partControl.grounded) && appState.mode == Modes.BuildMode) {
                this.placementController.ClearContext();
                GameObject gRoot = GameObject.FindWithTag(Tags.ROOT);

                this.placementController.SetFocus(gRoot);
                PlacementControl.SetControlsActive(true);
                this.guiAudio.Play("object_select");

                currentBotControl.UnHoverAll();

                return true;
            }

            /* FLOATING PART --------
                Floating parts can be micromoved. */
            if (!partControl.inDrawer &&
                    partControl.Floating &&
                    partControl.ParentPart==null
                ) {
                Grab(partControl, finger);
                currentBotControl.UnHoverAll();
                CloseOpenGizmos();
                return true;
            }
        }

        //hack that lets user rotate grabbed part by touching it.
        else {

            // Reached when the touch hit no part. With exactly one grab and no pose active, a
            // touch within rotateGrabbedDist (2.5 cm) of the grabbed part's screen position starts
            // rotating it.
            if (this.activeFingers.Count == 1 && CountPosing() == 0) {
                //magic for checking distance from touch-point. If it's close to grabbedPart, we rotate
                Vector3 activeScreenPos = editorCamera.WorldToScreenPoint(this.activeParts[0].transform.position);
                // WorldToScreenPoint puts depth in z. It is cleared so only the screen x,y
                // distance counts.
                activeScreenPos.z = 0.0f;

                // The pixel distance is truncated to a whole number before conversion.
                float fingerPartGrabDistInCm = Util.PixelsToCm((int)Vector2.Distance((Vector2)activeScreenPos, finger.position));

                if (fingerPartGrabDistInCm <= rotateGrabbedDist) {
                    this.RotateGrab(this.activeParts[0], finger);
                    return true;
                }
                return false;
            } else if (this.activeFingers.Count == 1) {
                this.passFinger = this.activeFingers[0];
            }
        }

        if (this.currentBotControl != null) {
            this.currentBotControl.UnHoverAll();
            CloseOpenGizmos();
        }
        return false;
        }

    public void CloseOpenGizmos() {
        BotControl currentBotControl = this.currentBotControl;
        int nParts = currentBotControl.Parts.Count;
        for (int i = 0; i < nParts; i++) {
            Poser thatPartsPoser = currentBotControl.Parts[i].poser;
            if (thatPartsPoser != null && thatPartsPoser.IsGizmoOpen()) {
                thatPartsPoser.closeGizmo = true;
            }
        }
    }

    public override bool Tap(Finger finger, int catchOrder) {
        if (catchOrder != 0) return false;

        if (appState.mode != Modes.EditPose && appState.mode != Modes.BuildMode) {
            return false;
        }

        int index = this.activeFingers.IndexOf(finger);
        if (index == -1) {
            index = this.listeningFingers.IndexOf(finger);
            // A finger unknown to this controller still reports the tap as handled.
            if (index == -1) return true;
        }

        // index may have come from listeningFingers, so the last check confirms the finger is
        // really active before tapping.
        if (index >= 0 && index < activeParts.Count &&
                appState.mode != Modes.BuildMode &&
                this.activeParts[index] != null && !this.activeParts[index].inDrawer &&
                this.activeFingers.IndexOf(finger) != -1) {
            this.activeParts[index].Tap();
        }

        return true;
    }

    public override bool Move(Finger finger, int catchOrder) {

        // handle end of grab with more fingers (passing finger along)
        if (finger == this.passFinger) {
            this.End(finger, catchOrder);
            this.passFinger = null;
            return false;
        }

        if (finger == this.gizmoFinger) {
            if (this.gizmoPart.IsGizmoOpen())
                this.gizmoPart.MoveGizmo(finger);
            else {
                this.gizmoFinger = null;
                this.gizmoPart = null;
            }
        }

        if (catchOrder > 0 && finger.part == null) {
            return true;
        }
        int index = this.activeFingers.IndexOf(finger);
        if (index == -1) {
            if (this.listeningFingers.IndexOf(finger) != -1) {
                this.listeningFingers.Remove(finger);

                if (finger.part != null) {
                    return this.Touch(finger, 0, finger.part);
                } else {
                    PartControl partControl = Util.GetPartControlAtScreenPoint(
                        finger.startPosition,
                        ~((1 << LayerMask.NameToLayer("Displacer")) |
                        (1 << LayerMask.NameToLayer("Ignore")) |
                        (1 << LayerMask.NameToLayer("Highlight")))
                    );
                    if (partControl != null) {
                        return this.Touch(finger, 0, partControl);
                    }
                }
            }
            return true;
        }

        PartControl pC = this.activeParts[index];
        // When Pose returns false the entry stops posing but stays in the lists until End removes
        // it.
        if (this.activePosing[index]) {
            if (!pC.Pose(finger)) {
                this.activePosing[index] = false;
                if (this.CountPosing() == 0) {
                    PosingEvent pe = new PosingEvent();
                    pe.isPosing = false;
                    EventMessenger.SendEvent(pe);
                }
            }
        } else if (index == this.rotatingGrabbedFinger) {
            pC.RotateGrab(finger.position, finger.deltaPosition);
        } else {
            pC.Move(finger.position, finger.deltaPosition);
        }
        return true;
    }

    public override bool Stationary(Finger finger, int catchOrder) {
        // A stationary finger is handled as a move, so poses and grabs keep updating while it is
        // held still.
        return this.Move(finger, catchOrder);
    }

    public override bool End(Finger finger, int catchOrder) {
        if (finger == this.gizmoFinger) {
            this.gizmoPart.EndGizmo();
            this.gizmoPart = null;
            this.gizmoFinger = null;
        }
        int index = this.activeFingers.IndexOf(finger);
        if (index == -1) {
            if (this.listeningFingers.IndexOf(finger) != -1) {
                this.listeningFingers.Remove(finger);
            }
            return true;
        }

        PartControl partControl = this.activeParts[index];
        if (this.activePosing[index]) {
            this.EndPose(partControl, finger);
        } else if (index == this.rotatingGrabbedFinger) {
            this.rotatingGrabbedFinger = -1;
            this.activeParts[index].StopRotateGrab();
            this.Remove(finger);
        } else if (partControl != null) {
            this.UnGrab(partControl, finger);
        }

        // This is sent after every End that leaves no pose active, including the end of a plain
        // grab.
        if (CountPosing() == 0) {
            PosingEvent pe = new PosingEvent();
            pe.isPosing = false;
            EventMessenger.SendEvent(pe);
        }

        return true;
    }

    public void Grab(PartControl partControl, Finger finger) {
        int index = this.activeParts.IndexOf(partControl);
        // A part is held by at most one finger. Repeat grabs are ignored.
        if (index != -1) return;
        this.Add(partControl, finger, false);
        partControl.Grab(finger.position);
    }

    public void UnGrab(PartControl partControl, Finger finger) {
        // A pending rotate entry is removed first, so its finger and part leave all three lists
        // before the grabbing finger does.
        if (rotatingGrabbedFinger != -1) {
            this.activeParts[rotatingGrabbedFinger].StopRotateGrab();
            this.Remove(this.activeFingers[rotatingGrabbedFinger]);
            rotatingGrabbedFinger = -1;
        }
        this.Remove(finger);
        partControl.Drop();
    }

    public void RotateGrab(PartControl partControl, Finger finger) {
        this.Add(partControl, finger, false);
        // The rotate entry was just appended, so its index is Count - 1.
        this.rotatingGrabbedFinger = this.activeFingers.Count - 1;
    }

    public void StartPose(PartControl partControl, Finger finger) {
        int index = this.activeParts.IndexOf(partControl);
        if (index == -1) {
            this.Add(partControl, finger, true);
            partControl.ActivatePose(finger);
        }
    }

    public void EndPose(PartControl partControl, Finger finger) {
        this.Remove(finger);
        partControl.poser.DeactivatePose();
        partControl.CleanTransforms();
    }

    public void Add(PartControl partControl, Finger finger, bool posing) {
        this.activeFingers.Add(finger);
        this.activeParts.Add(partControl);
        this.activePosing.Add(posing);
    }

    public void Remove(Finger finger) {
        int index = this.activeFingers.IndexOf(finger);
        // The finger must be present. An index of -1 makes RemoveAt throw
        // ArgumentOutOfRangeException.
        this.activeFingers.RemoveAt(index);
        this.activeParts.RemoveAt(index);
        this.activePosing.RemoveAt(index);
    }

    public int CountPosing() {
        int posing = 0;
        foreach (bool currently in this.activePosing)
            if (currently) posing++;
        return posing;
    }

}

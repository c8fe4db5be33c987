/*
 * Drives the editor camera from touch, mouse-wheel and scripted input, mostly by translating,
 * orbiting and tilting the current structure through its BotControl while the camera itself stays
 * put. Input events arrive through the Controller overrides (Touch, Move, Stationary, End, Tap),
 * which keep up to two active fingers. MoveCamera turns one finger into orbit and tilt and two
 * fingers into pan and pinch zoom. Update runs each frame to advance the animated zoom, orbit and
 * tilt curves set by PanTo and CorrectZoom, to leave detail mode after a sustained pinch-in, and
 * to step the detail-mode transition. Start must run before input arrives, because it fills the
 * component, camera and grid cube references and subscribes to the structure, mode and posing
 * events.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CameraController : Controller
{
    public GUIController guiController;

    /// <summary>
    /// Seconds a two-finger pinch-in must be held in detail mode before Update calls
    /// ExitDetailMode.
    /// </summary>
    private float zoomingOutTime = 0.15f;
    /// <summary>
    /// Fingers that currently steer the camera. Touch and Move add fingers only while fewer than
    /// two are held, so the list's order decides which finger is treated as the second one in
    /// MoveCamera.
    /// </summary>
    public List<Finger> activeFingers = new List<Finger>();
    /// <summary>
    /// Read in MoveCamera as an extra source for single-finger orbiting. End and the detail-exit
    /// loop in Update remove fingers from it.
    /// </summary>
    public List<Finger> listeningFingers = new List<Finger>();
    private BotControl currentBotControl;
    private GameObject currentBot;
    private bool zooming;
    private bool zoomingOut;
    private bool panning;
    private float zoomingOutTimer;
    private float zoomTime = 3f;
    private Curve zoomCurve;
    private Curve orbitCurve;
    private float lastOrbitAngle;
    private Curve tiltCurve;
    private float lastTiltAngle;
    private float initialPinchDist;
    private float currentPinchDist;
    private float initialZoom;
    /// <summary>
    /// Hysteresis band as a fraction of screen width. The tracked pinch distance only follows the
    /// fingers once they move more than 1% of the width past it.
    /// </summary>
    private float pinchBuffer = 0.01f;
    private float zoomScale = 10f;
    /// <summary>
    /// Scale for single-finger rotation. At 60 fps, a 10 px drag on a 1000 px wide screen gives 10
    /// * (1/60) * 12000 / 1000 = 2 degrees.
    /// </summary>
    private float rotateRate = 12000f;
    /// <summary>
    /// Absolute world z values set by SetMaxZ: the resting z that CorrectZoom animates to, and the
    /// farthest z a zoom-out may push the structure to.
    /// </summary>
    private float cameraTargetZ = 1f;
    public float cameraMaxZ = 1f;
    private bool mousePanning;
    private Vector2 lastMousePosition;

    // If detailed view is transitioning
    private bool enteringDetailMode;
    private bool exitingDetailMode;
    public PartControl activePart;
    private Vector3 activeBotOriginalPosition;
    private Quaternion activeBotOriginalRotation;
    private Vector3 cubeOriginalPosition;
    private Vector3 activePartDetailPosition;
    private Quaternion activeBotDetailRotation;
    /// <summary>
    /// Distance the structure travelled on entering detail mode. The exit transition divides by it
    /// to pace the return rotation.
    /// </summary>
    private float distToOriginalPos;
    private float detailCameraDist;
    private Vector3 detailCameraVelocity;
    private Vector3 detailCubeVelocity;
    private float detailCameraPadding = 0.5f;
    private float detailCameraSpeed = 0.3f;

    private GridCube gridCube;
    private Camera editorCamera;
    private StateControl appState;

    private bool userIsPosing;

    public void Start()
    {
        // These lookups assume the tagged grid cube and main camera exist in the scene when Start
        // runs.
        appState = GetComponent<StateControl>();
        guiController = GetComponent<GUIController>();
        gridCube = GameObject.FindWithTag(Tags.GRID_CUBE).GetComponent<GridCube>();
        GameObject camera = GameObject.FindWithTag(Tags.MAIN_CAMERA);
        editorCamera = camera.GetComponent<Camera>();
        cameraMaxZ = CameraConstants.cameraEmptyMaxZ;

        EventMessenger.AddListener<ActiveStructureChangedEvent>(OnActiveStructureChanged);
        EventMessenger.AddListener<ApplicationStateChangeEvent>(OnApplicationModeChanged);
        EventMessenger.AddListener<PosingEvent>(OnPosingStatusChanged);
    }

    public void OnPosingStatusChanged(PosingEvent eventInfo)
    {
        userIsPosing = eventInfo.isPosing;
    }

    public void OnActiveStructureChanged(ActiveStructureChangedEvent eventInfo)
    {
        // The bounds used by zoom and pan come from the new structure, so the z limits are
        // recomputed whenever it changes.
        currentBotControl = eventInfo.newBotControl;
        if (currentBotControl != null)
        {
            currentBot = currentBotControl.gameObject;
            if (currentBotControl.IsEmpty)
            {
                SetMaxZ();
            }
            else
            {
                cameraMaxZ = CameraConstants.cameraEmptyMaxZ;
            }
        }
        else
        {
            currentBot = null;
        }
        if (currentBotControl != null && currentBotControl.InConstruction)
        {
            SetMaxZ();
        }
    }

    public void OnApplicationModeChanged(ApplicationStateChangeEvent eventInfo)
    {
        if(eventInfo.fromMode == Modes.DETAIL)
        {
            ChangeFromDetail();
        }
        else if(eventInfo.toMode == Modes.DETAIL)
        {
            ChangeToDetail();
        }
    }

    void ChangeToDetail()
    {
        // Widescreen factor relative to 4:3, never below 1. For example, 1920x1080 gives 1.778 /
        // 1.333 = 1.333, while 1024x768 gives 1.
        float aspectRatio = Mathf.Max(1, (1f * Screen.width / Screen.height) / (4f / 3f));

        Vector3 partExtents = activePart.GetComponent<Collider>().bounds.extents;
        // A rough size for the part: the sum of its three half-extents times 1.5. A part with
        // extents (1,1,1) gets 4.5.
        float maxBound = (partExtents.x + partExtents.y + partExtents.z) * 1.5f;
        // The constant converts degrees to radians. With a 60 degree field of view, aspect factor
        // 1 and the part above: tan(30°) * (4.5 + 0.5) ≈ 2.89 units in front of the camera.
        detailCameraDist = Mathf.Tan(0.01745329251f * (editorCamera.fieldOfView/2)) * ((maxBound / aspectRatio) + detailCameraPadding);

        // The pose before the transition is saved so ChangeFromDetail and UpdateDetailCamera can
        // bring the structure back to it.
        activeBotOriginalPosition = currentBot.transform.position;
        activeBotOriginalRotation = currentBot.transform.rotation;
        cubeOriginalPosition = gridCube.transform.position;

        activePartDetailPosition = editorCamera.transform.position + new Vector3(0, 0, detailCameraDist);

        enteringDetailMode = true;
        exitingDetailMode = false;
        // Setting appState.transition marks the move as running. UpdateDetailCamera clears it when
        // the part arrives.
        appState.transition = true;
    }

    void ChangeFromDetail()
    {
        // activePart is cleared here, so any code that runs after leaving detail mode must not
        // rely on it.
        activePart.DeactivateDisplacer();
        activePart = null;
        // The rotation the user ended detail mode with is the start point for the slerp back to
        // the original rotation.
        activeBotDetailRotation = currentBot.transform.rotation;
        exitingDetailMode = true;
        enteringDetailMode = false;
        appState.transition = true;
    }

    private void UpdateDetailCamera()
    {
        Vector3 oldPosition = Vector3.zero;
        Vector3 newPosition = Vector3.zero;
        float velocity = 0;

        if (currentBot != null && enteringDetailMode)
        {
            oldPosition = currentBot.transform.position;
            // The whole structure is shifted by the same offset that would bring the active part
            // onto its detail position, which keeps the part's position relative to the structure
            // unchanged.
            newPosition = activePartDetailPosition + (oldPosition - activePart.transform.position);
            currentBotControl.CameraTranslate(Vector3.SmoothDamp(oldPosition, newPosition, ref detailCameraVelocity, detailCameraSpeed) - currentBot.transform.position);

            // Despite its name, this is the distance the part still has to go. The transition ends
            // once it is within 0.05 units.
            velocity = (activePartDetailPosition - activePart.transform.position).magnitude;

            // The displacer is switched off during the move and switched back on with true once
            // the part has arrived.
            activePart.ActivateDisplacer(false);

            if (velocity <= 0.05f)
            {
                enteringDetailMode = false;
                appState.transition = false;
                activePart.ActivateDisplacer(true);
                currentBotControl.ResetFocus();
                currentBotControl.FocusPart(activePart);

                detailCameraVelocity = Vector3.zero;
                // Saved as the denominator for the exit slerp. If the structure did not move, it
                // is zero.
                distToOriginalPos = (currentBot.transform.position - activeBotOriginalPosition).magnitude;
            }
        }

        if (currentBot != null && exitingDetailMode)
        {
            oldPosition = currentBot.transform.position;
            newPosition = activeBotOriginalPosition;
            currentBotControl.CameraTranslate(Vector3.SmoothDamp(oldPosition, newPosition, ref detailCameraVelocity, detailCameraSpeed) - currentBot.transform.position);

            velocity = (currentBot.transform.position - activeBotOriginalPosition).magnitude;
            // The rotation blends by the fraction of the way already covered. For example, with 2
            // units in total and 0.5 left, the weight is 1 - 0.25 = 0.75.
            currentBot.transform.rotation = Quaternion.Slerp(activeBotDetailRotation, activeBotOriginalRotation, 1f - (velocity / distToOriginalPos));

            if(velocity <= 0.05f)
            {
                exitingDetailMode = false;
                appState.transition = false;
                detailCameraVelocity = Vector3.zero;
                // Resetting the SmoothDamp velocities lets the next transition start from rest.
                detailCubeVelocity = Vector3.zero;
            }
        }
    }

    public void Update()
    {
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll != 0)
        {
            // Scrolling up gives a positive axis value, which becomes a negative direction and so
            // a zoom-in toward the pointer.
            Zoom(-scroll, Input.mousePosition, 0.045f);
        }

        if (appState.mode == Modes.DETAIL)
        {
            // zoomingOut is set by MoveCamera when two fingers move together. The timer only
            // builds up while that pinch-in continues from frame to frame.
            if (zooming == true && zoomingOut == true)
            {
                zoomingOutTimer += Time.deltaTime;
                if (zoomingOutTimer >= zoomingOutTime)
                {
                    appState.ExitDetailMode();
                    Finger finger = null;
                    // The loops run backwards because End removes the finger from the very lists
                    // being walked.
                    for (int i = activeFingers.Count - 1; i >= 0; --i)
                    {
                        finger = activeFingers[i];
                        End(finger, 0);
                    }
                    for (int i = listeningFingers.Count - 1; i >= 0; --i)
                    {
                        finger = listeningFingers[i];
                        End(finger, 0);
                    }
                }
            }
            else
            {
                zoomingOutTimer = 0;
            }
        }
        // Not in detail
        else
        {
            zoomingOutTimer = 0;
        }

        if (appState.InEditor || appState.mode == Modes.FROZEN)
        {
            if (zoomCurve != null)
            {
                // Only the z part of the curve is applied, so CorrectZoom changes depth but leaves
                // the x and y pan alone.
                Vector3 zDelta = zoomCurve.VVector3() - currentBotControl.GetTransform().position;
                currentBotControl.CameraTranslate(new Vector3(0f, 0f, zDelta.z));
                if(zoomCurve.Position(Time.time) >= 1f)
                {
                    zoomCurve = null;
                }
            }
            float angle = 0f;
            float delta = 0f;
            if (orbitCurve != null)
            {
                // The curves give the total angle so far. Applying only the change since last
                // frame lets the user's own orbiting mix in without being overwritten.
                angle = orbitCurve.V();
                delta = angle - lastOrbitAngle;
                lastOrbitAngle = angle;
                currentBotControl.CameraOrbit(delta);

                if (orbitCurve.Position() >= 1f)
                {
                    orbitCurve = null;
                }
            }
            if (tiltCurve != null)
            {
                angle = tiltCurve.V();
                delta = angle - lastTiltAngle;
                lastTiltAngle = angle;
                currentBotControl.CameraTilt(delta);

                if (tiltCurve.Position() >= 1f)
                {
                    tiltCurve = null;
                }
            }
        }
        else
        {
            // Leaving the editor or frozen modes drops any unfinished animation instead of
            // resuming it later.
            zoomCurve = null;
            orbitCurve = null;
            tiltCurve = null;
        }

        UpdateDetailCamera();
    }

    //interpolator pan test
    public void PanTo(Vector3 position, float time, bool stopWhenOnScreen)
    {
        // Direction from the structure's origin to the target point, in world space.
        Vector3 botTargetPosition = position - currentBot.transform.position;

        //Angle for y rotation
        float c = Vector3.Dot(Vector3.forward, currentBot.transform.up);
        float orbitAngle;
        // When the structure's up axis lines up with world forward, projecting forward onto its
        // plane gives a zero vector, so world down or up is used as the reference instead.
        if (c == 1)
        {
            orbitAngle = Vector3.Angle(Vector3.ProjectOnPlane(-Vector3.up, currentBot.transform.up), Vector3.ProjectOnPlane(botTargetPosition, currentBot.transform.up));
        }
        else if (c == -1)
        {
            orbitAngle = Vector3.Angle(Vector3.ProjectOnPlane(Vector3.up, currentBot.transform.up), Vector3.ProjectOnPlane(botTargetPosition, currentBot.transform.up));
        }
        else
        {
            orbitAngle = Vector3.Angle(Vector3.ProjectOnPlane(Vector3.forward, currentBot.transform.up), Vector3.ProjectOnPlane(botTargetPosition, currentBot.transform.up));
        }

        if (stopWhenOnScreen)
        {
            float cameraFOVRadians = editorCamera.fieldOfView * Mathf.Deg2Rad;
            // Converts vertical field of view to horizontal. For 60° at 16:9, 2 * atan(tan 30° *
            // 1.778) ≈ 91.5°.
            float horizFOV = 2f * Mathf.Atan(Mathf.Tan(cameraFOVRadians / 2f) *
                                             editorCamera.aspect);
            float horizFOVDegrees = Mathf.Rad2Deg * horizFOV;
            // The orbit is shortened by up to 45% of the horizontal view, but never past zero. A
            // 30° orbit with a 41° allowance becomes 0, and a 60° orbit becomes about 18.8°.
            orbitAngle -= Mathf.Min(horizFOVDegrees*0.45f, Mathf.Abs(orbitAngle)) * Mathf.Sign(orbitAngle);
        }

        //Determine sign of orbitAngle
        if (Vector3.Dot(Vector3.right, botTargetPosition) > 0.0f)
        {
            orbitAngle *= -1;
        }

        orbitCurve = new LinearInterpol(0, orbitAngle, time);
        orbitCurve.timeWarp = Interpol.SineSlowStartEnd;
        // Update applies curve values as deltas from lastOrbitAngle, so it has to start at the
        // curve's zero.
        lastOrbitAngle = 0;

        //Angle for x rotation
        float tiltAngle = Vector3.Angle(Vector3.forward, currentBot.transform.up) - Vector3.Angle(botTargetPosition, currentBot.transform.up);
        if (stopWhenOnScreen)
        {
            float fov = editorCamera.fieldOfView;
            tiltAngle -= Mathf.Min(fov * 0.45f, Mathf.Abs(tiltAngle)) * Mathf.Sign(tiltAngle);
        }
        tiltCurve = new LinearInterpol(0, tiltAngle, time);
        tiltCurve.timeWarp = Interpol.SineSlowStartEnd;
        lastTiltAngle = 0;
    }

    public void PanTo(Vector3 position, float time)
    {
        PanTo(position, time, false);
    }

    override public bool Touch(Finger finger, int catchOrder)
    {
		// Returning false in these modes leaves the touch for other controllers.
		if(appState.mode == Modes.SELECTION || appState.mode == Modes.VARIATIONS || appState.mode == Modes.PAINT) {
			return false;
		}

        // Accept single finger touches from all over the screen!
        // This way we have greater range for acceptable panning finger starts
        // Panning is more limited than rotation.
        // Assigning as "active" fingers at Touch allows us to pan and rotate at once
        if (!userIsPosing && catchOrder == 0 && activeFingers.Count < 2 && typeof(StateControl) != null)
        {
            activeFingers.Add(finger);
            EventMessenger.SendEvent(new MovingCameraEvent { isMoving = true });
            // The second finger sets the starting pinch distance as a fraction of screen width.
            // That baseline is used by the hysteresis in MoveCamera while panning.
            if (activeFingers.Count == 2)
            {
                float pinchDist =  Vector2.Distance(activeFingers[0].position, activeFingers[1].position);
                pinchDist /= Screen.width;
                currentPinchDist = Mathf.Abs(pinchDist);
            }

            if (appState.InEditor || appState.mode == Modes.FROZEN)
            {
                guiController.ReOpenPartDrawer();
            }

            // A new touch cancels any PanTo animation, so the user's gesture takes over at once.
            orbitCurve = null;
            tiltCurve = null;
            
            return true;
        }
        // Touches are consumed even when they are not taken as camera fingers.
        return true;
    }

    override public bool Move(Finger finger, int catchOrder)
    {
        if (catchOrder != 0)
        {
            return true;
        }

        // MoveCamera instructs us to treat the finger as legit or not
        if (!userIsPosing && activeFingers.IndexOf(finger) == -1 && activeFingers.Count < 2)
        {
            activeFingers.Add(finger);
            EventMessenger.SendEvent(new MovingCameraEvent { isMoving = true });
        }
        // Actually Move the Camera if finger is "active" 
        else if (activeFingers.IndexOf(finger) != -1)
        {
            MoveCamera(finger);
        }
        return true;
    }

    override public bool Stationary(Finger finger, int catchOrder)
    {
        // A held finger runs through the same path as a moving one, so two-finger zoom logic is
        // checked even on frames when one finger is still.
        return Move(finger, catchOrder);
    }

    override public bool End(Finger finger, int catchOrder)
    {
        activeFingers.Remove(finger);
        listeningFingers.Remove(finger);
        if (activeFingers.Count == 0)
        {
            EventMessenger.SendEvent(new MovingCameraEvent { isMoving = false });
        }
        // With fewer than two fingers, the gesture flags are cleared. This also stops the
        // detail-mode zoom-out timer in Update.
        if (activeFingers.Count < 2)
        {
            zooming = false;
            panning = false;
        }
        return true;
    }

    override public bool Tap(Finger finger, int catchOrder)
    {
        // Only the first controller to catch a tap closes the gizmos.
        if (catchOrder > 0)
        {
            return true;
        }
        appState.CloseGizmos();
        return true;
    }

    public bool MoveCamera(Finger finger)
    {
        // Gestures are ignored while the detail transition animates the structure, so they cannot
        // fight the SmoothDamp motion.
        if (enteringDetailMode || exitingDetailMode || mousePanning)
        {
            return false;
        }

        // Two-finger work runs only when the second listed finger reports, so pan and zoom are
        // computed once per pair rather than once for each finger.
        if (activeFingers.Count == 2 && activeFingers.IndexOf(finger) == 1)
        {
            // Zoom & Rotate around the Bot
            Finger otherFinger = activeFingers[0];
            // How much the finger spacing changed this frame: current distance minus last frame's
            // distance.
            float pinchDist =
                Vector2.Distance(finger.position, otherFinger.position) -
                Vector2.Distance(finger.position - finger.deltaPosition,
                                 otherFinger.position - otherFinger.deltaPosition);
            pinchDist /= Screen.width;

            float pinchAbs = Mathf.Abs(pinchDist);
            float pinchAvgDist = Vector2.Distance(finger.position, otherFinger.position) / Screen.width;
            {
                if (appState.InEditor || appState.mode == Modes.FROZEN)
                {
                    // Panning needs both fingers to move. It shifts by the change in the midpoint
                    // between the fingers.
                    if (finger.deltaPosition.sqrMagnitude > 0.0f && otherFinger.deltaPosition.sqrMagnitude > 0.0f)
                    {
                        Pan((finger.position - finger.deltaPosition + (otherFinger.position - otherFinger.deltaPosition)) / 2, (finger.position + otherFinger.position) / 2);
                        if (panning != true)
                        {
                            panning = true;
                        }
                    }
                    else
                    {
                        panning = false;
                    }


                }
                // Without a pan, any growth in spacing zooms in. During a pan, the average spacing
                // must pass the tracked baseline by pinchBuffer, so small changes in spacing while
                // dragging don't zoom.
                if ((panning == false && pinchDist > 0) ||
                    (panning == true && pinchAvgDist > currentPinchDist + pinchBuffer))
                {
                    if (zooming != true)
                    {
                        zooming = true;
                    }
                    // In detail and construction modes no zoom is applied, but the zooming flags
                    // are still set. That is how a pinch-in in detail mode reaches the exit timer
                    // in Update.
                    if (appState.mode != Modes.DETAIL && appState.mode != Modes.CONSTRUCTION)
                    {
                        Zoom(-1, (finger.position + otherFinger.position) / 2, pinchAbs);
                    }
                    zoomingOut = false;
                    if (panning)
                    {
                        // The baseline moves to one buffer width behind the fingers. For example,
                        // a baseline of 0.30 and a spread of 0.33 give a new baseline of 0.32.
                        currentPinchDist += pinchAvgDist - (currentPinchDist + pinchBuffer);
                    }
                    return true;
                }
                else if ((panning == false && pinchDist < 0) ||
                         (panning == true && pinchAvgDist < currentPinchDist - pinchBuffer))
                {
                    if (zooming != true)
                    {
                        zooming = true;
                    }
                    if (appState.mode != Modes.DETAIL && appState.mode != Modes.CONSTRUCTION)
                    {
                        Zoom(1, (finger.position + otherFinger.position) / 2, pinchAbs);
                    }
                    zoomingOut = true;
                    if (panning)
                    {
                        currentPinchDist += pinchAvgDist - (currentPinchDist - pinchBuffer);
                    }
                    return true;
                }
                else
                {
                    if (zooming != false)
                    {
                        zooming = false;
                    }
                }
            }
        }
        else if (activeFingers.Count == 1)
        {
            // Orbit and Tilt the camera around the bot
            if (activeFingers.IndexOf(finger) != -1 || listeningFingers.IndexOf(finger) != -1)
            {
                if (appState.mode != Modes.DETAIL)
                {
                    if (appState.mode == Modes.CONSTRUCTION)
                    {
                        // In construction mode the structure turns itself rather than the camera
                        // orbiting it.
                        currentBotControl.BotOrbit(-finger.deltaPosition.x * Time.deltaTime * rotateRate / Screen.width);
                        currentBotControl.BotTilt(finger.deltaPosition.y * Time.deltaTime * rotateRate / Screen.width);
                    }
                    else
                    {
                        currentBotControl.CameraOrbit(-finger.deltaPosition.x * Time.deltaTime * rotateRate / Screen.width);
                        currentBotControl.CameraTilt(finger.deltaPosition.y * Time.deltaTime * rotateRate / Screen.width);
                    }
                }
                else
                {
                    // In detail mode the structure turns about the focused part, so that part
                    // stays in front of the camera.
                    currentBotControl.BotOrbit(-finger.deltaPosition.x * Time.deltaTime * rotateRate / Screen.width, activePart.transform.position);
                    currentBotControl.BotTilt(finger.deltaPosition.y * Time.deltaTime * rotateRate / Screen.width, activePart.transform.position);
                }
            }

        }
        return true;
    }

    // Pan the camera between position0 and position1
    // positions are in screen points
    public void Pan(Vector2 position0, Vector2 position1)
    {
        // Bounds are needed below, so an empty structure cannot be panned.
        if (currentBotControl.IsEmpty) { return; }
        SetMaxZ();

        // Bound on coordinates that the camera can see, in world coords
        Vector3 position0World = Util.GetPointInPlane(new Plane(-Vector3.forward, currentBot.transform.position), position1);
        Vector3 position1World = Util.GetPointInPlane(new Plane(-Vector3.forward, currentBot.transform.position), position0);

        // Delta amount that we want to move, in world coords
        Vector3 delta = position0World - position1World;

        // Bound on coordinates of the bounds of the MachineStructure
        Bounds botBounds = currentBotControl.GetBounds();

        // 0 at the nearest zoom and 1 at the farthest.
        float zDistDeltaNormalized = (Vector3.Distance(currentBot.transform.position, editorCamera.transform.position) - CameraConstants.minZoom) / (CameraConstants.maxZoom - CameraConstants.minZoom);

        float zoomPerc = 0.5f;

        // The bounds box shrinks toward its centre as zoom distance grows. At 0 it is the full
        // bounds, and at 1 it collapses to the centre, so a zoomed-out view allows less panning.
        Vector3 minOffset = botBounds.min + (botBounds.size * zDistDeltaNormalized * zoomPerc);
        Vector3 maxOffset = botBounds.max - (botBounds.size * zDistDeltaNormalized * zoomPerc);

        // Screen bounds of the bot
        Vector2 botViewMax = editorCamera.WorldToViewportPoint(maxOffset);
        Vector2 botViewMin = editorCamera.WorldToViewportPoint(minOffset);
        Vector2 botViewMaxAfterDelta = editorCamera.WorldToViewportPoint(maxOffset + delta);
        Vector2 botViewMinAfterDelta = editorCamera.WorldToViewportPoint(minOffset + delta);

        // Each axis is checked so that the shrunk box's near edge never passes the viewport centre
        // at 0.5.
        if (delta.x > 0 && botViewMinAfterDelta.x > 0.5f)
        {
            // The int cast makes the factor all-or-nothing. A ratio of 0.7 becomes 0 and cancels
            // this axis's move, while a ratio of 1 or more keeps it whole.
            delta.x *= Mathf.Clamp((int)((0.5f - botViewMin.x) / (botViewMinAfterDelta.x - botViewMin.x)), 0, 1);
        }
        if (delta.y > 0 && botViewMinAfterDelta.y > 0.5f)
        {
            delta.y *= Mathf.Clamp((int)((0.5f - botViewMin.y) / (botViewMinAfterDelta.y - botViewMin.y)), 0, 1);
        }

        if (delta.x < 0 && botViewMaxAfterDelta.x < 0.5f)
        {
            delta.x *= Mathf.Clamp((int)((botViewMax.x - 0.5f) / (botViewMax.x - botViewMaxAfterDelta.x)), 0, 1);
        }

        if (delta.y < 0 && botViewMaxAfterDelta.y < 0.5f)
        {
            delta.y *= Mathf.Clamp((int)((botViewMax.y - 0.5f) / (botViewMax.y - botViewMaxAfterDelta.y)), 0, 1);
        }


        currentBotControl.CameraTranslate(delta);
    }

    // Zoom the camera in the camera's z axis
    public void Zoom(float direction, Vector2 position, float amount)
    {
        // With no structure there is nothing to translate.
        if (appState.mode == Modes.VARIATIONS || currentBotControl == null)
        {
            return;
        }
        SetMaxZ();

        Vector3 currentCameraCenterPoint = Vector3.zero;
        // When zooming out in modify mode, the centre of mass is used as the reference.
        if (direction > 0.0f && appState.mode == Modes.MODIFY)
        {
            // zoom away from selected part / center of mass
            currentCameraCenterPoint = currentBotControl.ComputeCenterOfMass();
        }
        else if (currentBotControl.IsEmpty)
        {
            currentCameraCenterPoint = currentBotControl.GetTransform().position;
        }
        else
        {
            // Else, zoom toward and away from root part
            currentCameraCenterPoint = currentBotControl.RootPart.GetTransform().position;
        }
        Plane centerParallelToScreen = new Plane(-Vector3.forward, currentCameraCenterPoint.z);
        Ray ray = editorCamera.ScreenPointToRay(position);
        float d = 0f;
        // The ray misses only when it runs parallel to or away from the plane. In that case the
        // zoom is skipped.
        if (!centerParallelToScreen.Raycast(ray, out d))
        {
            Debug.Log("Zoom raycast failed.");
            return;
        }
        Vector3 directionToMouseInWorldSpace = Vector3.zero;
        directionToMouseInWorldSpace = ray.GetPoint(d);

        if (currentBotControl.IsEmpty)
        {
            directionToMouseInWorldSpace = currentCameraCenterPoint;
        }
        else
        {
            Bounds botBounds = currentBotControl.GetBounds();
            // The zoom target under the pointer is clamped to the structure's x and y bounds, so
            // zooming in over empty space still pulls toward the structure.
            directionToMouseInWorldSpace.x = Mathf.Clamp(directionToMouseInWorldSpace.x, botBounds.min.x, botBounds.max.x);
            directionToMouseInWorldSpace.y = Mathf.Clamp(directionToMouseInWorldSpace.y, botBounds.min.y, botBounds.max.y);

        }

        Vector3 delta = new Vector3();
        Vector3 destination = new Vector3();

        if (direction > 0.0f)
        {
            destination = editorCamera.transform.position;
            destination.z = cameraMaxZ;
            // Zooming out moves toward a point at cameraMaxZ. ClampMagnitude turns any offset
            // longer than 1 into a unit direction, then it is scaled by speed, gesture size and
            // frame time.
            delta = Vector3.ClampMagnitude(destination - currentCameraCenterPoint, 1) * CameraConstants.pinchSpeed * amount * Time.deltaTime;
            // The second clamp stops the step from going past the destination.
            delta = Vector3.ClampMagnitude(delta, Vector3.Distance(destination, currentCameraCenterPoint));
        }
        else
        {
            // Zooming in aims at the point one unit in front of the camera, which is also the
            // nearest z that PinchZoom allows.
            destination = editorCamera.transform.position + new Vector3(0, 0, 1);
            delta = Vector3.ClampMagnitude(destination - directionToMouseInWorldSpace, 1) * CameraConstants.pinchSpeed * amount * Time.deltaTime;
            delta = Vector3.ClampMagnitude(delta, Vector3.Distance(destination, directionToMouseInWorldSpace));
        }

        currentBotControl.CameraTranslate(delta);

        // A manual zoom cancels any CorrectZoom animation still running.
        if (zoomCurve != null)
        {
            zoomCurve = null;
        }
    }

    /// <summary>
    /// Maps the pinch to an absolute depth. Callers must pass initial = true on the first call so
    /// the starting spacing and z are recorded.
    /// </summary>
    public void PinchZoom(Vector2 position0, Vector2 position1, bool initial)
    {
        if (appState.mode == Modes.VARIATIONS || currentBotControl.IsEmpty)
        {
            return;
        }
        SetMaxZ();

        Ray positionsMidpoint = editorCamera.ScreenPointToRay((position0 + position1) * 0.5f);

        float d = 0f;
        Plane centerParallelToScreen = new Plane(-Vector3.forward, currentBotControl.RootPart.GetTransform().position.z);
        if (!centerParallelToScreen.Raycast(positionsMidpoint, out d))
        {
            Debug.Log("Zoom raycast failed.");
            return;
        }
        Vector3 directionToMouseInWorldSpace = positionsMidpoint.GetPoint(d);

        Bounds botBounds = currentBotControl.GetBounds();
        directionToMouseInWorldSpace.x = Mathf.Clamp(directionToMouseInWorldSpace.x, botBounds.min.x, botBounds.max.x);
        directionToMouseInWorldSpace.y = Mathf.Clamp(directionToMouseInWorldSpace.y, botBounds.min.y, botBounds.max.y);

        float pinchDist = Vector2.Distance(position0, position1) / Screen.width;

        if (initial)
        {
            initialPinchDist = pinchDist;
            currentPinchDist = pinchDist;
            initialZoom = currentBotControl.GetTransform().position.z;
        }

        float previousPinchDist = currentPinchDist;
        if (pinchDist > currentPinchDist + pinchBuffer)
        {
            // The tracked distance trails the fingers by one buffer width. A spread of 0.40 from a
            // baseline of 0.20 gives 0.39.
            currentPinchDist += pinchDist - (currentPinchDist + pinchBuffer);
        }
        else if (pinchDist < currentPinchDist - pinchBuffer)
        {
            currentPinchDist += pinchDist - (currentPinchDist - pinchBuffer);
        }
        float pinchAmount = (currentPinchDist - initialPinchDist);
        // Continuing the example, with initial spacing 0.20 the pinch amount is 0.19, so the
        // structure's z becomes initialZoom - 1.9.
        float newZ = initialZoom - (pinchAmount * zoomScale);
        // The target z is kept between one unit in front of the camera and cameraMaxZ.
        newZ = Mathf.Clamp(newZ, editorCamera.transform.position.z + 1f, cameraMaxZ);

        float zDeltaNormalized = newZ - currentBotControl.GetTransform().position.z;
        Vector3 delta = Vector3.zero;

        if (pinchDist > previousPinchDist + pinchBuffer)
        {
            // The direction toward the point just in front of the camera, so spreading the fingers
            // pulls the part under them in.
            delta = (editorCamera.transform.position + Vector3.forward) - (directionToMouseInWorldSpace);
        }
        else if (pinchDist < previousPinchDist - pinchBuffer)
        {
            //We need to special case this, since by limiting at a given zoom by zooming in, 
            //if the directionToMouseInWorldSpace outside it will cause the camera to move back a ways before moving in
            //if the directionToMouseInWorldSpace is inside, zooming in has no effect
            Vector3 cameraBasePoint = editorCamera.transform.position;
            cameraBasePoint.z = cameraMaxZ;
            delta = (currentBotControl.RootPart.GetTransform().position - cameraBasePoint);

        }

        //normalize the z movement
        if (delta.z != 0)
        {
            // The direction is scaled so that its z part equals the required depth change, and x
            // and y move in the same proportion. A delta with no z part skips the translate.
            float scale = (zDeltaNormalized / delta.z);
            delta *= scale;
            currentBotControl.CameraTranslate(delta);
        }

        if (zoomCurve != null)
        {
            zoomCurve = null;
        }
    }

    public void CorrectZoom()
    {
        // CorrectZoom recomputes the limits, then animates over zoomTime from the structure's
        // current position to the origin at cameraTargetZ. Update applies only the z part.
        Vector3 targetPosition = CameraConstants.origin;
        SetMaxZ();
        targetPosition.z = cameraTargetZ;
        zoomCurve = new LinearInterpol(currentBotControl.GetTransform().position, targetPosition, zoomTime);
        zoomCurve.timeWarp = Interpol.SineSlowStartEnd;
    }

    public void SetMaxZ()
    {
        if (currentBotControl == null)
        {
            return;
        }

        if (currentBotControl.IsEmpty)
        {
            // An empty structure has no bounds, so the fixed minimum and maximum zoom distances
            // from the camera are used.
            cameraTargetZ = editorCamera.transform.position.z + CameraConstants.minZoom;
            cameraMaxZ = editorCamera.transform.position.z + CameraConstants.maxZoom;
            return;
        }
        
        Bounds botBounds = currentBotControl.GetBounds();
        Vector3 botCenterPoint = currentBotControl.GetCenter();
        // The larger distance from the centre to either side, so an off-centre structure still
        // fits on both sides.
        float xMaxLength = Mathf.Max(botBounds.max.x - botCenterPoint.x, botCenterPoint.x - botBounds.min.x);
        float yMaxLength = Mathf.Max(botBounds.max.y - botCenterPoint.y, botCenterPoint.y - botBounds.min.y);
        float zoomToFitInY = CameraConstants.vZoomFactor * yMaxLength;
        float zoomToFitInX = CameraConstants.hZoomFactor * xMaxLength;

        if (currentBotControl.InConstruction)
        {
            cameraTargetZ = editorCamera.transform.position.z + (CameraConstants.minZoom * 1.5f);
        }
        else
        {
            // The fit distance is the larger of the horizontal and vertical needs plus padding,
            // clamped to between minZoom and maxZoom in front of the camera.
            cameraTargetZ = Mathf.Clamp(editorCamera.transform.position.z + (Mathf.Max(zoomToFitInY, zoomToFitInX) + CameraConstants.zoomPadding), editorCamera.transform.position.z + CameraConstants.minZoom, editorCamera.transform.position.z + CameraConstants.maxZoom);
        }
        cameraMaxZ = editorCamera.transform.position.z + CameraConstants.maxZoom;
    }
}

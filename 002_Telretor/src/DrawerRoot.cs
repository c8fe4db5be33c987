/*
 * Drives a radial, multi-ring touch menu pinned to a screen corner. firstItems form the innermost
 * ring, and each selected item's sub-items form the next ring out. The item arrays that should be
 * showing are kept in openLevels, and Update reconciles the DrawerLevel objects in levels against
 * that list every frame: it creates, swaps, opens inner-to-outer, and closes and destroys any
 * surplus ring. How far the drawer is open lives in value (0 closed, 1 open, above 1 enlarged up
 * to maxValue), driven either by openCurve or by finger drags through DragLevels. Drawers share
 * otherDrawerOpenToMax so that while one is enlarged the others stay at 1 or below, and a hang
 * timer drops an enlarged drawer back to 1.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

public class DrawerRoot : Controller {

    /// <summary>
    /// Start divides this by the screen height from Util.PixelsToCm to cap maxValue, so a shorter
    /// screen allows a larger enlargement.
    /// </summary>
    public const int WHEEL_SIZE = 12;
    /// <summary>
    /// Screen corner the transform is pinned to in Start and every Update; None leaves the position
    /// as placed.
    /// </summary>
    public enum AnchorPosition {
        None,
        TopLeft,
        TopRight,
        BotRight,
        BotLeft
    };
    public AnchorPosition anchor;
    /// <summary>
    /// When true, Update repositions and rescales the overlay with the open amount each frame.
    /// </summary>
    public bool automaticallyPositionOverlay = true;

    /// <summary>
    /// Prefab that SetLevel instantiates for each ring; it must carry a DrawerLevel component.
    /// </summary>
    public GameObject levelObject;

    /// <summary>
    /// Hub radius and per-ring width in world units at value 1; the ring hit test, the ring sizes
    /// and the overlay size are all derived from them.
    /// </summary>
    public float rootRadius;
    public float levelWidth;

    public float itemScale;
    /// <summary>
    /// Items of the innermost ring; OpenItems, OpenIndicies and ClearSelectedItems all start
    /// descending from here.
    /// </summary>
    public DrawerItem[] firstItems;
    /// <summary>
    /// Instantiated ring objects, index 0 innermost; can briefly hold more entries than openLevels
    /// while surplus rings animate closed.
    /// </summary>
    public List<DrawerLevel> levels = new List<DrawerLevel>();
    /// <summary>
    /// Set by OpenAll and cleared by CloseAll and ShrinkingComplete; Update opens rings only while
    /// this or a ring's flagOpen is set.
    /// </summary>
    public bool open = false;
    /// <summary>
    /// Asks Update to animate value toward maxValue; cleared by ResetDrawer, CloseAll and
    /// ShrinkingComplete.
    /// </summary>
    protected bool maxOpen = false;
    /// <summary>
    /// Set while a finger pulls the drawer in DragLevels; Update then stops placing rings and
    /// writing their openValue, and End clears it.
    /// </summary>
    protected bool dragging = false;
    /// <summary>
    /// Lets End tell a drag from a plain tap on the hub.
    /// </summary>
    protected bool grabbedDrawer = false;
    /// <summary>
    /// Latched in Move once a ring gesture travels 5% of the screen width, which keeps it from
    /// turning into a drag; cleared in End.
    /// </summary>
    protected bool turning = false;

    /// <summary>
    /// Ring i is placed at transform.position + i * arcOffset.
    /// </summary>
    public Vector3 arcOffset;
    public float arcStart;
    public float arc;
    public float itemSpacing;
    public float openTime;
    public float closeTime;
    public float shrinkTime;
    public float fadeTime;
    /// <summary>
    /// Alpha animation started by FadeIn or FadeOut and applied in Update; null when idle.
    /// </summary>
    protected LinearInterpol fadeCurve;
    /// <summary>
    /// Largest open amount; Start clamps it to at least 1, and only a value above 1 counts as
    /// enlarged.
    /// </summary>
    public float maxValue;
    /// <summary>
    /// How long an enlarged drawer stays at maxValue before Update eases it back to 1; hangTimer
    /// counts toward it and finger activity resets it.
    /// </summary>
    public float hangTime;
    public float hangTimer;

    /// <summary>
    /// Set by another drawer that is enlarged or enlarging; while true, this drawer is held to 1 at
    /// most.
    /// </summary>
    private bool otherDrawerOpenToMax = false;

    /// <summary>
    /// Open amount that scales the transform, the rings' openValue, the hit-test distances and the
    /// overlay.
    /// </summary>
    public float value;
    protected float targetValue;
    /// <summary>
    /// Running animation of value, or null; Update samples it and drops it once its position
    /// reaches 1.
    /// </summary>
    protected LinearInterpol openCurve = null;

    /// <summary>
    /// Item arrays to show, one per ring from the inside out; Update builds levels to match.
    /// </summary>
    protected List<DrawerItem[]> openLevels = new List<DrawerItem[]>();
    /// <summary>
    /// Finger id mapped to the ring index it went down on; a negative index means the hub.
    /// </summary>
    protected Dictionary<int, int> fingers = new Dictionary<int, int>();
    /// <summary>
    /// Fingers handed off in Move to a part; they are only checked for coming back over the rings
    /// and are dropped in End.
    /// </summary>
    protected List<int> partFingers = new List<int>();

    /// <summary>
    /// Run once by Update when the last ring is destroyed; ShrinkOut uses it to continue after the
    /// rings have closed.
    /// </summary>
    protected System.Action closeAllCallback = null;
    protected System.Action shrinkingAndGrowingCallback = null;
    /// <summary>
    /// Set while a scale animation runs, so Update leaves the transform scale alone.
    /// </summary>
    protected bool shrinkingOrGrowing = false;
    protected bool shrinkingLevels = false;
    private bool wasOpen = false;

    /// <summary>
    /// Base scale captured on first enable; Update multiplies it by max(value, 1), so the drawer
    /// never draws below its base size.
    /// </summary>
    protected Vector3 scale;
    protected bool scaleInit = false;

    /// <summary>
    /// Instance of overlayObject made by SetOverlay; it is created without a parent, so Hide and
    /// Show do not reach it.
    /// </summary>
    private GameObject overlay;
    public GameObject overlayObject;
    private Vector3 overlayOffset;

    public bool noAutoSelect = false;
    public bool fadeLevelsIn = false;

    /// <summary>
    /// Per-depth index that OpenItems auto-selects when nothing is selected; depths past its length
    /// and out-of-range entries fall back to the first item.
    /// </summary>
    public int[] defaultSelections;

    private GUIAudio guiAudio;
    protected Camera editorCamera;
    private StateControl appState;
    /// <summary>
    /// Snapshot of every DrawerRoot at Start, used by Update to set and clear otherDrawerOpenToMax
    /// on the others.
    /// </summary>
    protected DrawerRoot[] drawers;

    public bool Open {
        get {
            return open;
        }
    }

    public virtual void Start() {
        // Registers for finger events with TouchControl, placed after the entry named
        // GUIController.
        TouchControl.AddAfter("GUIController", this);
        // Pins the drawer to its corner at its current depth; Update repeats this every frame.
        switch (anchor) {
            case AnchorPosition.TopLeft:
                transform.position = Util.GetPointAtDepth(new Vector2(0, Util.screen.height), transform.position.z); break;
            case AnchorPosition.TopRight:
                transform.position = Util.GetPointAtDepth(new Vector2(Util.screen.width, Util.screen.height), transform.position.z); break;
            case AnchorPosition.BotRight:
                transform.position = Util.GetPointAtDepth(new Vector2(Util.screen.width, 0), transform.position.z); break;
            case AnchorPosition.BotLeft:
                transform.position = Util.GetPointAtDepth(new Vector2(0, 0), transform.position.z); break;
        }
        // Caps enlargement by screen size: on a screen 6 cm tall, 12 / 6 = 2, so an inspector
        // maxValue of 3 becomes 2; at 15 cm the ratio 0.8 is raised to 1, which disables
        // enlargement.
        maxValue = Mathf.Clamp(WHEEL_SIZE / (Util.PixelsToCm((int)Util.screen.height)), 1.0f, maxValue);

        value = 0.0f;
        guiAudio = GameObject.FindWithTag(Tags.AUDIO).GetComponent<GUIAudio>();
        editorCamera = GameObject.FindWithTag(Tags.MAIN_CAMERA).GetComponent<Camera>();
        appState = GameObject.FindWithTag(Tags.MANAGERS).GetComponent<StateControl>();
        // The list is taken once, so drawers created later are missed here; MaxOpen and
        // ResetDrawer search again instead.
        drawers = FindObjectsOfType<DrawerRoot>();
    }

    /// <summary>
    /// Runs in a fixed order each frame: anchor, the enlargement state, advance openCurve, scale,
    /// place the rings, place the overlay, reconcile rings with openLevels, remove surplus rings,
    /// then apply any fade.
    /// </summary>
    public virtual void Update() {
        switch (anchor) {
            case AnchorPosition.TopLeft:
                transform.position = Util.GetPointAtDepth(new Vector2(0, Util.screen.height), transform.position.z); break;
            case AnchorPosition.TopRight:
                transform.position = Util.GetPointAtDepth(new Vector2(Util.screen.width, Util.screen.height), transform.position.z); break;
            case AnchorPosition.BotRight:
                transform.position = Util.GetPointAtDepth(new Vector2(Util.screen.width, 0), transform.position.z); break;
            case AnchorPosition.BotLeft:
                transform.position = Util.GetPointAtDepth(new Vector2(0, 0), transform.position.z); break;
        }

        // Enlarged and unchallenged: count the hang time and, once it passes with no animation
        // running, ease back to 1 over four times openTime.
        if (value == maxValue && maxValue > 1 && !otherDrawerOpenToMax) {
            hangTimer += Time.deltaTime;
            if (hangTimer >= hangTime) {
                hangTimer = 0f;
                if (openCurve == null) {
                    ResetDrawer(openTime * 4);
                }
            }

            // Re-asserted every frame, because any drawer in the last branch below clears this
            // flag on all the others every frame.
            foreach (DrawerRoot root in drawers) {
                if (root != this) {
                    root.otherDrawerOpenToMax = true;
                }
            }
        }
        else if (maxOpen && !dragging) {
            // Another drawer is enlarged, so this one is pulled back to 1 instead of growing.
            if (otherDrawerOpenToMax && openCurve == null) {
                openCurve = new LinearInterpol(value, 1.0f, openTime);
                openCurve.timeWarp = Interpol.SineSlowEnd;
            }
            else if (!otherDrawerOpenToMax) {
                // Starts a curve to maxValue unless the current curve already ends at or above it,
                // so a curve heading lower is replaced.
                if (openCurve == null || openCurve.V(openCurve.end) < maxValue) {
                    openCurve = new LinearInterpol(value, maxValue, openTime);
                    openCurve.timeWarp = Interpol.SineSlowEnd;
                }
            }
        }
        else {
            // Neither enlarged nor enlarging: the hang timer stays at zero and the other drawers
            // are released from the cap.
            hangTimer = 0.0f;
            foreach (DrawerRoot root in drawers) {
                if (root != this) {
                    root.otherDrawerOpenToMax = false;
                }
            }
        }

        if (openCurve != null) {
            value = openCurve.V();
            if (openCurve.Position() >= 1.0f) {
                openCurve = null;
            }
        }

        // Scales only while value is changing, and never below the base scale.
        if (!shrinkingOrGrowing && (openCurve != null || dragging)) {
            transform.localScale = scale * Mathf.Max(value, 1.0f);
        }

        // During a drag, DragLevels writes the rings' openValue itself, so the rings are only
        // placed and synced here otherwise.
        if (!dragging) {
            for (int i = 0; i < levels.Count; ++i) {
                DrawerLevel level = levels[i];
                level.transform.position = transform.position + new Vector3(arcOffset.x * i, arcOffset.y * i, i * arcOffset.z);
                if (level.open || level.transitioning) {
                    level.openValue = value;
                }
            }
        }

        if (overlay != null && automaticallyPositionOverlay) {
            // With value 1, three rings, levelWidth 0.5 and rootRadius 1, this gives 1 * 2 * 0.5 +
            // 1 = 2; the result is never below rootRadius.
            float scaleFactor = Mathf.Max((value * (levels.Count - 1) * levelWidth) + (rootRadius * value), rootRadius);
            // Sits just in front of the drawer along -forward, then shifts by overlayOffset scaled
            // with the drawer.
            overlay.transform.position = transform.position + (-Vector3.forward * 0.001f);
            overlay.transform.position -= (overlayOffset * scaleFactor);
            overlay.transform.localScale = Vector3.one * scaleFactor;
        }

        // Rings created while building from no rings at all skip the per-ring fade-in.
        bool noLevels = levels.Count == 0;
        // if there are more levels than the drawer level objects for it
        for (int i = 0; i < openLevels.Count; ++i) {
            // Each ring is centred on the position of the selected item in the ring inside it;
            // ring 0 uses 0.
            float arcPos = 0f;
            if (i > 0 && levels[i - 1].GetSelectedItem() != null) {
                arcPos = levels[i - 1].GetSelectedItem().position;
            }
            // Creates the missing ring object; during a drag it opens at once, with no timed
            // transition.
            if (i >= levels.Count) {
                SetLevel(i, openLevels[i], noLevels);
                if (dragging) {
                    levels[i].Open(arcPos);
                }
            }

            bool same = DrawerItem.CompareDrawerItems(levels[i].GetItems(), openLevels[i]);

            // Changing the items of an open ring takes three steps over several frames: first the
            // old items shrink,
            if (levels[i].open && !levels[i].shrunk && !same) {
                levels[i].ShrinkItems(shrinkTime);
            }
            // then, once the shrink has finished, the items are replaced, so they match on the
            // next frame,
            if (levels[i].open && !same && !levels[i].transitioning && levels[i].shrunk) {
                levels[i].ClearItems();
                levels[i].SetItems(openLevels[i]);

            }
            // and finally the ring is re-centred and the new items grow back.
            if (levels[i].open && same && !levels[i].transitioning && levels[i].shrunk) {
                levels[i].SetArcPosition(arcPos);
                levels[i].UnShrinkItems(shrinkTime);

            }
            // A ring opens only after the ring inside it is open, so opening cascades outward over
            // successive frames.
            if (open || levels[i].flagOpen) {
                if (!levels[i].open && same) {
                    if (i == 0 || (levels[i - 1].open)) {
                        levels[i].Open(arcPos, openTime);
                    }
                }
            }
            // A closed ring whose items differ is rebuilt through SetLevel before it opens.
            if (open || levels[i].flagOpen) {
                if (!levels[i].open && !levels[i].transitioning) {
                    if (i == 0 || (levels[i - 1].open)) {
                        if (!same) {
                            levels[i].ClearItems();
                            SetLevel(i, openLevels[i]);
                            levels[i].Open(arcPos, openTime);
                        }
                    }
                }
            }
            // Keeps the inner ring's selected item position in step with where this ring's arc now
            // sits, relative to the inner ring's arc start.
            if (levels[i].open && same && !levels[i].transitioning && i > 0 && levels[i - 1].GetSelectedItem() != null) {
                levels[i - 1].GetSelectedItem().position = levels[i].arcPosition - levels[i - 1].arcStart;
            }
        }

        // close all the drawer levels too many for the openLevels
        for (int i = levels.Count - 1; i >= openLevels.Count; --i) {
            // Each surplus ring is told to close every frame, outermost first, and is destroyed
            // only once it is closed and no longer transitioning.
            levels[i].Close(closeTime);
            levels[i].flagOpen = false;
            if (!levels[i].flagOpen) {
                if (!levels[i].open && !levels[i].transitioning) {
                    Destroy(levels[i].gameObject);
                    levels.RemoveAt(i);
                    // When the last ring is gone, the pending close callback runs once and the
                    // shrinking flag clears.
                    if (levels.Count == 0 && closeAllCallback != null) {
                        closeAllCallback();
                        closeAllCallback = null;
                        shrinkingLevels = false;
                    }
                }
            }
        }

        // Applies the faded alpha to the drawer, its child renderers and the overlay.
        if (fadeCurve != null) {
            float val = fadeCurve.V();
            Color color = GetComponent<Renderer>().material.color;
            color.a = val;
            GetComponent<Renderer>().material.color = color;
            foreach (Renderer renderer in GetComponentsInChildren<Renderer>()) {
                Color col = renderer.material.color;
                col.a = val;
                renderer.material.color = col;
            }

            if (overlay != null && overlay.GetComponent<Renderer>() != null) {
                Color col = overlay.GetComponent<Renderer>().material.color;
                col.a = val;
                overlay.GetComponent<Renderer>().material.color = col;
            }

            // A fade that ends fully transparent deactivates the drawer, which also runs
            // OnDisable.
            if (fadeCurve.Position() >= 1.0f) {
                fadeCurve = null;
                if (GetComponent<Renderer>().material.color.a == 0.0f) {
                    gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Drops pending close and shrink/grow callbacks, so a ShrinkOut still waiting for rings to
    /// close never resumes.
    /// </summary>
    public void CancelCallbacks() {
        closeAllCallback = null;
        shrinkingAndGrowingCallback = null;
    }


    /// <summary>
    /// Claims a finger that lands on the hub or on an open ring that accepts it, recording which
    /// one. A catchOrder above 0 never claims; it can only collapse an enlarged drawer.
    /// </summary>
    public override bool Touch(Finger finger, int catchOrder) {
        if (!gameObject.activeInHierarchy) {
            return false;
        }

        if (IsShrunk())
            return false;
        // Outside multi-layer mode, a touch passed with catchOrder above 0 drops an enlarged or
        // enlarging drawer to 1 when it holds no fingers.
        if (catchOrder > 0) {
            if (value == maxValue || IsOpeningToMax()) {
                if (fingers.Count == 0 && appState.mode != Modes.MULTI_LAYER) {
                    hangTimer = hangTime;
                    ResetDrawer();
                }
            }
        }

        if (catchOrder > 0) {
            return false;
        }

        // Projects the finger onto the plane through the drawer with normal -Vector3.forward to
        // get a world point.
        Vector3 p = Vector3.zero;
        Ray ray = editorCamera.ScreenPointToRay(finger.position);
        Plane drawerPlane = new Plane(-Vector3.forward, transform.position);
        float intersect = 0.0f;

        if (drawerPlane.Raycast(ray, out intersect)) {
            p = ray.GetPoint(intersect);
        } else {
            Debug.Log("Touch cast missed drawer plane");
            return false;
        }

        // Ring index from radial distance: subtract the hub radius scaled by max(value, 1), then
        // divide by the ring width scaled by value. With rootRadius 1, levelWidth 0.5 and value 1,
        // a point 1.8 away gives floor(1.6) = 1, the second ring, while 0.6 away gives floor(-0.8)
        // = -1, the hub. The 0.01 floor keeps the divisor above zero when closed.
        int x = Mathf.FloorToInt((Vector3.Distance(transform.position, p) - rootRadius * Mathf.Max(value, 1.0f)) / (levelWidth * Mathf.Max(value, 0.01f)));
        if (x < openLevels.Count) {
            // Outside guided edit the hub always claims, and a ring claims when its Touch accepts;
            // in guided edit only the last ring in levels is offered the touch.
            if ((appState.mode != Modes.GUIDED_EDIT && x < 0) ||
                ((appState.mode != Modes.GUIDED_EDIT || x == levels.Count - 1) && x >= 0 && levels[x].Touch(finger))) {
                if (!fingers.ContainsKey(finger.fingerId)) {
                    fingers.Add(finger.fingerId, x);
                } else {
                    fingers[finger.fingerId] = x;
                }
                return true;
            }
            else if (appState.mode == Modes.GUIDED_EDIT) {
                // In guided edit a touch inside the rings is swallowed even when no ring took it.
                return true;
            }
            // An unclaimed touch inside the rings restarts the hang time.
            hangTimer = 0.0f;
        } else if (value == maxValue || IsOpeningToMax()) {
            hangTimer = hangTime;
            // A touch beyond the outermost open ring collapses an enlarged drawer.
            ResetDrawer();
        }

        return false;
    }

    /// <summary>
    /// Reads a held finger's movement by its direction relative to the drawer centre: inward motion
    /// drags the drawer, sideways motion turns a ring and enlarges the drawer, and an outward pull
    /// from the hub of a closed drawer opens it.
    /// </summary>
    public override bool Move(Finger finger, int catchOrder) {
        // A handed-off finger that comes back over the rings of a drawer at maxValue collapses it
        // to 1 if nothing is animating; anywhere else it restarts the hang time.
        if (partFingers.IndexOf(finger.fingerId) != -1 && value == maxValue) {
            Vector3 p = Vector3.zero;
            Ray ray = editorCamera.ScreenPointToRay(finger.position);
            Plane drawerPlane = new Plane(-Vector3.forward, transform.position);
            float intersect = 0.0f;

            if (drawerPlane.Raycast(ray, out intersect)) {
                p = ray.GetPoint(intersect);
            } else {
                Debug.Log("Touch cast missed drawer plane");
                return false;
            }

            int x = Mathf.FloorToInt((Vector3.Distance(transform.position, p) - rootRadius * Mathf.Max(value, 1.0f)) / (levelWidth * Mathf.Max(value, 0.01f)));
            if (x < openLevels.Count && openCurve == null) {
                ResetDrawer();
            }
            else {
                hangTimer = 0.0f;
            }
        }
        if (fingers.ContainsKey(finger.fingerId)) {
            hangTimer = 0.0f;
            Vector2 r = Vector2.zero;
            float dot = 0f;
            if (fingers[finger.fingerId] >= 0) {
                r = Vector2.zero;
                dot = 0f;

                if (dragging) {
                    DragLevels(finger);
                    return true;
                } else if (open && levels[fingers[finger.fingerId]].Move(finger)) {
                    r = editorCamera.WorldToScreenPoint(transform.position);
                    // dot compares the direction from the drawer centre to the finger with the
                    // finger's total travel: near -1 means inward, near 0 sideways, near 1
                    // outward.
                    dot = Vector2.Dot((finger.position - r).normalized, (finger.position - finger.startPosition).normalized);
                    // After 0.4 cm of travel, clearly inward motion (dot below -0.7) becomes a
                    // drag, unless the gesture has already latched as a turn.
                    if (!turning && Vector2.Distance(finger.position, finger.startPosition) > Util.CmToPixels(0.4f)) {
                        if (dragging || dot < -0.7f) {
                            DragLevels(finger);
                        }
                    }

                    // Sideways motion is a ring turn: the drawer enlarges if nothing is animating,
                    // and after 5% of the screen width the gesture latches as a turn.
                    if (!dragging && Mathf.Abs(dot) < 0.3f) {
                        if (openCurve == null) {
                            MaxOpen();
                            hangTimer = 0f;
                        }
                        if (!turning && Vector2.Distance(finger.position, finger.startPosition) > Screen.width * 0.05f) {
                            turning = true;
                        }
                    } else if (!dragging && dot >= 0.3f) {
                        if (!turning && Vector2.Distance(finger.position, finger.startPosition) > Screen.width * 0.05f) {
                            turning = true;
                        }
                    }
                } else {
                    // The ring is asked again; if it declines and the finger carries a part, the
                    // finger moves to partFingers and is no longer routed to rings.
                    if (!levels[fingers[finger.fingerId]].Move(finger)) {
                        if (finger.part != null) {
                            fingers.Remove(finger.fingerId);
                            partFingers.Add(finger.fingerId);
                        }
                        return true;
                    } else {
                        if (openCurve == null && value != maxValue && finger.deltaPosition != Vector2.zero) {
                            hangTimer = 0.0f;
                        }
                        return true;
                    }
                }
            } else if (!open) {
                // Finger on the hub of a closed drawer: after 0.3 cm, an outward pull (dot above
                // 0.3) starts dragging it open.
                r = editorCamera.WorldToScreenPoint(transform.position);
                dot = Vector2.Dot((finger.position - r).normalized, (finger.position - finger.startPosition).normalized);

                if (Vector2.Distance(finger.position, finger.startPosition) > Util.CmToPixels(0.3f)) {
                    if (dragging || dot > 0.3f) {
                        DragLevels(finger);
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Sets value from the finger's distance to the drawer centre, measured against s, the
    /// on-screen radius of all open rings, and smoothed per frame. Any running curve is dropped so
    /// the finger has sole control.
    /// </summary>
    public void DragLevels(Finger finger) {
        if (openCurve != null) {
            openCurve = null;
        }
        dragging = true;
        grabbedDrawer = true;
        Vector2 p = editorCamera.WorldToScreenPoint(transform.position);
        float s = Util.WorldToScreenDist(rootRadius + levelWidth * openLevels.Count, transform.position.z);

        // Starting from nothing: openLevels is filled from firstItems and rings are flagged
        // without a transition, but open stays false so End can decide; value starts at a tenth of
        // the finger's relative distance.
        if (openLevels.Count == 0) {
            OpenItems(firstItems);
            OpenAll(false);
            open = false;
            float dist = Vector2.Distance(finger.position, p);
            float m = 0.1f;
            value = m * dist / s;
        }

        float k = 6.0f;
        // With s = 200 px, the finger 300 px out and a 1/60 s frame, the step covers 0.1 of the
        // gap, so 1.0 moves to 1.05 on its way to 1.5.
        value = Mathf.Lerp(value, Vector2.Distance(finger.position, p) / s, Time.deltaTime * k);
        
        // Guided edit never lets a drag go below 1, and while another drawer is enlarged this one
        // cannot be dragged past 1.
        float minVal = (appState.mode == Modes.GUIDED_EDIT) ? 1.0f : 0.0f;
        if (!otherDrawerOpenToMax) {
            value = Mathf.Clamp(value, minVal, maxValue);
        } else {
            value = Mathf.Clamp(value, minVal, 1.0f);
        }

        // Open rings follow the finger directly, so their own curves and fade-in are cancelled.
        for (int i = 0; i < levels.Count; ++i) {
            if (levels[i].open) {
                levels[i].openValue = value;
                levels[i].openCurve = null;
                levels[i].fadeLevelIn = false;
            }
        }
    }

    /// <summary>
    /// A still, held finger is treated as a move, so drags keep updating and the hang time keeps
    /// resetting.
    /// </summary>
    public override bool Stationary(Finger finger, int catchOrder) {
        return Move(finger, catchOrder);
    }

    /// <summary>
    /// On release, taps an item, toggles the drawer on a hub tap, or settles a drag to open, closed
    /// or back to 1.
    /// </summary>
    public override bool End(Finger finger, int catchOrder) {
        // Handed-off fingers are only forgotten here.
        if (partFingers.IndexOf(finger.fingerId) != -1) {
            partFingers.Remove(finger.fingerId);
            return true;
        }
        if (!fingers.ContainsKey(finger.fingerId)) {
            return false;
        }

        if (IsShrunk())
            return false;

        int lvl = fingers[finger.fingerId];
        if (lvl >= 0) {
            // Returns the item this finger tapped, or null.
            DrawerItem item = levels[lvl].End(finger);
            if (lvl < levels.Count - 1 && levels[lvl].GetSelectedItem() != null) {
                levels[lvl].GetSelectedItem().position = levels[lvl + 1].arcPosition - levels[lvl].arcStart;
            }

            if (item != null) {
                SelectItem(item);
                guiAudio.Play("wheel_tap");
            }
        }

        Vector3 p = Vector3.zero;
        Ray ray = editorCamera.ScreenPointToRay(finger.position);
        Plane drawerPlane = new Plane(-Vector3.forward, transform.position);
        float intersect = 0.0f;

        if (drawerPlane.Raycast(ray, out intersect)) {
            p = ray.GetPoint(intersect);
        } else {
            Debug.Log("Touch cast missed drawer plane");
            return false;
        }

        // Ring index at release, using the same formula as Touch.
        int f = Mathf.FloorToInt((Vector3.Distance(transform.position, p) - rootRadius * Mathf.Max(value,1.0f)) / (levelWidth * Mathf.Max(value, 0.01f)));
        bool d = false;
        // A tap that begins and ends on the hub without dragging toggles the drawer; opening also
        // enlarges it.
        if (lvl < 0 && f < 0 && !grabbedDrawer) {
            if (openLevels.Count == 0) {
                OpenItems(firstItems);
            }

            if (open) {
                CloseAll();
                guiAudio.Play("wheel_close");
            } else {
                OpenAll();
                guiAudio.Play("wheel_open");
                MaxOpen();
            }
        } else if (dragging) {
            // With maxValue 2, a release above 1 either returns an already enlarging drawer to 1,
            // or opens it and, because d stays false, enlarges it below; a release at 1 or less
            // closes it.
            if (maxValue > 1.0f) {
                if (value > maxValue * 0.5f) {
                    if (maxOpen && value < maxValue) {
                        ResetDrawer();
                        d = true;
                        guiAudio.Play("wheel_open");
                    } else {
                        OpenAll();
                        guiAudio.Play("wheel_open");
                    }
                } else {
                    CloseAll();
                    d = true;
                    guiAudio.Play("wheel_close");
                }
            } else {
                // Without enlargement the cutoff is 0.6; a release at exactly maxValue opens the
                // rings without restarting the value curve.
                if (value > 0.6f) {
                    if (value != maxValue) {
                        OpenAll();
                    } else {
                        OpenAll(false);
                    }
                    guiAudio.Play("wheel_open");
                } else {
                    CloseAll();
                    d = true;
                    guiAudio.Play("wheel_close");
                }
            }
        }
        // Any release on an open drawer enlarges it, unless this release reset or closed it.
        if (open && !d) {
            MaxOpen();
        }
        dragging = false;
        grabbedDrawer = false;
        turning = false;

        fingers.Remove(finger.fingerId);

        return true;

    }

    /// <summary>
    /// Closes every ring outside the item's ring, selects the item and appends its sub-items as new
    /// rings. item.level must be among the rings, because the loop walks inward until it reaches
    /// it.
    /// </summary>
    public void SelectItem(DrawerItem item) {
        if (item != null) {
            // Each step removes the last entry of openLevels, so outer rings close from the
            // outside in and fade in when rebuilt.
            for (int i = openLevels.Count - 1; levels[i] != item.level; --i) {
                levels[i].fadeLevelIn = true;
                CloseLevel(i);
            }

            item.level.Select(item);
            DrawerItem[] opened = item.GetSubItems();

            OpenItems(opened);

            item.level.fadeLevelIn = fadeLevelsIn;

        }
    }

    /// <summary>
    /// Requests enlargement; Update then curves value toward maxValue while the other drawers are
    /// capped at 1. The scene is searched again, so drawers created after Start are included.
    /// </summary>
    public void MaxOpen() {
        maxOpen = true;
        hangTimer = 0.0f;

        DrawerRoot[] drawers = FindObjectsOfType<DrawerRoot>();
        foreach (DrawerRoot root in drawers) {
            if (root != this) {
                root.otherDrawerOpenToMax = true;
            }
        }
    }

    public virtual void OpenAll() {
        OpenAll(true);
    }

    /// <summary>
    /// Flags every ring to reopen so Update opens them from the inside out; with transition, value
    /// is also eased to 1.
    /// </summary>
    public void OpenAll(bool transition) {
        foreach (DrawerLevel level in levels) {
            level.open = false;
            level.flagOpen = true;
            level.fadeLevelIn = false;
        }

        if (transition) {
            ResetDrawer();
        }

        open = true;
    }

    /// <summary>
    /// Opens from firstItems only when closed, so an open drawer keeps its current rings.
    /// </summary>
    public void OpenDrawer() {
        if (!open) {
            OpenItems(firstItems);
            OpenAll();
        }
    }

    public virtual void CloseAll() {
        CloseAll(0f);
    }

    /// <summary>
    /// Ignored while shrunk. Empties openLevels so Update closes and destroys every ring, and eases
    /// value to 0 over closeTime, starting after wait seconds.
    /// </summary>
    public void CloseAll(float wait) {
        if (IsShrunk()) {
            return;
        }

        CloseAllLevels();
        openLevels = new List<DrawerItem[]>();

        openCurve = new LinearInterpol(value, 0.0f, closeTime, Time.time + wait);
        openCurve.timeWarp = Interpol.SineSlowEnd;
        open = false;
        maxOpen = false;
    }

    /// <summary>
    /// Marks each ring open and unflagged, so Update's close loop animates it, and removes its
    /// entry from openLevels.
    /// </summary>
    private void CloseAllLevels() {
        for (int i = levels.Count - 1; i >= 0; --i) {
            levels[i].open = true;
            levels[i].flagOpen = false;
            levels[i].fadeLevelIn = false;
            CloseLevel(i);
        }
    }

    /// <summary>
    /// Destroys every ring at once, with no close animation and no closeAllCallback.
    /// </summary>
    private void CloseAllLevelsImmediately() {
        for (int i = levels.Count - 1; i >= 0; --i) {
            Destroy(levels[i].gameObject);
            levels.RemoveAt(i);
        }
        openLevels.Clear();
    }

    /// <summary>
    /// Out-of-range indexes are ignored; removing an entry makes Update close the surplus outer
    /// ring.
    /// </summary>
    public void CloseLevel(int index) {
        if (index >= 0 && index < openLevels.Count) {
            openLevels.RemoveAt(index);
        }
    }

    /// <summary>
    /// Cancels enlargement, eases value and every ring back to 1 over time, and releases the other
    /// drawers from the cap.
    /// </summary>
    public void ResetDrawer(float time) {
        maxOpen = false;
        hangTimer = hangTime;

        openCurve = new LinearInterpol(value, 1.0f, time);
        openCurve.timeWarp = Interpol.SineSlowEnd;
        for (int i = 0; i < levels.Count; ++i) {
            levels[i].fadeLevelIn = false;
            levels[i].ResetCurve(value, time);
        }

        DrawerRoot[] drawers = FindObjectsOfType<DrawerRoot>();
        foreach (DrawerRoot root in drawers) {
            if (root != this) {
                root.otherDrawerOpenToMax = false;
            }
        }
    }

    public void ResetDrawer() {
        ResetDrawer(openTime);
    }

    /// <summary>
    /// At maxValue, re-enters the enlarged state and drops any running curve so value stays where
    /// it is.
    /// </summary>
    public void ReOpen() {
        if (value == maxValue) {
            MaxOpen();
            if (openCurve != null) {
                openCurve = null;
            }
        }
    }

    /// <summary>
    /// Creates ring objects until index level exists, then sizes, fills and places that ring. Each
    /// index adds levelWidth to the radius: rootRadius 1, levelWidth 0.5 and level 2 give 2.
    /// </summary>
    public void SetLevel(int level, DrawerItem[] items, bool openingAll) {
        while (levels.Count <= level) {
            levels.Add(Instantiate(levelObject).GetComponent<DrawerLevel>());
            if (levels[levels.Count - 1] == null) {
                Debug.Log("Bad levelObject, DrawerLevel component missing.");
                return;
            }
            levels[levels.Count - 1].transform.position = transform.position + new Vector3(arcOffset.x * level, arcOffset.y * level, level * arcOffset.z);
            levels[levels.Count - 1].Init(level + 1);
            levels[levels.Count - 1].transform.rotation = Quaternion.identity;
            levels[levels.Count - 1].root = this;
            // openingAll suppresses the fade-in on rings created while building from empty.
            if (!openingAll) {
                levels[levels.Count - 1].fadeLevelIn = fadeLevelsIn;
            }
        }

        float width = rootRadius + level * levelWidth;
        levels[level].SetSize(width, levelWidth);
        levels[level].SetItemScale(itemScale, itemSpacing);
        levels[level].SetArc(arcStart, arc);
        levels[level].ClearItems();
        levels[level].SetItems(items);
        levels[level].transform.position = transform.position + new Vector3(arcOffset.x * level, arcOffset.y * level, level * arcOffset.z);
        levels[level].transform.rotation = Quaternion.identity;
    }

    public void SetLevel(int level, DrawerItem[] items) {
        SetLevel(level, items, false);
    }

    /// <summary>
    /// Rebuilds openLevels along a path of indexes from firstItems, selecting one item per depth
    /// and unselecting its siblings, and stops where the item has no sub-items. With
    /// maintainLastSelection, the last depth keeps its current selection when exactly one item
    /// there is selected.
    /// </summary>
    public void OpenIndicies(int[] indicies, bool maintainLastSelection) {
        while (openLevels.Count > 0) {
            CloseLevel(openLevels.Count - 1);
        }
        DrawerItem[] items = firstItems;
        openLevels.Add(items);
        for (int i = 0; i < indicies.Length; ++i) {
            int index = indicies[i];

            if (i == indicies.Length - 1 && maintainLastSelection) {
                // Stays -1 when none or more than one item is selected, and then the given index
                // is used.
                int selectedIndex = -1;
                for (int j = 0; j < items.Length; ++j) {
                    if (items[j].selected) {
                        if (selectedIndex == -1) {
                            selectedIndex = j;
                        } else {
                            selectedIndex = -1;
                            break;
                        }
                    }
                }

                if (selectedIndex != -1) {
                    index = selectedIndex;
                }
            }

            if (index >= 0 && index < items.Length) {
                foreach (DrawerItem it in items) {
                    it.Unselect();
                }
                items[index].Select();

                items = items[index].GetSubItems();
            }

            if (items == null) {
                break;
            }
            openLevels.Add(items);
        }
        if (!open) {
            OpenAll();
        }
    }

    public void ClearSelectedItems() {
        if (firstItems != null) {
            RecursivelyClearSelectedItems(firstItems);
        }
    }

    /// <summary>
    /// Walks the whole item tree depth-first, unselecting at every depth.
    /// </summary>
    private void RecursivelyClearSelectedItems(DrawerItem[] items) {
        foreach (DrawerItem item in items) {
            if (item.selected) {
                item.Unselect();
            }
            DrawerItem[] subitems = item.GetSubItems();
            if (subitems != null) {
                RecursivelyClearSelectedItems(subitems);
            }
        }
    }

    /// <summary>
    /// Appends items as a ring and keeps descending through a selected item's sub-items; returns
    /// how many rings it added.
    /// </summary>
    public virtual int OpenItems(DrawerItem[] items) {
        int numOpened = 0;
        while (items != null) {
            openLevels.Add(items);
            ++numOpened;

            bool selected = false;
            // The first already-selected item wins and is selected again before descending.
            for (int i = 0; i < items.Length; ++i) {
                if (items[i].selected) {
                    items[i].Select();
                    items = items[i].GetSubItems();
                    selected = true;
                    break;
                }
            }

            if (!selected) {

                // With nothing selected, the chain stops when auto-select is off or the ring
                // allows multiple selection.
                if (noAutoSelect || (items.Length > 0 && items[0].multipleSelection)) {
                    break;
                }

                if (items.Length > 0) {
                    // Depth is openLevels.Count, which includes rings opened before this call.
                    // From empty, with defaultSelections {2}: firstItems is depth 1, so item 2 is
                    // chosen if it exists; the next depth exceeds the array and takes item 0.
                    if (openLevels.Count <= defaultSelections.Length && defaultSelections[openLevels.Count - 1] < items.Length) {
                        items = SelectIndex(defaultSelections[openLevels.Count - 1], items);
                    } else {
                        items = SelectIndex(0, items);
                    }
                }

            }

            // An empty sub-item array ends the chain, just as null does.
            if (items != null && items.Length == 0) {
                items = null;
            }
        }

        return numOpened;
    }

    private DrawerItem[] SelectIndex(int index, DrawerItem[] items) {
        // A negative index selects nothing and ends the chain.
        if (index > -1) {
            items[index].Select();
            return items[index].GetSubItems();
        }

        return null;
    }

    /// <summary>
    /// Hides the rings along with the drawer and discards the overlay.
    /// </summary>
    public void OnDisable() {
        foreach (DrawerLevel level in levels) {
            if (level != null) {
                level.gameObject.SetActive(false);
            }
        }
        if (overlay != null) {
            Destroy(overlay);
            overlay = null;
        }
    }

    /// <summary>
    /// Shows the drawer's renderers again when no overlay replaces them, and captures the base
    /// scale only once.
    /// </summary>
    public void OnEnable() {
        foreach (DrawerLevel level in levels) {
            if (level != null) {
                level.gameObject.SetActive(true);
            }
        }

        if (overlay == null) {
            Show();
        }

        if (!scaleInit) {
            scale = transform.localScale;
            scaleInit = true;
        }
    }

    /// <summary>
    /// The first call creates the overlay and hides the drawer's own renderers so the overlay
    /// stands in for them; later calls only change the texture and offset.
    /// </summary>
    public void SetOverlay(Texture2D texture, Vector3 offset) {
        if (overlay == null) {
            overlay = UnityEngine.Object.Instantiate(overlayObject);
            overlay.transform.localScale = Vector3.one * rootRadius * 0.2f;
            Hide();
        }
        overlayOffset = offset;
        overlay.transform.position = transform.position + overlayOffset * rootRadius * 0.2f * 2.0f - Vector3.forward * 0.001f;
        overlay.GetComponent<Renderer>().material.mainTexture = texture;
    }

    public void ClearOverlay() {
        if (overlay != null) {
            StartCoroutine(AnimateOverlayOut());
        }
    }

    /// <summary>
    /// Shows the drawer's renderers again, fades the overlay alpha linearly to 0 over fadeTime,
    /// then destroys it.
    /// </summary>
    private IEnumerator AnimateOverlayOut() {
        Renderer renderer = overlay.GetComponent<Renderer>();
        Color col = renderer.material.color;
        float origA = col.a;
        float endTime = Time.time + fadeTime;
        Show();
        while (col.a > 0) {
            // Mathf.Lerp clamps its fraction, so once fadeTime has passed the alpha is exactly 0
            // and the loop ends.
            col.a = Mathf.Lerp(origA, 0f, 1f - ((endTime - Time.time) / fadeTime));
            renderer.material.SetColor("_Color", col);
            yield return new WaitForEndOfFrame();
        }
        Destroy(overlay);

        yield return null;
    }

    public void Hide() {
        GetComponent<Renderer>().enabled = false;
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; ++i) {
            renderers[i].enabled = false;
        }
    }

    public void Show() {
        GetComponent<Renderer>().enabled = true;
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; ++i) {
            renderers[i].enabled = true;
        }
    }

    /// <summary>
    /// Sets shrinkingOrGrowing so Update stops writing the scale while it animates to zero.
    /// </summary>
    private void ShrinkOutScale() {
        Interpolator.AddScaleInterpolatorSlowEnd(transform, transform.localScale,
            Vector3.zero, fadeTime, Time.time);
        shrinkingOrGrowing = true;
    }

    public void ShrinkOut() {
        ShrinkOut(null);
    }

    public bool IsShrinkingOrGrowing() {
        return shrinkingOrGrowing;
    }

    /// <summary>
    /// If rings are still open, they are closed first and this call is replayed through
    /// closeAllCallback when Update destroys the last one; only then does the scale animate to zero
    /// and ShrinkingComplete run.
    /// </summary>
    public void ShrinkOut(System.Action callback) {
        if (levels.Count > 0) {
            CloseAllLevels();
            shrinkingLevels = true;
            closeAllCallback = delegate { ShrinkOut(callback); };
            return;
        }

        // Remembered so GrowingComplete can reopen the drawer.
        wasOpen = open;
        ShrinkOutScale();
        shrinkingAndGrowingCallback = callback;
        Interpolator.AddInterpolatorCallback(transform, ShrinkingComplete);
    }

    /// <summary>
    /// Skips every animation: scale to zero, destroy the rings, then finish as a normal shrink
    /// would.
    /// </summary>
    public void ShrinkImmediately() {
        wasOpen = open;
        transform.localScale = Vector3.zero;
        CloseAllLevelsImmediately();
        ShrinkingComplete();
    }

    /// <summary>
    /// Deactivates and resets to closed, then runs and clears the pending callback.
    /// </summary>
    private void ShrinkingComplete() {
        gameObject.SetActive(false);
        open = false;
        maxOpen = false;
        shrinkingOrGrowing = false;
        value = 0f;
        CallShrinkingAndGrowingCallback();
    }

    /// <summary>
    /// Reopens the drawer from firstItems only if it was open when it shrank.
    /// </summary>
    private void GrowingComplete() {
        shrinkingOrGrowing = false;
        CallShrinkingAndGrowingCallback();
        if (wasOpen) {
            OpenDrawer();
        }
    }

    private void CallShrinkingAndGrowingCallback() {
        if (shrinkingAndGrowingCallback != null) {
            shrinkingAndGrowingCallback();
            shrinkingAndGrowingCallback = null;
        }
    }

    public void SetShrinkingAndGrowingCallback(System.Action callback) {
        shrinkingAndGrowingCallback = callback;
    }

    /// <summary>
    /// Stops other animations on the transform and grows from zero to the base scale times max(1,
    /// value).
    /// </summary>
    private void GrowInScale() {
        Interpolator.StopAllOnTarget(transform);
        Interpolator.AddScaleInterpolatorSlowStart(transform, Vector3.zero,
            scale * Mathf.Max(1f, value), fadeTime, Time.time);
        shrinkingOrGrowing = true;
    }

    public void GrowIn(System.Action callback) {
        gameObject.SetActive(true);
        GrowInScale();
        shrinkingAndGrowingCallback = callback;
        Interpolator.AddInterpolatorCallback(transform, GrowingComplete);
    }

    public void GrowIn() {
        GrowIn(null);
    }

    /// <summary>
    /// Fades from the current alpha, so a fade in progress continues smoothly.
    /// </summary>
    public void FadeIn() {
        fadeCurve = new LinearInterpol(GetComponent<Renderer>().material.color.a, 1.0f, fadeTime);
        fadeCurve.timeWarp = Interpol.SineSlowStartEnd;
    }

    public void FadeOut() {
        fadeCurve = new LinearInterpol(GetComponent<Renderer>().material.color.a, 0.0f, fadeTime);
        fadeCurve.timeWarp = Interpol.SineSlowStartEnd;
    }

    /// <summary>
    /// Touch, End and CloseAll ignore input while this holds.
    /// </summary>
    public bool IsShrunk() {
        return Mathf.Approximately(0.0f, transform.localScale.sqrMagnitude);
    }

    public bool IsOpen() {
        return open;
    }

    /// <summary>
    /// Already at maxValue, whereas IsOpeningToMax only reports that enlargement was requested.
    /// </summary>
    public bool IsMaxOpen() {
        return maxValue > 1.0f && value == maxValue;
    }

    public bool IsOpeningToMax() {
        return maxOpen && maxValue > 1.0f;
    }

    /// <summary>
    /// The value an open drawer is heading for: maxValue when enlargement is requested, otherwise
    /// 1.
    /// </summary>
    public float GetTargetValue() {
        return maxOpen ? maxValue : 1f;
    }

    /// <summary>
    /// Returns the live list, so changes made by callers affect which rings Update shows.
    /// </summary>
    public List<DrawerItem[]> OpenLevels {
        get {
            return openLevels;
        }
    }

    public int GetSelectedIndex(DrawerItem[] items) {
        for (int i = 0; i < items.Length; ++i) {
            if (items[i].selected) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Selects the item at index; every other item is unselected unless both it and the chosen item
    /// allow multiple selection. A negative index does nothing.
    /// </summary>
    public void Select(DrawerItem[] items, int index) {
        if (index < 0) {
            return;
        }

        for (int i = 0; i < items.Length; ++i) {
            if (i == index) {
                items[i].Select();
            } else {
                if (items[index].multipleSelection && items[i].multipleSelection) {
                } else {
                    items[i].Unselect();
                }
            }
        }
    }

    public void UnselectAll(DrawerItem[] items) {
        foreach (DrawerItem item in items) {
            item.Unselect();
        }
    }

}

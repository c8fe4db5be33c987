/*
 * Lays out a GUITexture pane and its child GUITextures and GUITexts in screen fractions taken from
 * a virtual screen size, and animates them open and closed. Start records each child's rectangle
 * relative to the virtual screen and then calls SetScaleAndPosition. That method enlarges the
 * layout so the pane meets a minimum physical size in millimetres, and it works out the collapsed
 * rectangle and the off-screen slide offset. Update reacts to changes of open by calling OnOpen or
 * OnClose, which retarget the rectangle, offset and alpha interpolators. Every frame it writes the
 * interpolated values back into pixelInset, pixelOffset, font size and colour. Touch passes hits
 * on visible elements to hitHandler by element name.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlidePane : Controller {

    public enum AspectRatio { Free, KeepHeight, KeepWidth }

    public enum ScaleOrigin { Center, Left, Right, Top, Bottom, TopLeft, BottomLeft, TopRight, BottomRight }

    /// <summary>
    /// Pixels per inch used when Screen.dpi reports zero or less, so the millimetre minimums still
    /// convert to pixels.
    /// </summary>
    public static float DEFAULT_DPI = 96;

    public float paneFadeTime;
    public float expandTime = 0.2f;
    public float anchorTime = 0.2f;
    public float elemFadeTime;

    // relates to unity screen
    public int vertAnchor;
    public int horizAnchor;
    // -1 = move left/down, 0 = no, 1 = move right/up;
    public int vertExpand;
    public int horizExpand;

    /// <summary>
    /// Toggled from outside; Update compares it with lastOpen and starts the open or close
    /// animation on the frame it changes.
    /// </summary>
    public bool open;
    public bool useOverlay;
    public bool elemsVisible = true;

    /// <summary>
    /// Values of 1 or less are replaced in Start by the current screen size; every child pixelInset
    /// and pixelOffset is divided by these to get fractions.
    /// </summary>
    public int virtualHeight = -1;
    public int virtualWidth = -1;
    public int verticalMargin = 10;
    public int horizontalMargin = 10;

    // minimum size in mm
    public int minPhysHeight;
    public int minPhysWidth;

    // maximum size as a proportion to the view
    public float maxHeight = 1;
    public float maxWidth = 1;

    // In the open state, we want the pane to scale from a certain point
    // (e.g. center, bottom)
    public ScaleOrigin scaleOrigin;

    // In the open state, different elements should either fix their aspect ratio, or suffer out of scale.
    public AspectRatio paneAspect;
    public AspectRatio childAspect;

    // When fixing a child's aspect ratio, scale it around its own center.
    public bool childCenterFixAspect = true;

    public bool initialized = false;

    /// <summary>
    /// Called at the end of every Update that is not skipped. hitHandler receives the touched
    /// element's name and returns true to consume the touch.
    /// </summary>
    public System.Action<SlidePane> postUpdateFunc;
    public System.Func<SlidePane, string, bool> hitHandler;

    protected OverlayComponent overlay;
    /// <summary>
    /// Screen-fraction offset that slides the pane fully past a screen edge; it is recomputed with
    /// the layout.
    /// </summary>
    protected Vector2 paneClosedOffs;

    // relative to screen size
    // physical size can be larger or smaller
    protected Rect paneOpenRect;
    protected Rect paneClosedRect;

    /// <summary>
    /// paneRect animates the pane's own rectangle between paneOpenRect and paneClosedRect, while
    /// paneOffs animates a shift that is applied to the pane and to all children alike.
    /// </summary>
    protected RectInterpol paneRect;
    protected LinearInterpol paneOffs;

    protected Rect originalRect;
    protected RectOffset originalBorder;
    protected float originalAspect;
    protected int setWidth;
    protected int setHeight;

    protected LinearInterpol paneAlpha;
    protected LinearInterpol elemAlpha;
    protected float lastPaneAlpha;
    protected bool lastOpen;
    protected float timeLastUpdate;
    protected float timeLastClosed;
    protected bool lastElemsVisible;
    protected float aspectFactor;

    /// <summary>
    /// elemVR holds each child's unscaled rectangle as virtual-screen fractions, captured once in
    /// Start. elemSize holds the scaled version rebuilt by SetScaleAndPosition, and its keys are
    /// the elements Update lays out and Touch tests.
    /// </summary>
    protected Dictionary<GUIElement, Rect> elemSize = new Dictionary<GUIElement, Rect>();
    protected Dictionary<GUIElement, Rect> elemVR = new Dictionary<GUIElement, Rect>();
    protected float lastElemAlpha = -1;

    /// <summary>
    /// Subclasses can clear this before Start runs to stay out of TouchControl.
    /// </summary>
    protected bool registerForTouch = true;
    protected float xScale = 1;
    protected float yScale = 1;

    public SlidePane() { }

    /// <summary>
    /// Example: yScale 1.5, screen height 1080 and virtualHeight 720 give 1.5 × 1080 / 720 = 2.25.
    /// </summary>
    public float FontSizeFactor {
        get {
            return yScale * Util.screen.height * 1f / virtualHeight;
        }
    }

    public void Init() {
    }

    /// <summary>
    /// Without a GUITexture, Start returns before initialized is set, and Update also returns early
    /// for such objects.
    /// </summary>
    public virtual void Start() {
        if (gameObject.GetComponent<GUITexture>() == null) {
            Debug.Log("SlidePane needs a GUITexture on its parent object");
            return;
        }
        if (registerForTouch) { TouchControl.AddAfter("GUIController", this); }
        if (virtualHeight <= 1 || virtualWidth <= 1) {
            virtualWidth = (int)Util.screen.width;
            virtualHeight = (int)Util.screen.height;
            Debug.Log("*** Virtual screen size not set, defaulting to current screen size.");
        }

        // open state of pane
        originalRect = gameObject.GetComponent<GUITexture>().pixelInset;
        originalBorder = gameObject.GetComponent<GUITexture>().border;
        originalAspect = (1f * Util.screen.width) / Util.screen.height;
        setWidth = (int)Util.screen.width;
        setHeight = (int)Util.screen.height;

        // The true argument includes inactive children, so hidden elements are also measured and
        // laid out later.
        foreach (var child in GetComponentsInChildren<Transform>(true)) {
            Rect v = new Rect();
            if (child.GetComponent<GUITexture>() != null && child.GetComponent<GUITexture>() != gameObject.GetComponent<GUITexture>()) {
                Rect rect = child.GetComponent<GUITexture>().pixelInset;
                v = new Rect(rect.x / virtualWidth, rect.y / virtualHeight,
                    rect.width / virtualWidth, rect.height / virtualHeight);
                elemVR[child.GetComponent<GUITexture>()] = v;
            }
            if (child.GetComponent<GUIText>() != null) {
                float vx = child.GetComponent<GUIText>().pixelOffset.x;
                float vy = child.GetComponent<GUIText>().pixelOffset.y;
                float fontSize = child.GetComponent<GUIText>().fontSize;
                // A font size of zero is replaced so that the stored height fraction is never
                // zero.
                if (fontSize == 0) {
                    Debug.Log("Warning: guiText fontsize is zero, using 13");
                    fontSize = 13;
                }
                // Text keeps only a position and a height, the font size as a fraction of virtual
                // height, so Update can turn it back into a pixel font size.
                v = new Rect(vx / virtualWidth, vy / virtualHeight, 0, fontSize / virtualHeight);
                elemVR[child.GetComponent<GUIText>()] = v;
            }
        }
        SetScaleAndPosition();
        paneOffs = new LinearInterpol(open ? Vector2.zero : paneClosedOffs);
        paneOffs.@end = anchorTime;
        paneOffs.timeWarp = Interpol.SineSlowEnd;

        // Alpha runs on a scale where 0.5 is fully shown: SetPaneAlpha and SetElemAlpha halve
        // their input, and texts get double the interpolated value.
        paneAlpha = new LinearInterpol(open ? 0.5f : 0);
        paneAlpha.@end = paneFadeTime;
        lastPaneAlpha = 0.5f;

        elemAlpha = new LinearInterpol(open && elemsVisible ? 0.5f : 0);
        elemAlpha.@end = elemFadeTime;
        lastElemAlpha = 0.5f;

        // Requires an object tagged Tags.OVERLAY that carries an OverlayComponent; useOverlay
        // shows or hides it.
        var oo = GameObject.FindWithTag(Tags.OVERLAY);
        overlay = oo.GetComponent<OverlayComponent>();

        lastOpen = open;

        if (open) {
            OnOpen();
        }
        lastElemsVisible = elemsVisible;
        timeLastClosed = Time.time;
        initialized = true;
    }

    /// <summary>
    /// Sets the offset target to no shift and expands the rectangle from wherever it is over
    /// expandTime. It shows the pane at once and delays the element fade-in until 80% of the
    /// expansion has passed, so contents appear while the pane is almost full size.
    /// </summary>
    void OnOpen() {
        float time = Time.time;

        paneOffs.Set(Vector2.zero);
        paneRect.Set(paneRect.VRect(), paneOpenRect, expandTime, time);
        paneAlpha.Set(0.5f);
        if (elemsVisible) {
            elemAlpha.Set(elemAlpha.V(), 0.5f, elemFadeTime, time + expandTime * 0.8f);
        }
        if (useOverlay) {
            overlay.SetOverlay(0.5f, transform.position.z - 1, gameObject.layer);
        }
    }

    /// <summary>
    /// Sets the offset target to the off-screen offset and starts fading the pane and the elements
    /// at once. The rectangle only starts collapsing after max(elemFadeTime × 0.5, paneFadeTime ×
    /// 0.8); for example, 0.4 and 0.3 give max(0.2, 0.24) = 0.24 s.
    /// </summary>
    void OnClose() {
        float time = Time.time;

        paneOffs.Set(paneClosedOffs);
        paneRect.Set(paneRect.VRect(), paneClosedRect, expandTime, time + Mathf.Max(elemFadeTime * 0.5f, paneFadeTime * 0.8f));
        paneAlpha.Set(0.5f, 0, paneFadeTime, time);
        elemAlpha.Set(elemAlpha.V(), 0, elemFadeTime, time);
        timeLastClosed = time;
        if (useOverlay) {
            overlay.HideOverlay();
        }
    }

    public void OnEnable() {
        if (initialized) { SetScaleAndPosition(); }
    }

    /// <summary>
    /// Rebuilds every derived rectangle from the data captured in Start, so it must not run before
    /// Start. It is called again on enable and whenever Update sees the screen size change.
    /// </summary>
    public void SetScaleAndPosition() {
        float screenAspect = ((1f * Screen.width) / Screen.height);
        // Example: a 1024×768 virtual screen (1.333) shown on 1920×1080 (1.778) gives an
        // aspectFactor of 1.333.
        aspectFactor = screenAspect / ((1f * virtualWidth) / virtualHeight);

        Rect r = originalRect;
        RectOffset b = originalBorder;
        // The border is taken off so that only the inner area is scaled; Update adds it back in
        // pixels.
        r.x += b.left; r.width -= b.horizontal;
        r.y += b.top; r.height -= b.vertical;

        // scale the area inside the borders, relative to virtual screen
        paneOpenRect = new Rect
            (r.x / virtualWidth, r.y / virtualHeight,
             r.width / virtualWidth, r.height / virtualHeight);

        // current unity screen is scaled according to virtual screen
        // now take physical screen size into account:
        float px = Screen.dpi > 0? Screen.dpi / 25.4f : DEFAULT_DPI / 25.4f; // pixels per mm
        // Minimum size as a fraction of the screen. Example: 50 mm at 254 dpi is 10 px/mm × 50 =
        // 500 px, which is 0.5 of a 1000 px wide screen.
        float pwx = minPhysWidth * px / Screen.width;
        float phx = minPhysHeight * px / Screen.height;

        // cap silliness:
        pwx = Mathf.Min(pwx, maxWidth);
        phx = Mathf.Min(phx, maxHeight);

        // The scale is never below 1, so the layout only grows. An open width of 0.25 with pwx 0.5
        // gives xScale 2.
        xScale = Mathf.Max(1, pwx / paneOpenRect.width);
        yScale = Mathf.Max(1, phx / paneOpenRect.height);

        Vector2 scale = ScalePoint(paneOpenRect, scaleOrigin);
        paneOpenRect = ScaleRect(paneOpenRect, xScale, yScale, scale, paneAspect, false);
        // Texts shrink horizontally by the aspect factor only when the pane keeps an aspect ratio.
        float aspFactor = paneAspect == AspectRatio.Free? 1 : aspectFactor;

        foreach (var child in GetComponentsInChildren<Transform>(true)) {
            if (child.GetComponent<GUITexture>() != null && child.GetComponent<GUITexture>() != gameObject.GetComponent<GUITexture>()) {
                elemSize[child.GetComponent<GUITexture>()] = ScaleRect(
                    elemVR[child.GetComponent<GUITexture>()], xScale, yScale, scale, childAspect, childCenterFixAspect);
            }
            if (child.GetComponent<GUIText>() != null) {
                elemSize[child.GetComponent<GUIText>()] = ScaleRect(
                    elemVR[child.GetComponent<GUIText>()], xScale / aspFactor, yScale, scale, childAspect, childCenterFixAspect);
            }
        }

        paneClosedRect = paneOpenRect;
        // Values from -1 to 1 collapse the width to 0 at the left edge, centre or right edge of
        // the open rectangle; 2 or more leave that axis uncollapsed.
        if (horizExpand < 2) {
            paneClosedRect.x = paneOpenRect.x + ThreeWay(horizExpand, 0, paneOpenRect.width * 0.5f, paneOpenRect.width);
            paneClosedRect.width = 0;
        }
        if (vertExpand < 2) {
            paneClosedRect.y = paneOpenRect.y + ThreeWay(vertExpand, 0, paneOpenRect.height * 0.5f, paneOpenRect.height);
            paneClosedRect.height = 0;
        }
        // A new interpolator is created here, so a resize during an animation snaps to the current
        // open or closed rectangle.
        paneRect = new RectInterpol(open ? paneOpenRect : paneClosedRect);
        paneRect.end = expandTime;

        // Negative anchor: the shift is -(x + width + margin), so x 0.2, width 0.3 and margin 0.01
        // give -0.51, and the right edge lands at -0.01. Positive anchor: the shift 1 - x + margin
        // puts the left edge just past 1. Zero: no shift.
        float vm = ((1f * verticalMargin) / virtualHeight);
        float hm = ((1f * horizontalMargin) / virtualWidth);
        // negative anchor means the pane goes in dir x by vm
        // closedOffs is relative the the closed position, since the anchoring is that
        paneClosedOffs = new Vector2(
            ThreeWay(horizAnchor, -(paneOpenRect.x + paneOpenRect.width + hm), 0, (1 - paneOpenRect.x) + hm),
            ThreeWay(vertAnchor, -(paneOpenRect.y + paneOpenRect.height + vm), 0, (1 - paneOpenRect.y) + vm));

        setWidth = Screen.width;
        setHeight = Screen.height;
    }

    /// <summary>
    /// Runs every frame even before Init. It relays out on a resize, then starts any pending open
    /// or close transition, then writes the interpolated geometry and alpha to the pane and its
    /// children.
    /// </summary>
    public virtual void Update() {
        if (gameObject.GetComponent<GUITexture>() == null) { return; }
        if (!initialized) { Init(); }
        bool scaleChanged = Screen.height != setHeight || Screen.width != setWidth;
        if (scaleChanged) {
            setWidth = Screen.width;
            setHeight = Screen.height;
            SetScaleAndPosition();
        }

        float time = Time.time;
        if (lastOpen != open) {
            lastOpen = open;
            if (open) {
                OnOpen();
            } else {
                OnClose();
            }
            timeLastUpdate = 0;
        } else if (!open && time - timeLastClosed > Mathf.Max(expandTime, anchorTime, paneFadeTime, elemFadeTime) + 2) {
            return;
        }
        if (elemsVisible != lastElemsVisible) {
            // A change of elemsVisible sets element alpha directly, without a fade.
            elemAlpha.Set(open && elemsVisible ? 0.5f : 0);
            lastElemsVisible = elemsVisible;
        }

        Vector2 guiScreen = new Vector2(Util.screen.width, Util.screen.height);
        Vector2 anchorOffset = paneOffs.VVector2();
        var rv = paneRect.VRect();
        // pixelOffset is relative to the anchor point; pixelInset relative to screen
        Rect pixelInset = new Rect((rv.x + anchorOffset.x) * guiScreen.x, (anchorOffset.y + rv.y) * guiScreen.y,
                                         rv.width * guiScreen.x, rv.height * guiScreen.y);
        // The border is added back outside the interpolated inner area, so borders keep their
        // pixel size while the pane collapses.
        RectOffset border = gameObject.GetComponent<GUITexture>().border;
        pixelInset.x -= border.left; pixelInset.width += border.horizontal;
        pixelInset.y -= border.top; pixelInset.height += border.vertical;

        gameObject.GetComponent<GUITexture>().pixelInset = pixelInset;

        // The colour is written only when the alpha changed since the last frame.
        if (paneAlpha.V() != lastPaneAlpha) {
            gameObject.GetComponent<GUITexture>().color = MeshUtils.AlphaColor(
                gameObject.GetComponent<GUITexture>().color, paneAlpha.V());
        }
        lastPaneAlpha = paneAlpha.V();

        float alpha = elemAlpha.V();
        foreach (var child in GetComponentsInChildren<Transform>(true)) {
            if (child == transform) { continue; }
            // Children follow only the shared offset and their own scaled rectangles, not the
            // pane's collapsing rectangle. Children missing from elemSize are left untouched.
            if (child.GetComponent<GUITexture>() != null && elemSize.TryGetValue(child.GetComponent<GUITexture>(), out rv)) {
                pixelInset = new Rect((rv.x + anchorOffset.x) * guiScreen.x, (anchorOffset.y + rv.y) * guiScreen.y,
                                      rv.width * guiScreen.x, rv.height * guiScreen.y);
                child.GetComponent<GUITexture>().pixelInset = pixelInset;
                if (alpha != lastElemAlpha) {
                    child.GetComponent<GUITexture>().color = MeshUtils.AlphaColor(
                        child.GetComponent<GUITexture>().color, alpha);
                }
            }
            if (child.GetComponent<GUIText>() != null && elemSize.TryGetValue(child.GetComponent<GUIText>(), out rv)) {
                child.GetComponent<GUIText>().pixelOffset = new Vector2((anchorOffset.x + rv.x) * guiScreen.x, (anchorOffset.y + rv.y) * guiScreen.y);
                if (alpha != lastElemAlpha) {
                    // Texts use double alpha, so the fully shown level of 0.5 becomes 1.
                    child.GetComponent<GUIText>().color = MeshUtils.AlphaColor(
                        child.GetComponent<GUIText>().color, alpha * 2);
                }
                // For texts the stored height is a font-size fraction, converted back to pixels
                // here.
                child.GetComponent<GUIText>().fontSize = (int)(rv.height * guiScreen.y);
            }
        }
        lastElemAlpha = alpha;

        if (postUpdateFunc != null) { postUpdateFunc(this); }
    }

    /// <summary>
    /// Input of 1 means fully shown: textures get half of it, texts the full value.
    /// </summary>
    public void SetElemAlpha(float alpha) {
        foreach (var child in GetComponentsInChildren<Transform>(true)) {
            if (child == transform) { continue; }
            if (child.GetComponent<GUITexture>() != null) {
                child.GetComponent<GUITexture>().color = MeshUtils.AlphaColor(
                    child.GetComponent<GUITexture>().color, alpha * 0.5f);
            }
            if (child.GetComponent<GUIText>() != null) {
                child.GetComponent<GUIText>().color = MeshUtils.AlphaColor(
                    child.GetComponent<GUIText>().color, alpha);
            }
        }
    }

    /// <summary>
    /// Input of 1 gives the pane its fully shown alpha of 0.5.
    /// </summary>
    public void SetPaneAlpha(float alpha) {
        gameObject.GetComponent<GUITexture>().color = MeshUtils.AlphaColor(
                    gameObject.GetComponent<GUITexture>().color, alpha * 0.5f);
    }

    /// <summary>
    /// The larger of the two physical enlargement factors, both at least 1.
    /// </summary>
    public float GetPhysicalScaling() {
        return Mathf.Max(xScale, yScale);
    }

    /// <summary>
    /// Only an open, active pane responds. Each laid-out element that is enabled is tested, except
    /// textures below 0.49 alpha, which are still faded out. An element counts as hit only if
    /// hitHandler also returns true for its name. If no element takes the touch, the pane consumes
    /// it when elements are visible and the touch hits its own texture.
    /// </summary>
    public override bool Touch(Finger finger, int catchOrder) {
        if (gameObject.activeInHierarchy && open) {
            if (hitHandler != null && elemsVisible) {
                foreach (var v in elemSize.Keys) {
                    if (!v.enabled) { continue; }
                    if (v.GetComponent<GUITexture>() != null && v.GetComponent<GUITexture>().color.a < 0.49f) { continue; }
                    Rect r = v.GetScreenRect();
                    float x = finger.position.x;
                    float y = finger.position.y;
                    // A margin of 1% of screen width around each element, so touches just outside
                    // the edge still count.
                    float buffer = 0.01f * Util.screen.width;
                    if (x >= r.xMin - buffer && x <= r.xMax + buffer &&
                        y >= r.yMin - buffer && y <= r.yMax + buffer &&
                        hitHandler(this, v.name)) {
                        return true;
                    }
                }
            }
            return elemsVisible && GetComponent<GUITexture>().HitTest(finger.position);
        }
        return false;
    }

    /// <summary>
    /// Returns true for every move and every stationary finger.
    /// </summary>
    public override bool Move(Finger finger, int catchOrder) {
        return true;
    }

    public override bool Stationary(Finger finger, int catchOrder) {
        return true;
    }

    /// <summary>
    /// Picks a value by the sign of v: eq for zero, lt for negative, gt for positive.
    /// </summary>
    private static float ThreeWay(float v, float lt, float eq, float gt) {
        if (v == 0) { return eq; }
        else if (v < 0) { return lt; }
        return gt;
    }

    // Scales the rectangle, optionally keeping it's aspect ratio
    protected Rect ScaleRect(Rect r, float xScale, float yScale, Vector2 origin, AspectRatio asp, bool centerFixAspect) {
        // First scales position and size about origin by the two factors; Free stops there.
        // Otherwise one axis is rescaled again so the aspect matches the screen.
        Rect v = new Rect((r.x - origin.x) * xScale + origin.x,
            (r.y - origin.y) * yScale + origin.y,
            r.width * xScale,
            r.height * yScale);
        if (asp == AspectRatio.Free) { return v; }
        // name here is the pane object's own name, not the element's. For the pane named
        // SnapshotPane the aspect correction stays around the shared scale origin.
        if (centerFixAspect && name != "SnapshotPane") {
            origin = new Vector2(v.x + 0.5f * v.width, v.y + 0.5f * v.height);
        }
        if (asp == AspectRatio.KeepHeight) {
            // KeepHeight rescales the width. Example: xScale 1, yScale 2 and aspectFactor 1 give
            // rr = 2, so the width doubles to follow the height.
            float rr = yScale / xScale / aspectFactor;
            return new Rect((v.x - origin.x) * rr + origin.x, v.y,
                            v.width * rr, v.height);
        } else {
            // KeepWidth rescales the height by xScale / yScale × aspectFactor instead.
            float rr = xScale / yScale * aspectFactor;
            return new Rect(v.x, (v.y - origin.y) * rr + origin.y,
                            v.width, v.height * rr);
        }
    }

    /// <summary>
    /// Returns the named point of the rectangle, with y growing upward, so Top is y + height and
    /// Bottom is y.
    /// </summary>
    protected static Vector2 ScalePoint(Rect r, ScaleOrigin so) {
        Vector2 v = Vector2.zero;
        switch (so) {
            case ScaleOrigin.Center:
                v = new Vector2(r.x + 0.5f * r.width, r.y + 0.5f * r.height);
                break;
            case ScaleOrigin.Left:
                v = new Vector2(r.x, r.y + 0.5f * r.height);
                break;
            case ScaleOrigin.Right:
                v = new Vector2(r.x + r.width, r.y + 0.5f * r.height);
                break;
            case ScaleOrigin.Top:
                v = new Vector2(r.x + 0.5f * r.width, r.y + r.height);
                break;
            case ScaleOrigin.Bottom:
                v = new Vector2(r.x + 0.5f * r.width, r.y);
                break;
            case ScaleOrigin.TopLeft:
                v = new Vector2(r.x, r.y + r.height);
                break;
            case ScaleOrigin.BottomLeft:
                v = new Vector2(r.x, r.y);
                break;
            case ScaleOrigin.TopRight:
                v = new Vector2(r.x + r.width, r.y + r.height);
                break;
            case ScaleOrigin.BottomRight:
                v = new Vector2(r.x + r.width, r.y);
                break;
        }
        return v;
    }
}

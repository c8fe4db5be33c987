/*
 * Lays out a ring of drawer items around this object's screen position, animates the ring open,
 * closed and shrunk, and scrolls it with a finger. Open, Close, ShrinkItems and UnShrinkItems only
 * start LinearInterpol curves. Update samples those curves into openValue and shrinkValue, scales
 * the ring, places each item along the visible arc in screen pixels, hides items outside it and
 * drives the edge indicators. Touch, Move and End offer finger events to the touched item first,
 * and otherwise turn finger motion into arcPosition and a velocity that Update coasts and springs
 * back into range. Init, SetSize and SetItemScale must run in that order before SetItems or
 * SetArc, since each uses values set by the one before.
 */
using UnityEngine;

/// <summary>
/// Texture selector driven class.
/// </summary>
public class DrawerLevel : MonoBehaviour {

    private delegate void HandleHighlightIndicator(GUITexture hilite, bool visible, float angle);

	// Basic
	public DrawerRoot root;
	/// <summary>
	/// Item size factor from 0 to 1, driven by shrinkCurve. It starts at 1, so items are full size
	/// until ShrinkItems runs, and it drops to 0 once a close finishes.
	/// </summary>
	private float shrinkValue = 1;
	private Texture2D background;
	
	// Items
	private DrawerItem[] items = null;
	/// <summary>
	/// Item that Select most recently unselected to make room for another, so SelectLastSelected
	/// can restore it.
	/// </summary>
	public DrawerItem lastSelectedItem = null;
	
	// Interpolation and open state
	public bool open = false;
	public bool flagOpen = false;
    public bool shrunk = false;
    /// <summary>
    /// Set by Open, Close and the shrink calls. Update clears it once no curve runs.
    /// </summary>
    public bool transitioning = false;
	
	// Size
	public float arcStart;
	/// <summary>
	/// Current scroll angle in degrees. It is kept within [minArcPosition, maxArcPosition] by
	/// clamping or by spring-back in Update.
	/// </summary>
	public float arcPosition;
	public float arc;
	public float itemSpacing;
	/// <summary>
	/// Degrees taken by one item, derived from itemSpacing in SetItemScale.
	/// </summary>
	private float itemArc;
    /// <summary>
    /// itemArc widened in Update so that too few items spread over the whole arc. Move also uses it
    /// to tick once per item.
    /// </summary>
    private float actualItemArc;
	public float radius;
	public float width;
	public float itemScale;
	/// <summary>
	/// Ring open amount from 0 to 1. Update sets the transform scale to it and multiplies item
	/// radius and size by it.
	/// </summary>
	public float openValue;
	/// <summary>
	/// Values from the end of the last Update. Comparing them lets layout rerun on the frame a
	/// value changes, even after openValue reaches 0.
	/// </summary>
	private float lastOpenValue;
	private float lastShrinkValue;
	
	// Open curve
	public LinearInterpol openCurve = null;
	private LinearInterpol shrinkCurve = null;


    // Touching and sliding
	private int fingerId = -1;
	private DrawerItem touchedItem = null;
	private float minArcPosition;
	private float maxArcPosition;
	/// <summary>
	/// Per-frame velocity multiplier while coasting.
	/// </summary>
	private float drag = 0.8f;
	private float velocity = 0f;
	
	private Material[] materials;
	
    private GUITexture hiliteAbove;
    private GUITexture hiliteBelow;
    private bool hiliteSet = false;

    public static Color HILITTE_TEX_GLOW_COLOR = new Color(0.06f, 0.32f, 0.5f);
	
    /// <summary>
    /// Items sit at radius + width * 0.98 / 2 from the centre, just inside the ring's mid-line.
    /// </summary>
    private float textureSolidDistance = 0.98f;

    private GUIAudio guiAudio;
    private Camera editorCamera;

    /// <summary>
    /// When true, item alpha ramps from 0 to 1 over the last quarter of the way to the root's
    /// target value instead of staying at 0.8.
    /// </summary>
    public bool fadeLevelIn = false;
	
	
	// Use this for initialization
	public void Start() {
        var audio = GameObject.FindWithTag(Tags.AUDIO);
        guiAudio = audio.GetComponent<GUIAudio>();

        var camera = GameObject.FindWithTag(Tags.MAIN_CAMERA);
        editorCamera = camera.GetComponent<Camera>();
	}
	
	/// <summary>
	/// Loads the ring material for the level number into the one-slot array that SetSize hands to
	/// the mesh builder.
	/// </summary>
	public void Init(int level)
	{
		Material material = Resources.Load<Material>("Drawers/LayerWheel_" + level);
		
		materials = new Material[1];
		for(int i=0; i<materials.Length; ++i)
			materials[i] = material;
	}

    /// <summary>
    /// Rebuilds the two edge indicators. A non-null name destroys the existing indicator on that
    /// side. New ones are created only when the above name is given and neither indicator exists.
    /// If either fails to load, the recursive call with nulls changes nothing, and
    /// handleHighlightIndicator skips a null indicator.
    /// </summary>
    public void SetHighlightIndicator(string texFileAbove, string texFileBelow)
    {
        if (texFileAbove != null && hiliteAbove != null)
        {
            GameObject.Destroy(hiliteAbove.gameObject);
            hiliteAbove = null;
        }
        if (texFileBelow != null && hiliteBelow != null)
        {
            GameObject.Destroy(hiliteBelow.gameObject);
            hiliteBelow = null;
        }

        if (texFileAbove != null && hiliteAbove == null && hiliteBelow == null)
        {
            hiliteAbove = Util.CreateGUITexture(texFileAbove, "hiliteAbove");
            hiliteBelow = Util.CreateGUITexture(texFileBelow, "hiliteBelow");

            if (hiliteAbove != null && hiliteBelow != null)
            {
                hiliteAbove.gameObject.layer = LayerMask.NameToLayer("DrawerLayers");
                hiliteBelow.gameObject.layer = LayerMask.NameToLayer("DrawerLayers");
            }
            else
            {
                SetHighlightIndicator(null, null);
            }
        }
    }
	
	/// <summary>
	/// Each frame runs in this order: advance the curves, update the items, rerun the layout if
	/// anything moved, coast or spring the scroll, then store the values for the next frame's
	/// change test.
	/// </summary>
	public void Update() {
		if(openCurve != null) {
			float newOpenValue = openCurve.V();
			
			// A finished curve snaps to its end value and is dropped. A finished close (end value
			// 0 or below) also clears the items and zeroes shrinkValue.
			if(openCurve.Position() >= 1) {
				newOpenValue = openCurve.V(openCurve.end);
				openCurve = null;
				
				if(shrinkCurve == null) {
					transitioning = false;
				}
				
				if(newOpenValue <= 0) {
					ClearItems();
					shrinkValue = 0;
				}
			}
			
			// While an opening transition runs, openValue may only rise. Otherwise it may only
			// fall, so a curve starting on the wrong side of the current value cannot make the
			// ring jump back.
			if(open && transitioning) {
				openValue = Mathf.Max(openValue, newOpenValue);
			} else {
				openValue = Mathf.Min(openValue, newOpenValue);
			}
		}

		if(shrinkCurve != null) {
			shrinkValue = shrinkCurve.V();

			if(shrinkCurve.Position() >= 1) {
				shrinkCurve = null;	
				
				if(openCurve == null) {
					transitioning = false;
				}
			}
		}
		
		// Items must already be set once the level is open.
		if(open) {
			var e = items.GetEnumerator(); 
			while(e.MoveNext()) {
				DrawerItem item = e.Current as DrawerItem;
				item.Update();
			}
		}
		
		
		
		Vector3 firstItemPosition = Vector3.zero;
        Vector3 rootPosition = Vector3.zero;
        int itemScreenWidth = 0;
		// Layout runs while the ring is visible, on any frame the open or shrink value changed
		// (including the frame it reaches 0), and while coasting with no finger down.
		if(openValue > 0 || lastOpenValue != openValue || lastShrinkValue != shrinkValue || (fingerId == -1 && velocity != 0)) {
			Vector3 start = Vector3.zero;
			transform.localScale = start + (Vector3.one - start) * openValue;
			
			bool leftHighlight = false;
            bool rightHighlight = false;
			
			if(items != null && items.Length > 0) {
                // Anchor point straight above the centre at the item radius, scaled by openValue
                // and taken to screen space. Every item and indicator position is this point
                // rotated around the root's screen position.
                firstItemPosition = transform.position + Vector3.up * (radius + width * textureSolidDistance / 2) * openValue;
                firstItemPosition = editorCamera.WorldToScreenPoint(firstItemPosition);
                rootPosition = editorCamera.WorldToScreenPoint(transform.position);
				Vector3 outPosition = Util.RotateVectorAroundPoint(firstItemPosition, rootPosition, arcPosition, -Vector3.forward);

				leftHighlight = false;
                rightHighlight = false;

                // Lower and upper angle of the visible arc, whatever the sign of arc. For example,
                // arcStart 90 with arc -180 gives -90 and 90.
                float widerArcBound = (arc > 0 ? arcStart : (arcStart + arc));
                float narrowerArcBound = (arc > 0 ? (arcStart + arc) : arcStart);
	
				// Item size in pixels is width * itemScale on screen, times shrinkValue and
				// openValue. Each factor is floored at 0.05, so 100 px with shrinkValue 0.02 and
				// openValue 1 gives 5 px.
				itemScreenWidth = (int)(Util.WorldToScreenDist(width * itemScale, transform.position.z) * Mathf.Max(shrinkValue, 0.05f) * Mathf.Max(openValue, 0.05f));	
				// Default alpha. With fadeLevelIn, a target of 1 and openValue 0.875 gives (0.875
				// - 0.75) / 0.25 = 0.5.
				float appear = 0.8f;
                if(fadeLevelIn)
                {
                    float delay = 0.75f * root.GetTargetValue();
                    appear = openValue - delay;
                    appear = Mathf.Max(appear, 0);
                    appear /= root.GetTargetValue() - delay;
                }

                // Items covering less than the arc spread to fill it. For example, 4 items of 20
                // degrees on a 120 degree arc get 30 degrees each.
                actualItemArc = itemArc;
                if (Mathf.Abs(items.Length * itemArc) < Mathf.Abs(arc))
                    actualItemArc = arc / items.Length;

                // Starts half a slot in so each item is centred in its slot. initialOffset tracks
                // the same angle as a number for the bounds tests.
                Vector3 initialOffsetPosition = Util.RotateVectorAroundPoint(outPosition, rootPosition, actualItemArc / 2, -Vector3.forward);
                float initialOffset = actualItemArc / 2;
				if(items != null) {
					var e = items.GetEnumerator(); 
				
					while(e.MoveNext()) {
						DrawerItem item = e.Current as DrawerItem;

                        // SetPosition takes the lower-left corner, so half the item size is
                        // subtracted from the slot centre.
                        item.SetPosition((int)(initialOffsetPosition.x - itemScreenWidth * 0.5f),
                            (int)(initialOffsetPosition.y - itemScreenWidth * 0.5f),
							        	    itemScreenWidth, itemScreenWidth, rootPosition);
						item.SetAlpha(appear);
				
                        float itemAngle = (actualItemArc > 0 ? actualItemArc : -actualItemArc);

                        // An item hides only once its centre is more than one slot past a bound,
                        // so items crossing an edge stay drawn. outOfArc lets OnEnable keep hidden
                        // ones hidden.
                        bool itemEntirelyLeft = (arcPosition + initialOffset < widerArcBound - itemAngle);
                        bool itemEntirelyRight = (arcPosition + initialOffset > narrowerArcBound + itemAngle);

                        if (itemEntirelyLeft || itemEntirelyRight)
                        {
                            item.Hide();
                            item.outOfArc = true;
                        }
                        else
                        {
                            item.Show();
                            item.outOfArc = false;
                        }

						// A highlighted item within 13 degrees of, or beyond, the lower bound
						// lights the -180 indicator, and one near the upper bound lights the -90
						// indicator. The indicators are created at the first highlight.
						if(item.IsHighlighted())
						{
							if(arcPosition + initialOffset < widerArcBound - itemAngle + 13)
								rightHighlight = true;
							if(arcPosition + initialOffset > narrowerArcBound + itemAngle - 13)
								leftHighlight = true;

							if(!hiliteSet)
							{
								SetHighlightIndicator("ArcGradientSide", "ArcGradientBottom");
								hiliteSet = true;
							}
						}

                        initialOffsetPosition = Util.RotateVectorAroundPoint(initialOffsetPosition, rootPosition, actualItemArc, -Vector3.forward);
                        initialOffset += actualItemArc;
					}
				}
			}
			
			// Places an indicator at the anchor rotated by angle, as a square 4.4 item widths
			// wide. At -90 it extends below that point and at -180 to its left; other angles get
			// no new rectangle. Alpha swings between DrawerItem.HILITTE_GLOW_BASE and 1 as pulse
			// goes from -0.5 to 0.5.
			System.Action<GUITexture, bool, float> handleHighlightIndicator =
				delegate(GUITexture hilite, bool visible, float angle) {
				if(hilite == null) return;
				
				if(visible)
				{
					Vector3 pos = Util.RotateVectorAroundPoint(firstItemPosition, rootPosition, angle, -Vector3.forward);
					float screenTexWidth = itemScreenWidth * 4.4f;
					if(angle == -90)
						hilite.pixelInset = new Rect(pos.x - itemScreenWidth * 2.2f, pos.y - itemScreenWidth * 4.4f, 
						            screenTexWidth, screenTexWidth);
					if(angle == -180)
						hilite.pixelInset = new Rect(pos.x - itemScreenWidth * 4.4f, pos.y - itemScreenWidth * 2.2f, 
						            screenTexWidth, screenTexWidth);
					
					hilite.gameObject.SetActive(true);
									
					float pulse = Mathf.Cos(Mathf.PI + Time.time * Mathf.PI * DrawerItem.HILITE_GLOW_SPEED) * 0.5f;
					float alpha = DrawerItem.HILITTE_GLOW_BASE + (pulse + 0.5f) * (1f - DrawerItem.HILITTE_GLOW_BASE);
					hilite.color = HILITTE_TEX_GLOW_COLOR;
					Color c = hilite.color;
					c.a = alpha;

					hilite.color = c;
				}
				else
				{
					hilite.gameObject.SetActive(false);
				}
			};
			
			handleHighlightIndicator(hiliteAbove, leftHighlight, -90);
			handleHighlightIndicator(hiliteBelow, rightHighlight, -180);

			// Backs up the curve handling: transitioning clears once no curve runs and both values
			// rest at 0 or 1.
			if(transitioning && !IsChanging())
			{	
				if(openValue == 0 || openValue == 1)
				{
					if(shrinkValue == 0 || shrinkValue == 1)
						transitioning = false;
				}
			}
		}
		
		// Coasting after release. Velocity is in degrees per second and is multiplied by drag each
		// frame, by drag cubed (about 0.51) outside the range, and stops below 0.01.
		if(fingerId == -1 && velocity != 0)
		{
			float delta = velocity * Time.deltaTime;
			arcPosition += delta;
			velocity *= drag;
			
			if(arcPosition < minArcPosition || arcPosition > maxArcPosition)
				velocity *= drag * drag;
			
			if(Mathf.Abs(velocity) < 0.01f)
				velocity = 0;
		}
		
		// With no finger down, closes Time.deltaTime * 7 of any overshoot per frame, about 12% at
		// 60 frames per second.
		if(fingerId == -1)
		{
			float speed = 7;
			if(arcPosition > maxArcPosition)
				arcPosition = Mathf.Lerp(arcPosition, maxArcPosition, Time.deltaTime * speed);
			if(arcPosition < minArcPosition)
				arcPosition = Mathf.Lerp(arcPosition, minArcPosition, Time.deltaTime * speed);
		}
		
		lastOpenValue = openValue;
		lastShrinkValue = shrinkValue;
	}
	
	/// <summary>
	/// Opens at position degrees past arcStart. A positive time animates from the current size
	/// (capped at 1) to 1 and unshrinks items over the same time. Zero time starts no curve and
	/// leaves openValue as it is. An already open level is ignored.
	/// </summary>
	public void Open(float position, float time) {
		if(open)
			return;
		
		if(time > 0) {
			openCurve = new LinearInterpol(Mathf.Min(openValue, 1), 1, time);
			openCurve.timeWarp = Interpol.SineSlowEnd;
			
			UnShrinkItems(time);
		}
		
		SetArcPosition(position);
		
		transitioning = true;
		open = true;
	}
	
	public void Open(float position) {
		Open(position, 0);
	}
	
	/// <summary>
	/// Starts the closing curve to 0. When it ends, Update clears the items. Ignored if the level
	/// is not open.
	/// </summary>
	public void Close(float time) {
		if(!open)
			return;
		
		
		openCurve = new LinearInterpol(openValue, 0, time);
		openCurve.timeWarp = Interpol.SineSlowStart;
		
		transitioning = true;
		open = false;
	}
	
	/// <summary>
	/// Restarts a running open curve from value to its same end over time. Does nothing if no curve
	/// runs.
	/// </summary>
	public void ResetCurve(float value, float time) {
		if(openCurve != null)
			openCurve = new LinearInterpol(value, openCurve.V(openCurve.end), time);
	}
	
	/// <summary>
	/// Animates shrinkValue from where it is toward 0, and UnShrinkItems toward 1. Either call
	/// replaces any running shrink curve.
	/// </summary>
	public void ShrinkItems(float time) {
		shrinkCurve = new LinearInterpol(shrinkValue, 0, time);
		shrinkCurve.timeWarp = Interpol.SineSlowStart;

		transitioning = true;
		shrunk = true;
	}
	
	public void UnShrinkItems(float time) {
		shrinkCurve = new LinearInterpol(shrinkValue, 1, time);
		shrinkCurve.timeWarp = Interpol.SineSlowEnd;

		transitioning = true;
		shrunk = false;
	}
	
	
	public void SetBackground(Texture2D bgTexture) {
		GetComponent<Renderer>().material.mainTexture = bgTexture;
	}
		
	/// <summary>
	/// Rebuilds the mesh as a flat ring from radius to radius + width. Init must have set materials
	/// first.
	/// </summary>
	public void SetSize(float radius, float width) {
		this.radius = radius;
		this.width = width;
		
		
		Mesh mesh = ProceduralGeoGen.Initialize(gameObject, materials.Length, materials);
		ProceduralGeoGen.CreateCircleGeometry(mesh, Vector3.zero, 100, radius, radius + width);
		ProceduralGeoGen.Finalize(gameObject, mesh, true);
	}
	
	public void SetItemScale(float itemScale, float itemSpacing) {
		this.itemScale = itemScale;
		this.itemSpacing = itemSpacing;

        // itemSpacing as arc length on the mid radius, converted from radians. For example,
        // spacing 1, radius 2 and width 2 give 1/3 rad, about 19.1 degrees. Needs SetSize first.
        itemArc = (180 / Mathf.PI) * itemSpacing / (radius + width / 2);
	}

	public void SetArc(float arcStart, float arc)
    {
		this.arcStart = arcStart;
		this.arc = arc;
		
		if(items != null) {
            // The range spans how far the items overhang the arc. With positive spacing, arcStart
            // 0, ten 20 degree items and arc 120 give -80 to 0, and negative spacing mirrors this.
            // When the items fit, max is raised to min, fixing the position.
            minArcPosition = (itemSpacing < 0 ? arcStart : arcStart - (items.Length * itemArc - arc));
            maxArcPosition = (itemSpacing < 0 ? arcStart - (items.Length * itemArc - arc) : arcStart);

            maxArcPosition = Mathf.Max(minArcPosition, maxArcPosition);
		}
	}
	
	/// <summary>
	/// Also points each item's level back here. itemArc must already be set.
	/// </summary>
	public void SetItems(DrawerItem[] items) {
		this.items = items;
		
		if(items != null) {
            minArcPosition = (itemSpacing < 0 ? arcStart : arcStart - (items.Length * itemArc - arc));
            maxArcPosition = (itemSpacing < 0 ? arcStart - (items.Length * itemArc - arc) : arcStart);

            maxArcPosition = Mathf.Max(minArcPosition, maxArcPosition);

			var e = items.GetEnumerator(); 
			while(e.MoveNext()) {
				DrawerItem item = e.Current as DrawerItem;
				item.level = this;
			}
		}
	}
	
	public void SetArcPosition(float position) {
		// position is relative to arcStart.
		arcPosition = Mathf.Clamp(arcStart + position, minArcPosition, maxArcPosition);
	}
	
	public DrawerItem[] GetItems() {
		return items;
	}
	
	/// <summary>
	/// Clears each item, drops the array and unloads assets no longer referenced.
	/// </summary>
	public void ClearItems() {
		if(items == null)
			return;
		
		var e = items.GetEnumerator();
		while(e.MoveNext()) {
			DrawerItem item = e.Current as DrawerItem;
			item.Clear();
		}
		
		items = null;

        Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Claims the wheel if no finger holds it and records the last item that accepts the touch.
	/// Returns false only when another finger owns the wheel.
	/// </summary>
	public bool Touch(Finger finger) {
		if(fingerId == -1) {
			fingerId = finger.fingerId;
			
			touchedItem = null;
			for(int i=0; i<items.Length; ++i) {
				if(items[i].Touch(finger)) {
					touchedItem = items[i];
				}
			}
			
			return true;
		}
		
		return false;
	}
	
	public bool Move(Finger finger) {
		if(finger.fingerId == fingerId) {
            if (touchedItem == null || !touchedItem.Move(finger))
			{
				// A set finger.part means the item has become a scene part, so the wheel lets go
				// of the finger and stops coasting.
				if(touchedItem != null && finger.part != null) {
	        		touchedItem = null;
	        		fingerId = -1;
	        		velocity = 0;
	        		return false;
				}
        		
				Vector2 rootPosition = editorCamera.WorldToScreenPoint(transform.position);
				// Degrees the finger swept around the root since the last event.
				float angle = Util.AbsAngle(finger.position - finger.deltaPosition - rootPosition, finger.position - rootPosition);
				
				// Beyond a bound, the step shrinks linearly to 0 at 20 degrees of overshoot, so 10
				// degrees past keeps half the step.
				float roll = 20f;
	            if(arcPosition + angle > maxArcPosition)
				{
	            	angle *= Mathf.Max(0, 1 - (arcPosition + angle - maxArcPosition) / roll);
					velocity = 0;
				}
				else if(arcPosition + angle < minArcPosition)
				{
	            	angle *= Mathf.Max(0, 1 + (arcPosition + angle - minArcPosition) / roll);
					velocity = 0;
				}
				else
				{
		            // The new rate angle / Time.deltaTime plus half the old velocity. For example,
		            // 1 degree at 60 frames per second from rest gives 60.
		            velocity = (angle * 2 / Time.deltaTime) * 0.5f + velocity * 0.5f;
				}

	            arcPosition += angle;

                // Ticks whenever the position crosses a multiple of the slot angle or changes
                // sign.
                if (Mathf.FloorToInt(arcPosition / actualItemArc) != Mathf.FloorToInt((arcPosition - angle) / actualItemArc)
                    || Mathf.Sign(arcPosition) != Mathf.Sign(arcPosition - angle))
                    guiAudio.Play("wheel_tick");
			}
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Always releases the finger but keeps velocity for coasting. Returns the touched item only if
	/// that item's End accepts the gesture, otherwise null.
	/// </summary>
	public DrawerItem End(Finger finger) {
		DrawerItem item = null;
		if(touchedItem != null && touchedItem.End(finger))
		{
			item = touchedItem;
		}
		
		touchedItem = null;
		fingerId = -1;
		
		return item;
	}
	
	/// <summary>
	/// Selecting an unselected item unselects each selected one unless both allow multiple
	/// selection, and the last one unselected is remembered. Selecting a selected item unselects it
	/// only if it can be deselected or allows multiple selection.
	/// </summary>
	public void Select(DrawerItem item) {
		if(item != null)
		{
			if(!item.selected)
			{
				for(int i=0; i<items.Length; ++i) {
					if(items[i].selected)
					{
						if(!item.multipleSelection || !items[i].multipleSelection)
						{
							lastSelectedItem = items[i];
							items[i].Unselect();
						}
					}
				}
				item.Select();
			}
			else if(item.canDeselect || item.multipleSelection)
				item.Unselect();
		}
	}
	
	public void SelectLastSelected()
	{
		if(lastSelectedItem != null)
			Select(lastSelectedItem);
	}
	
	public DrawerItem GetSelectedItem() {
		if(items == null)
			return null;
		
		var e = items.GetEnumerator(); 
		while(e.MoveNext()) {
			DrawerItem item = e.Current as DrawerItem;
			if(item.selected) {
				return item;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// PartItem reads this on the first level to pick a drawer source.
	/// </summary>
	public int GetSelectedIndex() {
		if(items == null)
			return -1;
		
		for(int i=0; i<items.Length; ++i) {
			if(items[i].selected)
				return i;
		}
		return -1;
	}
	
	/// <summary>
	/// OnEnable later shows only items the last layout kept inside the arc.
	/// </summary>
	public void OnDisable() {
		if(items != null) {
			var e = items.GetEnumerator();
			while(e.MoveNext()) {
				DrawerItem item = e.Current as DrawerItem;
				item.Hide();
			}
		}
	}

	public void OnEnable() {
		if(items != null) {
			var e = items.GetEnumerator();
			while(e.MoveNext()) {
				DrawerItem item = e.Current as DrawerItem;
                if (!item.outOfArc)
				    item.Show();
			}
		}
	}
	
	public bool IsChanging()
	{
		return openCurve != null || shrinkCurve != null;
	}
}

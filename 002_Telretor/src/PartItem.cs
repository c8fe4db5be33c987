/*
 * Shows one part in a drawer slot as a scaled, layered copy of the supplied prefab, and turns an
 * outward drag on it into a real part in the scene. SetPosition, called during the level's layout,
 * creates the copy on first use, keeps it centred and sized to its slot and pulses its highlight.
 * Move decides between dragging the copy and leaving the gesture to the wheel. Dragged far enough,
 * it clones the copy onto a plane through the active bot and hands it over through finger.part.
 */
using UnityEngine;
using TelretorData;

[System.Serializable]
public class PartItem : DrawerItem {

	/// <summary>
	/// UP_OFFS is both the fraction of slot area the copy fills and the upward pop offset in
	/// centimetres. SIDE_OFFS is the leftward pop offset.
	/// </summary>
	private const float UP_OFFS = 0.6f; 
	private const float SIDE_OFFS = 0.3f; 

    private string partID;
    private Rect rect = new Rect();
	
	private GameObject part;
    // Where was the finger last touched
	private Vector2 touchedPosition;
    // Where was the finger dragging the part
    private Vector2 dragPosition;
	private bool dragging;
    // Limited gestures to ones not initiating dragging or popping
    private bool lockedMoving;
	/// <summary>
	/// Distances are fractions of Screen.width. dragDot is the minimum cosine between the swipe and
	/// the outward direction, about 57 degrees.
	/// </summary>
	private float dragDistance = 0.03f;
    private float lockDistance = 0.03f;
	private float dragDot = 0.55f;
	/// <summary>
	/// Screen offset from the finger to the copy, so the grab point stays under the finger while
	/// dragging.
	/// </summary>
	private Vector2 fingerOffset;
	
	/// <summary>
	/// Marks that previousScale holds the pre-drag scale, so scaling happens once per drag.
	/// </summary>
	private bool scaled;
	private Vector3 previousScale;
    private float popDistance = 0.15f;

    /// <summary>
    /// Wheel centre on screen, received from SetPosition and used as the origin of "outward".
    /// </summary>
    private Vector2 rootPosition;

    public static Color HILITTE_TEX_GLOW_COLOR = new Color(0.2f, 0.3f, 1f);
    public static Color HILITTE_PART_BASE_COLOR = new Color(0.228f, 0.228f, 0.228f);
    public static Color HILITTE_PART_GLOW_COLOR = new Color(0.2f, 0.25f, 0.6f);
    private string highlight;
    private GUITexture highlightTex;
    private BotControl currentBotControl;
    private GameObject currentBot;
    private readonly GUIAudio guiAudio;
    private readonly Camera editorCamera;

    /// <summary>
    /// The managers, audio and main camera tagged objects must exist when an item is built.
    /// </summary>
    public PartItem(string id)
	{
		scaled = false;
		partID = id;
		
        EventMessenger.AddListener<ActiveStructureChangedEvent>(OnActiveStructureChanged);

        var managers = GameObject.FindWithTag(Tags.MANAGERS);

        ModelPersistence modelPersistence = managers.GetComponent<ModelPersistence>();
        currentBotControl = modelPersistence.activeBotControl;
        currentBot = modelPersistence.activeBot;


        var audio = GameObject.FindWithTag(Tags.AUDIO);
        guiAudio = audio.GetComponent<GUIAudio>();
		
        var camera = GameObject.FindWithTag(Tags.MAIN_CAMERA);
        editorCamera = camera.GetComponent<Camera>();
	}

    /// <summary>
    /// Tracks the bot whose position sets the pop plane; null when no structure is active.
    /// </summary>
    public void OnActiveStructureChanged(ActiveStructureChangedEvent eventInfo)
    {
		
        currentBotControl = eventInfo.newBotControl;
        if (currentBotControl != null)
        {
            currentBot = currentBotControl.gameObject;
        }
        else
        {
            currentBot = null;
        }
    }
	
	public override string GetIdentifier()
	{
		return partID;
	}
	
	public override void SetPosition(int x, int y, int width, int height, Vector2 rootPosition)
	{
		// Forces the size pass on the frame the copy is created.
		bool wait = false;
		
		// Create the part item probe
		if(part == null)
		{
			part = PartSupplier.GetPart(partID);
			
			// If the part doesn't exist
			if(part == null)
				return;
			
			part = GameObject.Instantiate(part);
			// Flagged as in the drawer and moved to the overlay layer so it draws with the drawer.
			part.GetComponent<PartControl>().InDrawer = true;
			Util.SetLayerRecursively(part, LayerMask.NameToLayer("DrawerOverlay"));
			wait = true;
		}

		// Part is degenerated
		if(!part.activeSelf)
			return;
		
		// Set dragged position
		if(!dragging)
		{
            part.transform.position = editorCamera.ScreenToWorldPoint(new Vector3(x + width / 2, y + height / 2, 10));
            // Moves the pivot by the negative of its offset to PartControl.Center, so the centre
            // rather than the pivot lands on the slot centre.
            part.transform.position += part.transform.position - part.GetComponent<PartControl>().Center;
		}

		// Interpolate size
		rect.x = x;
		rect.y = y;	
		// Scales so the copy's screen area, measured at identity rotation and unit scale, is
		// UP_OFFS of the slot area. The square root is used because area grows with the square of
		// scale: a 50 x 50 px measure in a 100 x 100 slot gives sqrt(6000 / 2500), about 1.55.
		if((int)rect.width != width || (int)rect.height != height || wait)
		{
			rect.width = width;
			rect.height = height;	
			
			Quaternion realRotation = part.transform.rotation;
			
			part.transform.rotation = Quaternion.identity;
			part.transform.localScale = Vector3.one;
			
			Rect r =  Util.GetObjectScreenRectCol(part.gameObject);

			part.transform.rotation = realRotation;

			// Calculate scale
			float orig = (r.width * r.height);
			float dest = (width * height * UP_OFFS);
			part.transform.localScale = Vector3.one * Mathf.Sqrt(dest / orig);
		}
        this.rootPosition = rootPosition;


        if (highlight != null)
        {
            // pulse runs 0 to 1. Texture alpha rises from HILITTE_GLOW_BASE by up to 40% of the
            // remainder, and the part colour blends from base to glow.
            float pulse = Mathf.Cos(Mathf.PI + Time.time * Mathf.PI * HILITE_GLOW_SPEED) * 0.5f + 0.5f;
            float texAlpha = HILITTE_GLOW_BASE + (pulse) * (1f - HILITTE_GLOW_BASE) * 0.4f;

            highlightTex.pixelInset = new Rect(x, y, width, height);

            highlightTex.color = HILITTE_TEX_GLOW_COLOR;
            Color c = highlightTex.color;
            c.a = texAlpha;
            highlightTex.color = c;

            SetPartColor((1f - pulse) * HILITTE_PART_BASE_COLOR + pulse * HILITTE_PART_GLOW_COLOR);
        }
	}
	
	public override Rect GetRect()
	{
		return rect;
	}
	
	public string PartID
	{
		get { return partID; }
	}
	
	public override void Clear()
	{
		if(part != null)
		{
			GameObject.Destroy(part.gameObject);
		}
			
		part = null;
	}
	
	/// <summary>
	/// Enlarges the copy 1.5 times while dragged; EndScale restores the saved scale.
	/// </summary>
	private void StartScale()
	{
		if(part != null)
		{
			scaled = true;
			previousScale = part.transform.localScale;
			part.transform.localScale = part.transform.localScale * 1.5f;
		}
	}
	
	private void EndScale()
	{
		if(part != null && scaled)
		{
			part.transform.localScale = previousScale;
			scaled = false;
		}
	}
	
	/// <summary>
	/// Hit tests the slot and remembers where the gesture began.
	/// </summary>
	public override bool Touch(Finger finger)
	{
		if(GetRect().Contains(finger.position))
		{
			touchedPosition = finger.position;
			return true;
		}
		return false;
	}
	
	public override bool Move(Finger finger)
	{
		if(!dragging && !lockedMoving)
		{
            // Vector pointing from screen center to where touch was started
			Vector2 screenCenterTouchStart = touchedPosition - rootPosition;
            // Vector pointing from initial touch to present one
			Vector2 swipe = finger.position - touchedPosition;

            // Calculate the dot product dependant on the swipe direction
			float directionIndependentDot = Vector2.Dot(swipe.normalized, screenCenterTouchStart.normalized);
			
			// Dragging starts past 3% of screen width within about 57 degrees of straight out. Any
			// other move that far locks the gesture so it stays with the wheel until End.
			if(Vector2.Distance(touchedPosition, finger.position) > dragDistance * Screen.width && directionIndependentDot > dragDot)
			{
				// Init dragging
				fingerOffset = editorCamera.WorldToScreenPoint(part.transform.position) - (Vector3)finger.position;
				dragging = true;
				
				if(!scaled)
					StartScale();
				
				dragPosition = finger.position;
				
				guiAudio.Play("wheel_tap");
			}
            else if (Vector2.Distance(touchedPosition, finger.position) > lockDistance * Screen.width)
            {
                // Lock dragging but continue gesture
                lockedMoving = true;
            }
		}

		if(dragging)
		{
			// Pulling back toward the wheel puts the copy in its slot and returns false, so the
			// wheel rotates.
			if(Vector2.Distance(finger.position, rootPosition) < Vector2.Distance(dragPosition, rootPosition))
			{
				part.transform.position = editorCamera.ScreenToWorldPoint(new Vector3(rect.x + rect.width / 2, rect.y + rect.height / 2, 10));
                part.transform.position += part.transform.position - part.GetComponent<PartControl>().Center;
			}
			else if(Vector2.Distance(touchedPosition, finger.position) > popDistance * Screen.width)
			{	
				// Hit point on a camera-facing plane through the active bot, cast from a point
				// offset up and left of the finger.
				var plane = new Plane(-Vector3.forward, currentBot.transform.position);
				var popPosition = finger.position + Vector2.up * Util.CmToPixels(UP_OFFS) + -Vector2.right * Util.CmToPixels(SIDE_OFFS);
				var ray = editorCamera.ScreenPointToRay(popPosition);
				
				float dist = 0;
				if(!plane.Raycast(ray, out dist))
				{
					Debug.Log("Drawer part raycast failed.");
					
					EndScale();
					return false;
				}
			
                if(highlight != null)
                {
                    SetPartColor(HILITTE_PART_BASE_COLOR);
                }

				// Create real part
				var realPart = GameObject.Instantiate(part, ray.GetPoint(dist), Quaternion.identity);
				realPart.transform.rotation = Quaternion.identity;
				
				// Strips the last seven characters, the "(Clone)" Unity appends on instantiation.
				realPart.name = realPart.name.Substring(0, realPart.name.Length - 7);
                realPart.BroadcastMessage("SetLOD", 0, SendMessageOptions.DontRequireReceiver);
				// Undoes the copy's overlay layer and slot scale.
				Util.SetLayerRecursively(realPart, 0);

				realPart.transform.localScale = Vector3.one;
				
				PartControl realPartControl = realPart.GetComponent<PartControl>();

				realPartControl.Floating = true;
				realPartControl.InDrawer = false;
			
				realPartControl.justPulledFromDrawer = true;
				
				// Set appropriate source
				switch(level.root.levels[0].GetSelectedIndex())
				{
				case 0:
					realPartControl.DrawerSource = DrawerSource.Character_Parts;
					break;
				case 1:
					realPartControl.DrawerSource = DrawerSource.Jewellery_Parts;
					break;
				case 2:
					realPartControl.DrawerSource = DrawerSource.Blueprints;
					break;
				case 3:
					realPartControl.DrawerSource = DrawerSource.Jewellery_Kits;
					break;
				}
				
				
				// This should happen immediately because the original part in drawer created a heap of flags, and if
				// a good probe position hasn't yet been found, it won't for a while. Meanwhile the probe won't be in 
				// a good position and will create false positives.
				realPartControl.Start();

				// End dragging and start physical dragging
				dragging = false;
				// finger.part makes DrawerLevel.Move release the finger.
				finger.part = realPartControl;
				
				EndScale();
			
				return false;
			}
			else
			{
				// Returning true keeps the wheel from rotating.
				Vector2 newPosition = finger.position + fingerOffset;
				part.transform.position = editorCamera.ScreenToWorldPoint(new Vector3(newPosition.x, newPosition.y, 10));
				return true;
			}
		}
		
		return false;
	}

	
	/// <summary>
	/// Always false, so DrawerLevel.End never returns a part item.
	/// </summary>
	public override bool End(Finger finger)
	{
		dragging = false;
        lockedMoving = false;
		EndScale();
		return false;
	}
	
	/// <summary>
	/// SetPosition skips an inactive copy until Show.
	/// </summary>
	public override void Hide()
	{
        if(part != null)
        {
		    if(part.activeSelf)
			    part.gameObject.SetActive(false);
        }
	}
	
	public override void Show()
	{
        if(part != null)
        {
		    if(!part.activeSelf)
			    part.gameObject.SetActive(true);
        }
	}


    /// <summary>
    /// Null removes the texture and resets the part colour. A new or different name creates a
    /// texture and makes it current.
    /// </summary>
    public void SetHighlight(string texFile)
    {
        if (texFile == null && highlight != null)
        {
            if (highlightTex != null)
            {
                GameObject.Destroy(highlightTex.gameObject);
                highlightTex = null;
            }

            SetPartColor(HILITTE_PART_BASE_COLOR);

            highlight = null;
        }
        if (texFile != null && highlight == null || texFile != null && highlight != null && highlight != texFile)
        {
            highlightTex = Util.CreateGUITexture(texFile, "partHighlight");
            if (highlightTex != null)
            {
                highlightTex.gameObject.layer = LayerMask.NameToLayer("DrawerLayers");
            }

			highlight = texFile;
        }
    }

    /// <summary>
    /// DrawerLevel reads this to light its edge indicators.
    /// </summary>
    public override bool IsHighlighted()
    {
        return highlight != null;
    }




    /// <summary>
    /// Tints the material of the child that holds the mesh filter.
    /// </summary>
    private void SetPartColor(Color c)
    {
        var objWithMesh = Util.GetMeshFilterChild(part);

        if (objWithMesh.GetComponent<Renderer>() != null && objWithMesh.GetComponent<Renderer>().material != null)
            objWithMesh.GetComponent<Renderer>().material.color = c;
    }
}

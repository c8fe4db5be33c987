/*
 * Drives a three-plane rotation handle. Setup places it on a target and sizes it for the screen.
 * Touch picks the plane that a finger ray hits nearest the camera and records the drag's starting
 * points, and each Move call turns finger motion into an incremental rotation about that plane's
 * normal, which the caller applies. Touch must succeed before Move, since Move reads the
 * rotationPlane, activePlane, lastPosition, initialPosition and initialCenter that Touch writes.
 * DestroyGizmo disables the colliders and clears the Expand animator flag, EndExpand re-enables
 * the colliders and EndContract destroys the object.
 */
using UnityEngine;

public class RotationGizmo : MonoBehaviour {
	GameObject xPlane, yPlane, zPlane;

	Vector3 lastPosition, initialPosition, initialCenter;
	GameObject activePlane, activeGrabber;
	Plane rotationPlane;
	GameObject facingPlane;
	bool axisSet;
	BotControl currentBotControl;
	GameObject currentBot;
	Camera editorCamera;

	public static bool m_moving = false;
	
	// Use this for initialization

	void Awake()
	{
		// Setup, Touch and Move all read editorCamera, so they depend on this having run.
		GameObject camera = GameObject.FindWithTag(Tags.MAIN_CAMERA);
		editorCamera = camera.GetComponent<Camera>();
	}

	public void Start () {
		// SetAxis already calls Init, so Init runs here only when no axis was set beforehand.
		if (!axisSet) Init();
		GetComponent<Animator>().SetBool("Expand", true);
		EventMessenger.AddListener<ActiveStructureChangedEvent>(OnActiveStructureChanged);

		GameObject managers = GameObject.FindWithTag( Tags.MANAGERS );
		ModelPersistence persistence = managers.GetComponent<ModelPersistence>();
		// Seeds the bot references from persistence, and OnActiveStructureChanged keeps them
		// current afterwards.
		currentBotControl = persistence.activeBotControl;
		currentBot = persistence.activeBot;
	}

	public void OnActiveStructureChanged(ActiveStructureChangedEvent eventInfo)
	{
		currentBotControl = eventInfo.newBotControl;

		if (null != currentBotControl)
			currentBot = currentBotControl.gameObject;
		else
			currentBot = null;
	}

	public void Init()
	{
		
		xPlane = transform.Find("x").gameObject;
		yPlane = transform.Find("y").gameObject;
		zPlane = transform.Find("z").gameObject;

		// facingPlane is the plane whose local axis, in either sign, equals the vector
		// Util.GetClosestNormal returns for world -Z. Move tracks that plane by direct angles and
		// handles the others with a drag-length rule. If no axis matches exactly, facingPlane
		// keeps its previous value.
		Vector3 bestVec = Util.GetClosestNormal(transform.forward, transform.up, -Vector3.forward);

		if (bestVec == transform.right || bestVec == -transform.right)
			facingPlane = xPlane;
		else if (bestVec == transform.up || bestVec == -transform.up)
			facingPlane = yPlane;
		else if (bestVec == transform.forward || bestVec == -transform.forward)
			facingPlane = zPlane;
	}

	public void Setup(Transform target, Transform parent, Vector3 scale)
	{
		transform.position = target.position;
		transform.rotation = target.rotation;
		transform.SetParent(parent);

		// The largest scale component plus 0.8 gives a uniform size, so scale (1, 2, 0.5) becomes
		// 2.8 on every axis.
		float objectScale = Mathf.Max( scale.x, scale.y, scale.z );
		float gizmoOffset = 0.8f;
		float offsetScale = objectScale + gizmoOffset;
		transform.localScale = new Vector3( offsetScale, offsetScale, offsetScale );

		// make sure that the gizmo doesn't extend past the boundries of the screen.
		// we do this by creating a ray from the base of the gizmo to the top
		// and seeing what the distance is on screen in pixels.
		Vector2 gizmoBase = editorCamera.WorldToScreenPoint(transform.position);
		Vector2 gizmoTop = editorCamera.WorldToScreenPoint(transform.position + ( Vector3.up * offsetScale ));
		// Height is the screen-space y distance between the gizmo origin and a point offsetScale
		// world units above it, truncated to whole pixels.
		int gizmoHeightPixels = (int)(gizmoTop.y - gizmoBase.y);

		// ensure the pixel height isn't zero - avoid divide by zero error below
		if ( gizmoHeightPixels <= 0 )
			gizmoHeightPixels = 1;

		// convert to centimeters
		float gizmoHeightCm = Util.PixelsToCm( gizmoHeightPixels );

		// define the minimum size that we want the gizmo to be
		float minimumGizmoHeight = 2.0f;
		float maxGizmoHeightPixels = Util.screen.height * 0.6f;

		// The too-small case wins. A height of 1.6 cm scales by 2 / 1.6 = 1.25. Otherwise a height
		// over 60% of the screen shrinks, so 800 px on a 1000 px screen scales by 600 / 800 =
		// 0.75.
		if ( gizmoHeightCm < minimumGizmoHeight )
		{
			float gizmoScaleAdjust = minimumGizmoHeight / gizmoHeightCm;
			transform.localScale *= gizmoScaleAdjust;
		}
		else if ( gizmoHeightPixels > maxGizmoHeightPixels )
		{
			float gizmoScaleAdjust = maxGizmoHeightPixels / gizmoHeightPixels;
			transform.localScale *= gizmoScaleAdjust;
		}

		// Init runs after the move and rotate so that facingPlane matches the new orientation.
		Init();
	}

    public void SetAxis(Vector3 axis)
	{
		Init();
		Vector3[] axes = { transform.up, -transform.up, transform.right, -transform.right, transform.forward, -transform.forward };
		// Snaps the requested axis to the nearest of the six signed local axes. The chosen sign
		// becomes the rotationPlane normal and therefore the axis of Move's rotations, and only
		// the matching plane stays visible.
		Vector3 closest = Util.ClosestVector(axes, axis);
		rotationPlane = new Plane(closest, transform.position);
		
		if (closest == transform.right || closest == -transform.right)
			activePlane = xPlane;
		else if (closest == transform.up || closest == -transform.up)
			activePlane = yPlane;
		else if (closest == transform.forward || closest == -transform.forward)
			activePlane = zPlane;
		
		xPlane.SetActive(false);
		yPlane.SetActive(false);
		zPlane.SetActive(false);
		activePlane.SetActive(true);
		
		// Marks the axis as set so that Start skips its own Init.
		axisSet = true;
	}

	public bool Touch(Finger finger)
	{
		Ray ray = editorCamera.ScreenPointToRay(finger.position);
		RaycastHit hit;
		bool hasHit = false;
		// A plane hit replaces the earlier one only when it is closer to the camera, so the
		// nearest visible plane wins. Inactive planes are skipped, and rays are cast up to 1000
		// units.
		float hitPlaneDistance = Mathf.Infinity;
		Vector3	hitPoint = Vector3.zero;

		if (xPlane.activeInHierarchy && xPlane.GetComponent<Collider>().Raycast(ray, out hit, 1000f) &&
			Vector3.Distance(hit.point, editorCamera.transform.position) < hitPlaneDistance)
		{
			hitPlaneDistance = Vector3.Distance(hit.point, editorCamera.transform.position);
			hitPoint = hit.point;
			rotationPlane = new Plane(transform.right, transform.position);
			activePlane = xPlane;
			hasHit = true;
		}
		if (yPlane.activeInHierarchy && yPlane.GetComponent<Collider>().Raycast(ray, out hit, 1000f) &&
			Vector3.Distance(hit.point, editorCamera.transform.position) < hitPlaneDistance)
		{
			hitPlaneDistance = Vector3.Distance(hit.point, editorCamera.transform.position);
			hitPoint = hit.point;
			rotationPlane = new Plane(transform.up, transform.position);
			activePlane = yPlane;
			hasHit = true;
		}
		if (zPlane.activeInHierarchy && zPlane.GetComponent<Collider>().Raycast(ray, out hit, 1000f) &&
			Vector3.Distance(hit.point, editorCamera.transform.position) < hitPlaneDistance)
		{
			hitPlaneDistance = Vector3.Distance(hit.point, editorCamera.transform.position);
			hitPoint = hit.point;
			// The z plane uses -forward as its normal, unlike x and y, which flips the sign of the
			// rotations Move returns for it.
			rotationPlane = new Plane(-transform.forward, transform.position);
			activePlane = zPlane;
			hasHit = true;
		}

		if (hasHit)
		{
			Tracking.LogRotationGizmoUsed();

			xPlane.SetActive(false);
			yPlane.SetActive(false);
			zPlane.SetActive(false);
			activePlane.SetActive(true);
			lastPosition = Util.GetPointInPlane(rotationPlane, finger.position);
			
			// GetSide is true on the normal's side, so the ray is aimed back toward the plane and
			// initialPosition becomes hitPoint projected onto rotationPlane. If the ray misses,
			// initialPosition keeps its previous value.
			Vector3 normal = (rotationPlane.GetSide(hitPoint) ? -rotationPlane.normal : rotationPlane.normal);
			
			Ray perpendicularRay = new Ray(hitPoint, normal);
			float dist = 0f;
			if (rotationPlane.Raycast(perpendicularRay, out dist))
			{
				initialPosition = hitPoint + normal * dist;
				Debug.DrawLine(Vector3.zero, hitPoint, Color.black, 4);
			}
			else
				Debug.Log("initialPosition Raycast failed");

			// Move measures all angles around this center.
			initialCenter = activePlane.transform.position;
			return true;
		}
		return false;
	}
    
	public Quaternion Move(Finger finger)
	{
		float angle = 0;
		if (activePlane == facingPlane)
		{
			Vector3		newPosition = Util.GetPointInPlane(rotationPlane, finger.position);
		
			// Vector3.Angle is unsigned (0 to 180), so the sign comes from the next test: a new
			// point within 90 degrees of cross(last, normal) gives a negative angle.
			angle = Vector3.Angle(lastPosition - initialCenter, newPosition - initialCenter);

			Vector3 cross = Vector3.Cross(lastPosition - initialCenter, rotationPlane.normal);
			if (Vector3.Angle(newPosition - initialCenter, cross) < 90)
			{
				angle *= -1;
			}

			// Only the plane visual turns here; the returned quaternion is what rotates the
			// target.
			activePlane.transform.RotateAround(transform.position, rotationPlane.normal, angle);
			lastPosition = newPosition;
		}
		else
		{
			// For planes other than facingPlane, a world direction derived from the plane normal
			// and the start offset is projected to screen space, and its sign against the finger
			// movement decides the rotation direction.
			Vector3		deltaVector = initialPosition - initialCenter;
			Vector3		rotToScreen = Vector3.Cross(-rotationPlane.normal, -Vector3.forward);
			Vector3		newDelta = Vector3.Cross(deltaVector, rotToScreen).normalized;
			Vector3		newPosition = Vector3.Cross(newDelta, -Vector3.forward).normalized;
			Vector2		screenSpace = editorCamera.WorldToScreenPoint(initialCenter + newPosition) - editorCamera.WorldToScreenPoint(initialCenter);
			
			// A drag across the full screen width gives 720 degrees, so 100 px on a 1000 px wide
			// screen gives 72 degrees. Dragging along screenSpace makes the angle negative.
			angle = (finger.deltaPosition.magnitude / Screen.width) * 720;
			if (Vector2.Dot(screenSpace, finger.deltaPosition) >= 0)
				angle *= -1;
		}
		return Quaternion.AngleAxis(angle, rotationPlane.normal);
	}

	public void DestroyGizmo()
	{
		// If for some reason the gizmo managed to lose track of our structure, double
		// check that we have everything we need to finish shutting it down, otherwise
		// just destroy the gizmo
		if (xPlane == null || yPlane == null ||
			zPlane == null || gameObject.GetComponent<Animator>() == null ||
			currentBot == null)
		{
			EndContract();
			return;
		}

		// Reparents to the bot and disables the colliders so that no touch lands during the
		// contract animation; EndExpand turns the colliders back on.
		GetComponent<Animator>().transform.parent = currentBot.transform;
		xPlane.GetComponent<Collider>().enabled = false;
		yPlane.GetComponent<Collider>().enabled = false;
		zPlane.GetComponent<Collider>().enabled = false;
		GetComponent<Animator>().SetBool("Expand", false);
	}

	public void EndExpand()
	{
		xPlane.GetComponent<Collider>().enabled = true;
		yPlane.GetComponent<Collider>().enabled = true;
		zPlane.GetComponent<Collider>().enabled = true;
	}

	public void EndContract()
	{
		Destroy(gameObject);
	}
}

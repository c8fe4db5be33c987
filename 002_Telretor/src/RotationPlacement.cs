/*
 * Touch controller that turns the focused placement object about the grid's up axis as a finger
 * drags around a ring, snapping to fixed-degree steps. Start looks up the scene objects, builds a
 * pie mesh, registers with TouchControl and listens for display events, which alone set it active.
 * Touch records the direction from the ring centre to the finger's point on the grid plane. Move
 * measures the signed angle from that direction, snaps it, and composes it onto rotations captured
 * at Touch. End clears the pie and saves the scene if the snapped angle changed, while LateUpdate
 * keeps the ring on the grid below the focus.
 */
using UnityEngine;
using System;

public class RotationPlacement : Controller {

	Camera m_mainCamera = null;
	GameObject m_rootReference = null;
	GameObject m_owner;
	public GameObject m_gridCube;
	/// <summary>
	/// Snap step in degrees, used for both the applied rotation and the pie.
	/// </summary>
	public float m_fixedAngleIncr = 5.0f;
	Transform m_placementGrid = null;
	Vector3 m_initialDirection;
	Vector3 m_previousDirection;
	Quaternion m_initialRotation;
	Quaternion m_initialReferenceRotation;
	float m_previousWorkingAngle;
	/// <summary>
	/// Running signed sum of per-move angle changes in degrees, needed because acos alone cannot
	/// tell a 200 degree turn from a 160 degree one.
	/// </summary>
	float m_accumeAngle;
	/// <summary>
	/// Signed angle in radians between the touch direction and the ring's forward, passed to the
	/// pie builder.
	/// </summary>
	float m_offset_angle;
	
	GameObject m_degreeDisp;
	Mesh m_degreeMesh;
	Texture2D m_degreeTexture;

	GameObject m_innerCircle;

	ModelPersistence modelPersistence;
	public PlacementControl m_pControl;

	/// <summary>
	/// Set when the snapped angle changes during a drag; End saves the scene only then.
	/// </summary>
	bool m_moved;

	bool m_active;

	void Start() {
		// deactivate upon initialization
		m_active = false;
		m_moved = false;

		GameObject m = GameObject.FindWithTag(Tags.MANAGERS);
		modelPersistence = m.GetComponent<ModelPersistence>();
		m_mainCamera = GameObject.FindGameObjectWithTag(Tags.MAIN_CAMERA).
				GetComponent<Camera>();
		m_placementGrid = m_gridCube.transform.Find("PlacementGrid");
		m_rootReference = m_gridCube.transform
										.Find("RootReference").gameObject;

		m_degreeDisp = transform.Find("DegreeDisp").gameObject;
		m_innerCircle = transform.Find("InnerCircle").gameObject;

		CreateRadiantGeometry();

		m_offset_angle = 0.0f;

		// Inserted one slot before the last registered controller rather than at either end.
		TouchControl.Insert(TouchControl.GetControllerCount()-1, this);

		EventMessenger.AddListener<PlacementRotationDisplayEvent>(OnDisplayChanged);
	}

	// Display info regarding Rotation control status
	public void OnDisplayChanged(PlacementRotationDisplayEvent eventInfo) {
		GetComponent<MeshRenderer>().enabled = eventInfo.state;

		GetComponent<Collider>().enabled = eventInfo.state;

		m_innerCircle.GetComponent<MeshRenderer>().enabled = eventInfo.state;

		m_active = eventInfo.state;
	}

	/// <summary>
	/// Casts from the focus along its down axis onto the grid plane, and along its up axis when the
	/// grid is on the other side; if neither ray hits, the ring stays where it was.
	/// </summary>
	void ProjectOnGrid() {
		if(m_pControl.HasFocus())
		{
			// perform ray collision with grid
			Ray ray = new Ray(m_pControl.m_focus.transform.position, 
								-m_pControl.m_focus.transform.up);
			Plane plane = new Plane(m_placementGrid.transform.forward, 
									m_placementGrid.transform.position);
			float depth = 0.0f;
			// grid is inside
			if(plane.Raycast(ray, out depth))
			{
				transform.position = ray.GetPoint(depth);
			}
			// grid outside
			else
			{
				ray = new Ray(m_pControl.m_focus.transform.position, 
								m_pControl.m_focus.transform.up);
				if(plane.Raycast(ray, out depth))
				{
					transform.position = ray.GetPoint(depth);
				}
			}
		}
		// otherwise, well, leave controller alone!
	}

	/// <summary>
	/// Intersects the finger's camera ray with a plane through the grid whose normal is the grid
	/// cube's up; on a miss it returns false and a zero point.
	/// </summary>
	bool GetPlaneCollision(out Vector3 point, Vector3 fingerPos) {
		
		Ray ray = m_mainCamera.ScreenPointToRay(fingerPos);
		Plane plane = new Plane(m_gridCube.transform.up, m_placementGrid.transform.position);
		float depth = 0.0f;

		if(plane.Raycast(ray, out depth))
		{
			point = ray.GetPoint(depth);
			return true;
		}
		point = new Vector3();
		return false;
	}

	public override bool Touch(Finger finger,int catchOrder){
		if(!m_active)
			return false;
		// A second finger, or any catch order above zero, ends the drag and declines the touch.
		if(catchOrder > 0 || TouchControl.GetTouchCount() > 1) {
				End(finger, catchOrder);
				return false;
		}
		// rotate!!!
		// create ray from camera (supposed to be orthogonal) tho
		Ray ray = m_mainCamera.ScreenPointToRay(finger.position);
		RaycastHit hit_info;

		// A drag starts only when the finger ray hits this object's own collider within 100 units.
		if(GetComponent<Collider>().Raycast(ray, out hit_info, 100.0f)) {
			Vector3 point;
			if( GetPlaneCollision(out point, finger.position) ) {
				// grid is horizontal! (for now)
				m_initialDirection = (transform.position - point).normalized;
				m_previousDirection = m_initialDirection;
				m_initialRotation = transform.rotation;
				m_initialReferenceRotation = m_rootReference.transform.localRotation;
				m_accumeAngle = 0.0f;

				// Acos gives an unsigned angle from 0 to pi, and the cross product against up
				// supplies the sign: a direction perpendicular to forward gives pi/2, negated when
				// the cross points against up.
				float angleDiff = Vector3.Dot(m_initialDirection, transform.forward);
				m_offset_angle = Mathf.Acos(angleDiff);
				if(Vector3.Dot( Vector3.Cross(m_initialDirection, transform.forward) , transform.up) 
								< 0.0f)
				{
					m_offset_angle *= -1.0f;
				}
				// visually keep track
				UpdateRadiantGeometry(0.0f);
				return true;
			}
			// no rotation, then send negative reply..
			else
			{
				return false;
			}
		}
		return false;
	}

	public override bool Move(Finger finger,int catchOrder){
		if(catchOrder > 0 || TouchControl.GetTouchCount() > 1) {
			End(finger, catchOrder);
			return false;
		}
		Vector3 point;

		if(GetPlaneCollision(out point, finger.position)) {
			// NOTE: Unity3D is lefthanded axis!!!
			Vector3 currentDirection = (transform.position - point).normalized;

			// angle since touch!!!! only Y-axis
			float angleDiff = Vector3.Dot(currentDirection, m_initialDirection);
			// Unsigned 0 to pi; rounding can push the dot product just past 1 or -1, making Acos
			// return NaN, which is why both angles are checked.
			float totalAngle = Mathf.Acos(angleDiff);

			// shut off any effects attached to the prop
			// so we don't get blur weirdness while rotating, y'know?
			m_pControl.m_focus.GetComponentInChildren<PropControl>().CloseContext();

			// hacky I know // but general
			PropControl propControl = 
				m_pControl.m_focus.GetComponentInChildren<PropControl>();
			if(propControl) {
				propControl.OpenContext();
			}

			// Vertical controls stay hidden while rotating; End turns all placement controls back
			// on.
			PlacementControl.SetVerticalControlsActive(false);

			// Same sign test as at Touch, so totalAngle and m_accumeAngle share one direction
			// convention.
			if(Vector3.Dot( Vector3.Cross(currentDirection, m_initialDirection)
					, transform.up) > 0.0f )
			{
				totalAngle = -totalAngle;
			}

			if(!Single.IsNaN(totalAngle)) {
				// Per-move change in degrees, signed the same way and summed; C# % keeps the sign,
				// so the sum stays between -360 and 360.
				float dotPrev = Vector3.Dot(currentDirection, m_previousDirection);
				float accumeAngle = Mathf.Rad2Deg *Mathf.Acos(dotPrev);
				if(!Single.IsNaN(accumeAngle)) {
					if( Vector3.Dot( Vector3.Cross(currentDirection, m_previousDirection),
							transform.up)
							> 0.0f )
					{
						accumeAngle = -accumeAngle;
					}
					m_accumeAngle += accumeAngle;
					m_accumeAngle = m_accumeAngle % 360.0f;
					// Unwraps past half a turn: after turning +200 degrees, acos gives 160 degrees
					// with a negative sign, about -2.79 rad, and adding 2 pi yields about 3.49
					// rad, which is 200 degrees.
					if(m_accumeAngle > 180.0f) {
						totalAngle = (2.0f*Mathf.PI) + totalAngle;
					}
					else if(m_accumeAngle < -180.0f) {
						totalAngle = (-2.0f*Mathf.PI) + totalAngle;
					}
					float fixAngle = Mathf.Rad2Deg * totalAngle;
					float remAngle = 0.0f;
					float remFixAngle = 0.0f;
					
					// modulo to snap
					remAngle = fixAngle - Mathf.Repeat(fixAngle, m_fixedAngleIncr);
					// The same flooring in radians for the pie, then kept within one full turn
					// either way.
					remFixAngle = totalAngle - Mathf.Repeat(totalAngle, ( (Mathf.PI / 180.0f)*m_fixedAngleIncr));
					remFixAngle %= 2.0f*Mathf.PI;// just to be safe...
					
					// visually keep track
					UpdateRadiantGeometry(remFixAngle);

					// add to existing rotation, relative to the world!
					Quaternion additionalRotation = Quaternion.Euler(new Vector3(0.0f, remAngle,0.0f));
					m_rootReference.transform.localRotation = m_initialReferenceRotation * 
																additionalRotation;
					Quaternion finalRotation = m_initialRotation * additionalRotation;
					m_pControl.m_focus.transform.rotation = finalRotation;
					// keep grid up to snuff too
					m_pControl.transform.rotation = finalRotation;

					// Compares the snapped angle with the previous move's, so motion inside one
					// snap step does not count as a change.
					float angleDelta = Mathf.Abs(m_previousWorkingAngle - remFixAngle);
					if(angleDelta > float.Epsilon)
						m_moved = true;

					m_previousWorkingAngle = remFixAngle;
				}
			}
			// Updated even when the angles were NaN, so the next delta is measured from this
			// frame's direction.
			m_previousDirection = currentDirection;//save the current to compute delta
			return true;
		}

		return false;
	}

	/// <summary>
	/// A resting finger re-runs Move, so the rotation keeps tracking the ring each frame.
	/// </summary>
	public override bool Stationary(Finger finger, int catchOrder) {
		return this.Move(finger, catchOrder);
	}

	/// <summary>
	/// Also reached from Touch and Move when a second finger appears, which ends the rotation and
	/// saves any change made up to then.
	/// </summary>
	public override bool End(Finger finger,int catchOder){
		// get rid of radiant geometry
		m_degreeMesh.Clear();

		if(m_moved) {
			modelPersistence.SaveActiveScene();
			m_moved = false;
		}

		// tell the rest we released
		PlacementControl.SetControlsActive(true);
		// set effects on rotation back on
		if(m_pControl.HasFocus()) {
			// hacky I know // but general
			PropControl propControl = 
				m_pControl.m_focus.GetComponentInChildren<PropControl>();
			if(propControl) {
				propControl.OpenContext();
			}
		}
		return true;
	}

	/// <summary>
	/// Builds a 256 by 256 solid white texture and a single material around it; the mesh is marked
	/// dynamic because it is rebuilt on every move.
	/// </summary>
	void CreateRadiantGeometry() {
		int texWidth = 256;
		int texHeight = 256;
		// pregenerated texture for geometry
		m_degreeTexture = ProceduralTexGen.Initialize(texWidth, texHeight);
		ProceduralTexGen.Fill(m_degreeTexture, new Color(1,1,1,1));
		ProceduralTexGen.Finalize(m_degreeTexture);

		/////////////////////////////////////////////////////////////////////

		int subMaterialCount = 1;
		Material m = new Material(Shader.Find("Custom/Unlit-Transparent-NoCulling"));
		Color col = new Color(1,1,1,1);
		m.SetTexture("_MainTex", m_degreeTexture);
		m.SetColor("_Color", col);

		Material[] mats = new Material[subMaterialCount];
		for(int i = 0; i < subMaterialCount; i++) {
			mats[i] = m;
		}

		// don't draw the geometry yet

		m_degreeMesh = ProceduralGeoGen.Initialize(m_degreeDisp, subMaterialCount, mats);
		m_degreeMesh.MarkDynamic();
	}

	void UpdateRadiantGeometry(float degrees) {
		// Replaces a zero angle with 2 degrees in radians, so at least a thin slice is drawn.
		if(Mathf.Abs(degrees) < float.Epsilon)
			degrees = (2.0f/180.0f)*Mathf.PI;

		m_degreeMesh.Clear();

		// Rebuilt from scratch each call; the integer argument is the angle's magnitude in whole
		// degrees, so 0.5 rad gives 28.
		ProceduralGeoGen.CreatePieGeometry(m_degreeMesh, 
			new Vector3(0.0f, 0.01f, 0.0f), 
			(int)Mathf.Abs(degrees * Mathf.Rad2Deg), 
			2.4f,
			5.0f,
			degrees, m_offset_angle,
			transform.up);
		ProceduralGeoGen.Finalize(m_degreeDisp, m_degreeMesh, false);
	}

	/// <summary>
	/// Runs after Update, so the ring follows a focus that moved during the same frame.
	/// </summary>
	void LateUpdate() {
		ProjectOnGrid();
	}
}

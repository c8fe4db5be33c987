using UnityEngine;

public class VerticalPlacement : Controller {

	public PlacementControl m_pControl;
	public float m_maxHeight = 7.0f;
	Bounds m_bounds;
	GameObject m_button;
	GameObject m_rootButton;
	GameObject m_poseButton;
	Camera m_mainCamera;
	Vector3 m_startingPosition;

	ModelPersistence modelPersistence;

	public GameObject m_gridCube;
	GameObject m_rootReference;
	Vector3 m_safePos;
	Vector3 m_safeReferencePos;
	bool m_legalPos;
	Transform m_placementGrid;
	BorderCylinder m_borderCylinder;

	bool m_moved;

	bool m_active;

	void Start() {
		// deactivate upon initialization
		m_active = false;
		m_moved = false;

		m_legalPos = true;
		GameObject m = GameObject.FindWithTag(Tags.MANAGERS);
		modelPersistence = m.GetComponent<ModelPersistence>();
		m_gridCube = GameObject.FindGameObjectWithTag(Tags.GRID_CUBE);
		m_placementGrid = m_gridCube.transform.Find("PlacementGrid");
		GameObject borderObject = m_gridCube.transform.Find("BorderCylinder").gameObject;
		m_rootReference = m_gridCube.transform
										.Find("RootReference").gameObject;
		m_borderCylinder = borderObject.GetComponent<BorderCylinder>();
		m_mainCamera = GameObject.FindGameObjectWithTag(Tags.MAIN_CAMERA).
				GetComponent<Camera>();
		
		m_button = transform.Find("Button").gameObject;

		TouchControl.AddFirst(this);

		// subscribe to creation messages
		EventMessenger.AddListener<PlacementVerticalDisplayEvent>(OnDisplayChanged);
	}

	// Display info regarding Vertical control status
	public void OnDisplayChanged(PlacementVerticalDisplayEvent eventInfo) {
		GetComponent<LineRenderer>().enabled = eventInfo.state;

		GetComponent<SphereCollider>().enabled = eventInfo.state;

		m_button.GetComponent<MeshRenderer>().enabled = eventInfo.state;

		m_active = eventInfo.state;
	}

	bool AboveGrid(Vector3 pos) {
		Vector3 eye =  pos - m_placementGrid.transform.position;
		if(Vector3.Dot(m_placementGrid.transform.forward, eye) < 0.0f)
			return true;
		return false;
	}

	float DistanceToGround(Vector3 pos) {
		// convert motion direction into vector on the floor
		Plane plane = new Plane(m_placementGrid.transform.forward, m_placementGrid.transform.position);
		float depth = 0.0f;
		Ray ray_down;
		if(AboveGrid(pos))
		{
			ray_down = new Ray(pos, m_placementGrid.transform.forward);
		}
		else
		{
			ray_down = new Ray(pos, -m_placementGrid.transform.forward);
		}
		if(plane.Raycast(ray_down, out depth)) {
			return depth;
		}
		return 0.0f;
	}

	Vector3 GetPlaneCollision() {
		Ray ray_parallel = m_mainCamera.ScreenPointToRay(Input.mousePosition);
		Plane plane_parallel = new Plane(m_button.transform.forward, this.transform.position);
		float depth_parallel = 0.0f;

		if(plane_parallel.Raycast(ray_parallel, out depth_parallel))
		{
			return ray_parallel.GetPoint(depth_parallel);
		}

		return new Vector3();
	}

	public Vector3 ProjectOnGrid() {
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
				return ray.GetPoint(depth);
			}
		}
		return new Vector3();
	}

	public override bool Touch(Finger finger, int catchOrder) {
		if(!m_active)
			return false;
		if(catchOrder > 0 || TouchControl.GetTouchCount() > 1) {
				End(finger, catchOrder);
				return false;
		}
		// create ray from camera (supposed to be orthogonal) tho
		Ray ray = m_mainCamera.ScreenPointToRay(finger.position);
		RaycastHit hit_info;

		if(GetComponent<Collider>().Raycast(ray, out hit_info, 100.0f)) {
			RotationGizmo.m_moving = true;
			// new plane that touch plane is projected onto
			m_startingPosition = GetPlaneCollision();
			return true;
		}
		return false;
	}

	public override bool Move(Finger finger, int catchOrder) {
		if(catchOrder > 0 || TouchControl.GetTouchCount() > 1) {
			End(finger, catchOrder);
			return false;
		}
		if(GetPlaneCollision() != new Vector3()) {
			PlacementControl.SetPlanarControlsActive(false);
			Vector3 collision = GetPlaneCollision();
			Vector3 deltaVector = m_startingPosition - collision;

			// hide any indicator effects during vertical motion
			
			if(m_pControl.HasFocus()) {
				PropControl propControl = 
					m_pControl.m_focus.GetComponentInChildren<PropControl>();
				if(propControl) {
					propControl.CloseContext();
					propControl.SetMoving(true);
				}

				float deltaHeight = Vector3.Dot(deltaVector, transform.up);
				// prone to weirdness if AI does something when player is in rotation mode: CAREFUL!!!
				m_pControl.m_focus.transform.position -= deltaHeight * transform.up;
				m_rootReference.transform.localPosition -= deltaHeight * Vector3.up;

				// make sure no part is clipping inside the board!
				if(AboveGrid(m_pControl.m_focus.transform.position)) {
					if(DistanceToGround(m_pControl.m_focus.transform.position) < m_maxHeight) {
						// model is alright!
						m_legalPos = true;
						m_borderCylinder.ShowBorder(false);

						//backup plans
						m_safePos = m_pControl.m_focus.transform.position;
						m_safeReferencePos = m_rootReference.transform.localPosition;
					}
					else {
						// illegal position, visual cue!
						// model not allowed!!
						m_legalPos = false;
						m_borderCylinder.ShowBorder(true);
					}
				}
				else {
					// illegal position, visual cue!
					// model not allowed!!
					m_legalPos = false;
					m_borderCylinder.ShowBorder(true);
				}
				if(deltaVector.magnitude > float.Epsilon)
					m_moved = true;
				// keep track of previous position//
				m_startingPosition = collision;
			}
			return true;
		}
		return false;
	}

	public override bool Stationary(Finger finger, int catchOrder) {
		return this.Move(finger, catchOrder);
	}

	// set gizmo according to input
	public void SetToMinimumHeight() {
		// if model is horizontal enough then show gizmo at effector bound
		if(DistanceToGround(m_pControl.m_focus.transform.position) < 1.0f) {
			transform.position = m_pControl.m_focus.transform.position + transform.up;
		}
		// otherwise just put it right at the effector
		else {
			transform.position = m_pControl.m_focus.transform.position;
		}
	}

	public override bool End(Finger finger, int catchOrder) {
		if(!m_legalPos) {
			if(m_pControl.HasFocus()) {
				// safe place to return to
				m_pControl.m_focus.transform.position = m_safePos;
				m_rootReference.transform.localPosition = m_safeReferencePos;
			}
		}

		// message to keep grid in place if needed =.=;;;;
		Vector3 bottomBound = BotControl.GetMinBounds(m_pControl.m_focus);
		// if model is too low then 
		float minDistToGround = DistanceToGround(bottomBound);
		if(minDistToGround < 0.5f) {
			if(AboveGrid(bottomBound)) {
				m_pControl.m_focus.transform.position -= m_pControl.m_focus.transform.up 
														* minDistToGround;
			}
			else {
				m_pControl.m_focus.transform.position += m_pControl.m_focus.transform.up 
														* minDistToGround;
			}
		}

		m_borderCylinder.ShowBorder(false);
		m_legalPos = true;

		RotationGizmo.m_moving = false;

		m_pControl.SetFocus(m_pControl.GetFocus());

		PlacementControl.SetPlanarControlsActive(true);

		// re-engage effect after vertical motion
		if(m_pControl.HasFocus()) {
			PropControl propControl = 
				m_pControl.m_focus.GetComponentInChildren<PropControl>();
			if(propControl) {
				propControl.ConnectSockets();

				propControl.OpenContext();
				propControl.SetMoving(false);
			}
		}

		SetToMinimumHeight();

		if(m_moved) {
			modelPersistence.SaveActiveScene();
			m_moved = false;
		}
		return true;
	}

	void LateUpdate() {
		// project onto the obj normal
		if(m_pControl.HasFocus()) {
			if(AboveGrid(m_pControl.m_focus.transform.position)) {
				// draw lineRenderer between the gizmo and its projection on the grid
				LineRenderer lr = GetComponent<LineRenderer>();
				lr.SetPosition(0, transform.position);
				lr.SetPosition(1, ProjectOnGrid());
			}
			else {
				LineRenderer lr = GetComponent<LineRenderer>();
				lr.SetPosition(0, new Vector3());
				lr.SetPosition(1, new Vector3());
			}
		}
		else {
			LineRenderer lr = GetComponent<LineRenderer>();
			lr.SetPosition(0, new Vector3());
			lr.SetPosition(1, new Vector3());
		}
	}
}

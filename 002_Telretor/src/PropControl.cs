/*
 * Handles one prop's touch input and lifecycle. Start looks up the camera, the placement control,
 * the grid cube and the managers, links the sockets under the prop's parent to this prop, listens
 * for application mode changes and registers with TouchControl. A single-finger touch in Build
 * mode selects the prop by focusing its parent; Move and Stationary only set the moving flag; End
 * hides the border, reopens the context wheel, connects sockets and shows the placement controls
 * again. Mode changes switch the material between opaque and translucent, or destroy the whole
 * model when entering Stow.
 */
using UnityEngine;

public class PropControl : Controller
{
		public string m_resourcePath;
		public PlacementControl m_pControl;
		public GameObject m_gridCube;
		public Camera m_mainCamera;
		public bool m_isMoving;
		private BorderCylinder m_borderCylinder;
		private Vector3 m_closestPoint;
		private StateControl appState;
		public ModelPersistence modelPersistence;
		public bool isDrawerItem;
		/// <summary>
		/// Zero means no ID yet; GetID fills it on first use unless SetID ran first.
		/// </summary>
		private int m_uiniqueId;
		private PropSocket[] propSockets;
		/// <summary>
		/// Holds the context wheel's object while the wheel is open; OpenContext builds at most one
		/// at a time.
		/// </summary>
		private GameObject m_contextTarget;

		public bool m_hasContext = true; // Having the icon be disabled will keep large legs etc from displaying the descriptor for that object on top of the character
		public bool m_registerTouch = true; // Having the prop be ignored completely will keep large legs etc from interfering with selection of bigger parts of the robot which they would otherwise cover

		void Start ()
		{
				m_uiniqueId = 0;

				m_isMoving = false;

				m_mainCamera = GameObject.FindGameObjectWithTag (Tags.MAIN_CAMERA).GetComponent<Camera> ();
				m_pControl = GameObject.FindGameObjectWithTag (Tags.PLACEMENTCONTROL).GetComponent<PlacementControl> ();
				m_gridCube = GameObject.FindGameObjectWithTag (Tags.GRID_CUBE);
				GameObject borderCylinder = m_gridCube.transform.Find ("BorderCylinder").gameObject;
				m_borderCylinder = borderCylinder.GetComponent<BorderCylinder>();

				// Get states and necessary components
				GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
				appState = managers.GetComponent<StateControl>();
				modelPersistence = managers.GetComponent<ModelPersistence>();

				if(transform.parent != null)
				{
					// Collects sockets from the whole parent hierarchy, not just this object.
					// propSockets stays null when there is no parent, and ConnectSockets checks
					// for that.
					propSockets = transform.parent.GetComponentsInChildren<PropSocket>();

					for(int i = propSockets.Length - 1; i >= 0; --i)
					{
						propSockets[i].SetOwningProp(this);
					}
				}

				EventMessenger.AddListener<ApplicationStateChangeEvent>(OnApplicationModeChanged);

				if(m_registerTouch)
				{
					// The index is counted from the end of the list. With 5 controllers
					// registered, the prop goes in at index 3.
					TouchControl.Insert(TouchControl.GetControllerCount() - 2, this); // just above the camera drag
				}

				if(appState.mode == Modes.Play)
				{
					SetTransparent();
				}
		}

		/// <summary>
		/// Drawer items are skipped. Other props get a transparent diffuse shader with alpha 32 of
		/// 255, about 12.5% opacity. Reading mr.material gives this renderer its own material
		/// instance, so other props are not affected.
		/// </summary>
		void SetTransparent ()
		{
				if (isDrawerItem) {
						return; // Don't ever turn drawer items transluscent
				}

				MeshRenderer mr = GetComponent<MeshRenderer> ();
				if (mr) {
						Material m = mr.material;
						m.shader = Shader.Find ("Legacy Shaders/Transparent/Diffuse");
						m.SetColor ("_Color", new Color32 (213, 213, 213, 32));
				}
		}

		public void OnApplicationModeChanged (ApplicationStateChangeEvent eventInfo)
		{		
				if (isDrawerItem) {
						return; // Don't ever turn drawer items back to normal
				}

				// Leaving Build closes any open wheel and hides the placement controls, whatever
				// mode comes next.
				if (eventInfo.fromMode == Modes.Build) {
						// Fresh start
						CloseContext ();

						PlacementControl.SetControlsActive (false);
				} 
		
				// Stow destroys the whole model through its parent. Build makes the prop opaque
				// again, while Play, Stage and Sleep make it translucent. The parent is then
				// reactivated in all four of those modes.
				if (eventInfo.toMode == Modes.Stow) 
				{
						// If destroying a prop during save mode then make sure that the whole model will go away
						if (transform.parent != null) {
								Destroy (transform.parent.gameObject);
						}
				} else if (eventInfo.toMode == Modes.Build || eventInfo.toMode == Modes.Play || eventInfo.toMode == Modes.Stage || eventInfo.toMode == Modes.Sleep) 
					{
							if(eventInfo.toMode == Modes.Build)
							{
								Tracking.LogSceneModeEntered();
								MeshRenderer mr = GetComponent<MeshRenderer> ();
								if (mr) {
									Material m = mr.material;
									m.shader = Shader.Find ("Legacy Shaders/Diffuse");
									m.SetColor ("_Color", new Color32 (213, 213, 213, 255));
								}
							}
							else
							{
								SetTransparent();
							}
							if(eventInfo.fromMode == Modes.Build)
							{
								Tracking.LogSceneModeLeft();
							}
						
						
							if(transform.parent != null)
							{
								transform.parent.gameObject.SetActive(true);
							}
					}
		}

		public int GetID ()
		{
				// Falls back to Unity's instance ID. Calling SetID(0) makes the next GetID take
				// the instance ID again.
				if (m_uiniqueId == 0) {
						m_uiniqueId = GetInstanceID ();
				}
				return m_uiniqueId;
		}

		public void SetID (int id)
		{
				m_uiniqueId = id;
		}

		/// <summary>
		/// Position and rotation are applied to the parent's local transform, because the parent is
		/// the object that gets focused and moved.
		/// </summary>
		public void SetPosition (Vector3 pos)
		{
				transform.parent.localPosition = pos;
		}

		public void SetRotation (Quaternion quat)
		{
				transform.parent.localRotation = quat;
		}

		void OnDestroy ()
		{
				TouchControl.Remove (this);
		}

		/// <summary>
		/// Starts a ray outside the box, at the bounds' diagonal length behind the centre along
		/// -side, and casts it toward +side. The result is the distance from the centre to the face
		/// it enters. For example, a unit cube at the origin with side +x starts at x≈-1.73, hits
		/// x=-0.5 and returns 0.5. A miss returns 0.
		/// </summary>
		public float GetDistanceToColliderSides (Vector3 side)
		{
				BoxCollider collider = GetComponent<BoxCollider>();
				float distance = collider.bounds.size.magnitude;

				Ray ray = new Ray (transform.position - side * distance, side);

			RaycastHit hitRes = new RaycastHit();
			if( collider.Raycast (ray, out hitRes, distance * 2.0f))
				{
						return (transform.position - hitRes.point).magnitude;
				}

				return 0f;
		}

		private Bounds CalculateAABB (GameObject go)
		{
				// The box starts with zero size at the object's pivot, so it always contains that
				// point. The child that is this prop's own object is skipped, and only the
				// renderers of the other children are added.
				Bounds result = new Bounds (go.transform.position, Vector3.zero);
				for (int i = 0; i < go.transform.childCount; ++i) {
						Transform child = go.transform.GetChild (i);
						if (child.gameObject == gameObject) {
								continue;
						}
						MeshRenderer[] renderers = child.gameObject.GetComponentsInChildren<MeshRenderer> ();
						for (int j = 0; j < renderers.Length; ++j) {
								result.Encapsulate(renderers[j].bounds.min);
								result.Encapsulate(renderers[j].bounds.max);
						}
				}

				return result;
		}

		public void ComputeBounds (GameObject go)
		{
				// Only the height comes from the computed bounds; the collider's width and depth
				// are fixed at 1.
				Bounds bounds = CalculateAABB (go);
				BoxCollider collider = GetComponent<BoxCollider>();
				collider.size = new Vector3 (1.0f, bounds.size.y, 1.0f);
		}

		public void CloseContext ()
		{
				// Runs the wheel's own Destroy cleanup before destroying its object. Once Unity
				// has destroyed it, the null check in OpenContext lets a new wheel be built.
				if (m_contextTarget != null) {
						PropContextWheel context = m_contextTarget.GetComponent<PropContextWheel> ();
						if (m_contextTarget != null) {
								context.Destroy ();
						}

						Destroy (m_contextTarget);
				}	
		}

		public void OpenContext ()
		{
				if(!m_hasContext)
				{
					return;
				}
			
				// The wheel's object is placed at the parent's origin and gets this prop's
				// PlacementControl.
				if (m_contextTarget == null) {
						m_contextTarget = new GameObject ("Target");
						m_contextTarget.transform.SetParent (transform.parent, true);
						m_contextTarget.transform.localPosition = new Vector3 (0, 0, 0);
	
						var menu = m_contextTarget.AddComponent<PropContextWheel> ();
						menu.target = m_contextTarget;
						menu.m_pControl = m_pControl;
				}

				
		}

		/// <summary>
		/// Any first-caught tap shows the placement controls and clears the moving flag.
		/// </summary>
		public override bool Tap (Finger finger, int catchOrder)
		{
				if (catchOrder > 0)
						return false;

				PlacementControl.SetControlsActive (true);

				m_isMoving = false;
				
				return true;
		}

		/// <summary>
		/// Closes the context of a different focused prop, leaving this prop's own wheel open, then
		/// makes this prop's parent the focus.
		/// </summary>
		public void ClearContext ()
		{
				GameObject prop = transform.parent.gameObject;	
				GameObject focus = m_pControl.GetFocus ();
		
				if (focus != null) {
						PropControl propControl = focus.GetComponentInChildren<PropControl> ();
						
						//only close context if it isn't this incase of the actions being called when multiple menus are active
						if (propControl != this) {
								if (propControl != null) {
										propControl.CloseContext ();
								}
						}
				}

				m_pControl.SetFocus (prop);
		}

		public override bool Touch (Finger finger, int catchOrder)
		{
				// A second finger, a later catch order or any mode other than Build ends a move
				// that is in progress, and the touch is refused.
				if (catchOrder > 0 || TouchControl.GetTouchCount () > 1 || appState.mode != Modes.Build) {
						if (m_isMoving) {
								End ();
						}
						return false;
				}

				m_isMoving = false;
				
				Ray ray = m_mainCamera.ScreenPointToRay (Input.mousePosition); // ! If they touch without a mouse, this won't work
				RaycastHit hit = new RaycastHit ();
				Collider thisColl = GetComponent<Collider> ();
				// Only a hit on this prop's own collider within 100 units selects it.
				if (thisColl.Raycast (ray, out hit, 100.0f)) {
						ClearContext ();
						return true;
				}
		
				return false;

		}

		public void SetMoving (bool state)
		{
			m_isMoving = state;
		}

		public override bool Move (Finger finger, int catchOrder)
		{
				// If we start with multiple fingers or add more, just ignore
				if (TouchControl.GetTouchCount () > 1)
						return false;

				// Only marks the prop as moving; this method changes no position.
				m_isMoving = true;					
				return true;
		}

		public override bool Stationary (Finger finger, int catchOrder)
		{
				return Move (finger, catchOrder);
		}

		/// <summary>
		/// Reopens the wheel only for props that have one, and shows the placement controls again
		/// only while something is focused.
		/// </summary>
		public void End ()
		{
				m_borderCylinder.ShowBorder (false);	

				if(m_hasContext)	
				{
					OpenContext ();
				}

				ConnectSockets();
				m_isMoving = false;

				if (m_pControl.HasFocus ()) {
						PlacementControl.SetControlsActive (true);
				}
		}

		public void ConnectSockets()
		{
			// Calls End on each socket, going from last to first.
			if(propSockets != null)
			{
				for(int i = propSockets.Length - 1; i >= 0; --i)
				{
					propSockets[i].End();
				}
			}
		}
	
		public override bool End (Finger finger, int catchOrder)
		{
				// Does the same work as End() but returns false.
				End ();
				return false;
		}
}

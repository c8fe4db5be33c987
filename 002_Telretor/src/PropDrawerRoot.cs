/*
 * Builds a drawer whose single root icon expands into one placement item per path in
 * propResources. Each item shows a scaled, spinning preview of its prefab in its drawer cell. A
 * touch that drags away from the drawer root first moves that preview; past a distance threshold
 * it spawns a real copy under the grid cube, which then follows the finger. On release the copy is
 * dropped onto the placement grid, focused and given its context. The callback then adds it to the
 * active bot's props and saves.
 */
using System;
using UnityEngine;

public class PropDrawerRoot : DrawerRoot
{
	/// <summary>
	/// Each path becomes one placement item, and the same string is stored on every copy spawned
	/// from it.
	/// </summary>
	public string[] propResources;

	public PlacementControl m_pControl;
	ModelPersistence modelPersistence;

	[Serializable]
	public class PlacementIconItem : DrawerItem
	{
		protected Action<PropControl> createdCallback;
		ModelPersistence modelPersistence;
		protected string m_resourcePath;
		PropDrawerRoot m_drawerRoot;
		Camera m_mainCamera;
		GameObject m_placementGrid;
		GameObject m_copy;

		GameObject m_prefab;

		Vector3 m_startingPosition;

		/// <summary>
		/// Set in Move once a drag passes the direction test and once the copy is spawned; End
		/// clears both.
		/// </summary>
		bool dragging;
		bool propCreated;
		
		
		Rect rect;
		GameObject prop;

		/// <summary>
		/// Degrees per second around Y, applied to the idle preview in Update.
		/// </summary>
		Vector3 rotationSpeed = new Vector3 (0, -35, 0);

		Vector2 fingerOffset;
		Vector2 touchPosition;
		Vector2 rootPosition;
		/// <summary>
		/// These are fractions of Screen.width or a cosine. At 1000 px wide, a drag starts after 20
		/// px and a copy spawns after 150 px. The drag must point within about 57° of the
		/// root-to-touch direction.
		/// </summary>
		float createDistance=0.15f;
		float scrollDistance=0.02f;
		float dragDirectionThreshold=0.55f;

		public PlacementIconItem(GameObject prefab, PropDrawerRoot drawerRoot, Action<PropControl> callback, string resPath) {
			GameObject managers = GameObject.FindWithTag (Tags.MANAGERS);
			this.modelPersistence = managers.GetComponent<ModelPersistence>();

			this.createdCallback = callback;
			this.m_prefab = prefab;
			this.m_drawerRoot = drawerRoot;
			this.m_mainCamera = GameObject.FindGameObjectWithTag (Tags.MAIN_CAMERA).GetComponent<Camera> ();
			this.m_resourcePath = resPath;

		}

		public override void Update() 
		{
			if(prop != null && !dragging) {
				prop.transform.eulerAngles += Time.deltaTime * rotationSpeed;
			}
		}

		/// <summary>
		/// Lazily creates the preview on the drawer layer, then recentres it on the cell each call.
		/// </summary>
		public override void SetPosition(int x, int y, int width, int height, Vector2 rootPosition)
		{
			bool recalculate = false;
			if (prop == null) {
				prop = GameObject.Instantiate (this.m_prefab);
				PropControl pc = (PropControl)prop.GetComponentInChildren(typeof(PropControl));
				pc.isDrawerItem = true;
				Util.SetLayerRecursively (prop, LayerMask.NameToLayer ("DrawerLayer2"));
				recalculate=true;
			}

			if(!prop.activeSelf) {
				return;
			}

			if (!dragging || propCreated) {
				prop.transform.position = m_mainCamera.ScreenToWorldPoint (new Vector3 (x + width / 2, y + height / 2, 10));
				// Shifts the object by the gap between its pivot and its collider's centre, so the
				// collider, not the pivot, sits at the cell centre.
				prop.transform.position+=prop.transform.position-prop.GetComponentInChildren<Collider>().bounds.center;
			}


			Projector projector=prop.GetComponentInChildren<Projector> ();
			if(projector){
				projector.gameObject.SetActive(false);

			}
				

			rect.x = x;
			rect.y = y;
			this.rootPosition = rootPosition;

			// Rescaling runs only when the cell size changes or the preview was just created.
			if (rect.width != width || rect.height != height || recalculate) {
				rect.width = width;
				rect.height = height;
				// Rotation and scale are cleared while measuring, so the screen rect is taken from
				// the unrotated, unit-scale prop; the rotation is restored afterwards.
				Quaternion rot = prop.transform.rotation;
				prop.transform.rotation = Quaternion.identity;
				prop.transform.localScale = new Vector3 (1, 1, 1);
				Rect objRect = Util.GetObjectScreenRectCol (prop.gameObject);
				prop.transform.rotation = rot;
				float propArea = objRect.width * objRect.height;
				float finalArea = width * height * 0.6f;
				// Scale is linear and area quadratic, hence the square root. Example: a 100x100
				// cell targets 6000 px²; a 50x40 prop (2000 px²) gets scale sqrt(3) ≈ 1.73.
				prop.transform.localScale = new Vector3 (1, 1, 1) * Mathf.Sqrt (finalArea / propArea);
			}

		}
		/// <summary>
		/// Casts upward along the object's up axis from 10 units below the pivot to find the
		/// collider's lower face. It returns the pivot's height above that face, so pivot = point +
		/// offset rests the collider on a surface.
		/// </summary>
		public Vector3 GetOffset(GameObject go)
		{
			BoxCollider collider = go.GetComponentInChildren<BoxCollider>();
			Ray ray = new Ray(go.transform.position - go.transform.up * 10.0f, go.transform.up);
			
			RaycastHit hit = new RaycastHit();
			if (collider.Raycast(ray, out hit, 20.0f))
			{
				return (go.transform.up * (go.transform.position - hit.point).magnitude);
			}
			// Zero when the 20-unit ray misses the box collider.
			return Vector3.zero;
		}

		public void CreateProp(){

			m_copy = GameObject.Instantiate (m_prefab);
			GameObject grid_cube = GameObject.FindGameObjectWithTag (Tags.GRID_CUBE);
			
			m_placementGrid = grid_cube.transform.Find ("PlacementGrid").gameObject;
			m_copy.transform.rotation = grid_cube.transform.rotation;
			m_copy.transform.parent = grid_cube.transform;
			
			Camera cam = GameObject.FindGameObjectWithTag(Tags.MAIN_CAMERA).GetComponent<Camera>();
			Ray ray = cam.ScreenPointToRay(Input.mousePosition);
			Plane plane = new Plane(m_placementGrid.transform.forward, m_placementGrid.transform.position);
			float d = 0.0f;
			// If the ray misses the grid plane, m_startingPosition keeps whatever value it already
			// held.
			if(plane.Raycast(ray, out d))
			{
				m_startingPosition = ray.GetPoint(d);
			}
			
			
			
			
			m_copy.transform.position = m_startingPosition+GetOffset(m_copy);

			// Any focused prop's context is closed, and placement controls stay disabled until End
			// re-enables them.
			GameObject activeObject = m_drawerRoot.m_pControl.GetFocus();
			if (activeObject != null)
			{
				PropControl pControl = activeObject.GetComponentInChildren<PropControl>();
				if (pControl != null)
				{
					pControl.CloseContext();
				}
			}
			PlacementControl.SetControlsActive(false);
			
			PropControl propControl = m_copy.GetComponentInChildren<PropControl> ();
			propControl.m_resourcePath = m_resourcePath;

			// The copy's position is then replaced by the ray's hit on a camera-facing plane
			// through the world origin, when there is one.
			Plane camPlane=new Plane( -m_mainCamera.transform.forward, Vector3.zero);
			float camPlaneDist = 0.0f;
			if(camPlane.Raycast(ray, out camPlaneDist))
			{
				Vector3 hitpoint = ray.GetPoint(camPlaneDist);
				m_copy.transform.position=hitpoint;
			}
			
			if (createdCallback != null)
			{
				createdCallback(propControl);
			}

		}
		public override Rect GetRect()
		{
			return rect;
		}

		/// <summary>
		/// Records where the touch began and the offset from the finger to the preview's screen
		/// position; Move uses both.
		/// </summary>
		public override bool Touch(Finger finger)
		{
			touchPosition=finger.position;
			bool touch=GetRect ().Contains(finger.position);
			if(touch)
				fingerOffset=m_mainCamera.WorldToScreenPoint(prop.transform.position)-(Vector3)finger.position;
			return touch;
		}
		
		/// <summary>
		/// Returns true while a drag is in progress. It returns false before a drag begins and on
		/// the move that spawns the copy.
		/// </summary>
		public override bool Move(Finger finger)
		{
			if (dragging) {
				if(!propCreated) {
					Vector2 pos = finger.position+fingerOffset;
					prop.transform.position = m_mainCamera.ScreenToWorldPoint (new Vector3 (pos.x, pos.y, 10));

				}else{
					// After spawning, the copy follows the finger on a camera-facing plane through
					// the ROOT object, or through the origin if that object is absent.
					GameObject root = GameObject.FindGameObjectWithTag (Tags.ROOT);
					Vector3 rootPosition=Vector3.zero;
					if(root!=null){
						rootPosition=root.transform.position;
					}
					Plane camPlane=new Plane( -m_mainCamera.transform.forward, rootPosition);
					float camPlaneDist = 0.0f;
					Ray ray = m_mainCamera.ScreenPointToRay((Vector3)finger.position);
					if(camPlane.Raycast(ray, out camPlaneDist))
					{
						Vector3 hitpoint = ray.GetPoint(camPlaneDist);
						m_copy.transform.position=hitpoint;
					}
				}
				
				
				// Spawning happens once per drag, when the finger is more than createDistance of
				// screen width from its starting touch.
				if(!propCreated && Vector2.Distance(finger.position, touchPosition)>createDistance*Screen.width){
					
					CreateProp();
					propCreated=true;
					return false;
				}else{

				return true;
				}
			}else{
				// A drag begins only after the finger leaves the preview by scrollDistance and
				// moves roughly outward from the drawer root. Other motion is left unhandled and
				// returns false.
				if(Vector2.Distance(finger.position, m_mainCamera.WorldToScreenPoint(prop.transform.position))>scrollDistance*Screen.width){
					Vector2 rectPos=touchPosition-rootPosition;
					Vector2 dragDirection=finger.position-touchPosition;
					float dot=Vector2.Dot(dragDirection.normalized, rectPos.normalized);


					if(dot>dragDirectionThreshold){
						dragging=true;
						return true;
					}
				}

				return false;

			}
		}

		public override bool End(Finger finger)
		{
			if (propCreated) {
				Plane plane = new Plane (m_placementGrid.transform.forward, m_placementGrid.transform.position);
				float d = 0.0f;
				Ray ray2 = new Ray (m_copy.transform.position,  - m_copy.transform.up);
				// The copy is projected along its down axis onto the grid plane, then lifted by
				// GetOffset so its collider rests on the grid.
				if (plane.Raycast (ray2, out d)) {
					Vector3 towardsRoot = ray2.GetPoint (d);
					m_copy.transform.position = towardsRoot + GetOffset (m_copy);
				}

				m_drawerRoot.m_pControl.SetFocus (m_copy);
				PropControl propControl = m_copy.GetComponentInChildren<PropControl> ();
				propControl.OpenContext ();
				//opened context

				PlacementControl.SetControlsActive (true);


			} 
			// Runs on every release, including a tap or a drawer scroll: it saves the scene and
			// resets all drag state.
			modelPersistence.SaveActiveScene();
			dragging = false;
			propCreated=false;
			fingerOffset = Vector2.zero;
			touchPosition=Vector2.zero;
			return false;
		}
	}

	/// <summary>
	/// Loads every prop prefab and wraps each in a placement item under one root icon, which fills
	/// the only slot in firstItems.
	/// </summary>
	public override void Start()
	{
		base.Start ();

		GameObject managers = GameObject.FindWithTag (Tags.MANAGERS);
		this.modelPersistence = managers.GetComponent<ModelPersistence>();

		string iconPath = "Drawers/Icons/";
		firstItems = new DrawerItem[1];
		SelectedListItem rootIcon = new SelectedListItem (iconPath + "Prop/skatepark");
		// Opening and closing the prop list both save the active structure.
		rootIcon.SetUnselectedCallback (openPropsCallback,string.Empty);
		rootIcon.SetSelectedCallback (closePropsCallback,string.Empty);

		PlacementIconItem[] placeItems = new PlacementIconItem[propResources.Length];
		for(int i=0;i<propResources.Length;i++) {
			placeItems[i] = new PlacementIconItem ((GameObject)Resources.Load(propResources[i]),this,  PlacementCallback, propResources[i]);
		}
		rootIcon.AddItems (placeItems);
		
		firstItems[0] = rootIcon;
	}

	public void PlacementCallback(PropControl pc)
	{
		// Registers the new prop with the active bot before saving, so the save includes it.
		modelPersistence.activeBotControl.props.Add(pc);
		modelPersistence.SaveActiveStructure (false);
	}

	public void openPropsCallback(string arg)
	{
		modelPersistence.SaveActiveStructure (false);
	}
	public void closePropsCallback(string arg)
	{
		modelPersistence.SaveActiveStructure (false);
	}
}

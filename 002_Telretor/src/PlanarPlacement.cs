/*
 * Lets a single finger drag the focused object across the grid's horizontal plane. Touch starts a
 * drag only when the finger hits this object's collider, and it saves the focused object's
 * position and the root reference's local position. Move then shifts the focus by how far the
 * finger's plane hit point has moved since the last frame. End puts the saved positions back if
 * the drag finished more than 10 units from the grid centre, turns the vertical and rotation
 * controls back on, reopens the prop's context and saves the scene if anything moved. Every
 * LateUpdate drops this object onto the grid plane below the focus.
 */
using UnityEngine;

public class PlanarPlacement : Controller
{
		public PlacementControl m_pControl;
		public GameObject m_gridCube;
		public GameObject m_rootReference;
		private Camera m_mainCamera;
		private	Vector3 m_startingPosition;
		private GameObject m_owner;
		private Transform m_placementGrid;
		/// <summary>
		/// False once the finger's plane point has gone more than 10 units from the grid centre
		/// during a drag; End reads it to decide whether to restore m_oldPos and m_oldReferencePos.
		/// </summary>
		bool m_isLegalPos;
		Vector3 m_oldPos;
		Vector3 m_oldReferencePos;

		BorderCylinder m_borderCylinder;

		/// <summary>
		/// Set by Move only when a non-zero offset was applied, so End saves the scene only after a
		/// real displacement.
		/// </summary>
		private bool m_moved = false;
		public ModelPersistence modelPersistence;

		/// <summary>
		/// Switched by OnDisplayChanged; while false, Touch refuses every touch.
		/// </summary>
		private bool m_active;

		void Start ()
		{
				m_active = false;
				m_moved = false;
				m_isLegalPos = true;
				m_mainCamera = GameObject.FindGameObjectWithTag (Tags.MAIN_CAMERA).GetComponent<Camera> ();
				m_placementGrid = m_gridCube.transform.Find("PlacementGrid");
				GameObject borderCylinder = m_gridCube.transform.Find ("BorderCylinder").gameObject;
				m_rootReference = m_gridCube.transform.Find ("RootReference").gameObject;
				m_borderCylinder = borderCylinder.GetComponent<BorderCylinder>();

				GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
				modelPersistence = managers.GetComponent<ModelPersistence>();

				EventMessenger.AddListener<PlacementPlanarDisplayEvent> (OnDisplayChanged);

				TouchControl.AddFirst (this);
		}

		/// <summary>
		/// The renderer, the collider and m_active change together, so a hidden handle can neither
		/// be seen nor hit by the collider raycast in Touch.
		/// </summary>
		public void OnDisplayChanged (PlacementPlanarDisplayEvent eventInfo)
		{
			GetComponent<MeshRenderer> ().enabled = eventInfo.state;
			GetComponent<Collider> ().enabled = eventInfo.state;

			m_active = eventInfo.state;
		}

		void ProjectOnGrid ()
		{
				// Casts a ray from the focused object along its own down axis onto the plane
				// through the grid, using the grid's forward axis as the normal. If the ray misses
				// the plane (parallel or pointing away), this object keeps its last position.
				if (m_pControl.HasFocus ()) {
						Ray r = new Ray (m_pControl.m_focus.transform.position, -m_pControl.m_focus.transform.up);

						Plane gridPlane = new Plane (this.m_placementGrid.forward, this.m_placementGrid.position);
						float distance = 0.0f;
						if (gridPlane.Raycast (r, out distance)) {
								this.transform.position = r.GetPoint (distance);
						}
				}
		}

		/// <summary>
		/// Intersects the finger's camera ray with the plane through the grid, using the grid
		/// cube's up axis as the normal. On a miss it returns false and sets point to Vector3.zero.
		/// </summary>
		private bool GetPlaneCollision (out Vector3 point, Vector3 fingerPos)
		{
				Ray ray = m_mainCamera.ScreenPointToRay (fingerPos);
				Plane tp = new Plane (m_gridCube.transform.up, this.m_placementGrid.position);
				float distance = 0.0f;
				if (tp.Raycast (ray, out distance)) {
						point = ray.GetPoint (distance);
						return true;
				}
				point = Vector3.zero;
				return false;
		}

		public override bool Touch (Finger finger, int catchOrder)
		{
				if (!m_active)
						return false;

				// A second finger, or a later catch order, ends the drag through End, which runs
				// the same restore and save as a normal release.
				if (catchOrder > 0 || TouchControl.GetTouchCount () > 1) {
						End (finger, catchOrder);
						return false;
				}

				if (!m_pControl.HasFocus ()) {
						return false;
				}

				Ray ray = m_mainCamera.ScreenPointToRay (finger.position);
				RaycastHit hit;
				// The positions saved here are the ones End restores if the drag ends outside the
				// border.
				if (GetComponent<Collider>().Raycast (ray, out hit, 100.0f)) {
						// The root reference should never be missing
						m_oldPos = m_pControl.m_focus.transform.position;
						m_oldReferencePos = m_rootReference.transform.localPosition; 

						Vector3 nextPos;
						if (GetPlaneCollision (out nextPos, finger.position)) {
								m_startingPosition = nextPos;
								return true;
						}

						return false;
				}
				return false;
		}

		public override bool Move (Finger finger, int catchOrder)
		{
				var pc = m_pControl.GetFocus();
				Vector3 nextPos;

				var propControl = pc.GetComponentInChildren<PropControl>();
			
				if (propControl != null)
				{
					propControl.CloseContext();
					propControl.SetMoving(true);
				}
				
			
				if (catchOrder > 0 || TouchControl.GetTouchCount () > 1) {
						End (finger, catchOrder);
						return false;
				}

				if (GetPlaneCollision (out nextPos, finger.position)) {
						if (pc != null) {
							
								PlacementControl.SetVerticalControlsActive (false);
								PlacementControl.SetRotationControlsActive (false);
			
								// The offset is incremental. For example, start (0,0,0) and next
								// (1,0,2) give diff (-1,0,-2), and the focus moves by (1,0,2). It
								// keeps its offset from the finger instead of snapping under it.
								var diff = m_startingPosition - nextPos;

								if (diff.magnitude > float.Epsilon) {
									
										m_pControl.m_focus.transform.position -= diff;
										// Keeps the root reference at the focus's position,
										// expressed in the grid cube's local space.
										m_rootReference.transform.localPosition = m_gridCube.transform.InverseTransformPoint (m_pControl.m_focus.transform.position);

										// Distances over 10 show the border once and mark the
										// position illegal; distances under 10 hide it again. A
										// distance of exactly 10 changes neither.
										float dist = Vector3.Distance (nextPos, this.m_placementGrid.transform.position);

										if (dist > 10f && m_isLegalPos) {
												this.m_borderCylinder.ShowBorder (true);
												m_isLegalPos = false;
										}
										if (dist < 10f) {
												this.m_borderCylinder.ShowBorder (false);
												m_isLegalPos = true;
										}
				
										m_moved = true;
								}
		

								// Updated every frame, even when the offset was zero, so the next
								// diff measures only new movement.
								m_startingPosition = nextPos;
						}
				
						return true;
				} else {
						End (finger, catchOrder);
						return false;
				}
		}
		public override bool Stationary (Finger finger, int catchOrder)
		{
				return Move (finger, catchOrder);
		}
	
		/// <summary>
		/// Always returns true. The focus may be null here, so the restore and the prop lookup
		/// check it before using it.
		/// </summary>
		public override bool End (Finger finger, int catchOrder)
		{
				var pc = m_pControl.GetFocus();

				if (!m_isLegalPos) {
						if (pc != null)
								pc.transform.position = m_oldPos;
						m_rootReference.transform.localPosition = m_oldReferencePos;
				}

				m_isLegalPos = true;
				this.m_borderCylinder.ShowBorder (false);

				var propControl = pc != null ? pc.GetComponentInChildren<PropControl>() : null;
				PlacementControl.SetVerticalControlsActive (true);
				PlacementControl.SetRotationControlsActive (true);
				
				if(propControl != null)
				{
					propControl.ConnectSockets();
					propControl.OpenContext();
					propControl.SetMoving(false);
				}
		
				// Saving happens only here, at release, not on every move frame.
				if(m_moved)
				{
						modelPersistence.SaveActiveScene();
						m_moved = false;
				}
				
				return true;
		}

		/// <summary>
		/// LateUpdate runs after all Update calls, so the projection uses the focus position after
		/// this frame's moves.
		/// </summary>
		void LateUpdate ()
		{
				ProjectOnGrid ();
		}
}

/*
 * Makes this object follow a focused GameObject's position and rotation, and switches groups of
 * placement controls on or off by broadcasting display events. The active flag is static, so every
 * instance shares it. SetFocus snaps at once, LateUpdate keeps following each frame, and
 * ClearContext closes the context of a PropControl found under the focus.
 */
using UnityEngine;

public class PlacementControl : Controller 
{
		public GameObject m_focus;
		/// <summary>
		/// Only SetControlsActive writes this flag; the per-group setters send their events without
		/// changing it.
		/// </summary>
		static bool m_active = false;

		public static bool GetControlsActive ()
		{
				return m_active;
		}

		public static void SetControlsActive (bool state)
		{
				m_active = state;

				EventMessenger.SendEvent<PlacementPlanarDisplayEvent> (new PlacementPlanarDisplayEvent (state));
				EventMessenger.SendEvent<PlacementRotationDisplayEvent> (new PlacementRotationDisplayEvent (state));
				EventMessenger.SendEvent<PlacementVerticalDisplayEvent> (new PlacementVerticalDisplayEvent (state));
		}

		public static void SetVerticalControlsActive (bool state)
		{
				EventMessenger.SendEvent<PlacementVerticalDisplayEvent> (new PlacementVerticalDisplayEvent (state));
		}

		/// <summary>
		/// This setter toggles the planar and rotation displays together.
		/// </summary>
		public static void SetPlanarControlsActive (bool state)
		{
				EventMessenger.SendEvent<PlacementPlanarDisplayEvent> (new PlacementPlanarDisplayEvent(state));
				EventMessenger.SendEvent<PlacementRotationDisplayEvent> (new PlacementRotationDisplayEvent (state));
		}

		public static void SetRotationControlsActive (bool state)
		{
				EventMessenger.SendEvent<PlacementRotationDisplayEvent> (new PlacementRotationDisplayEvent (state));
		} 

		public bool HasFocus ()
		{
				return m_focus != null;
		}

		public void SetFocus (GameObject go)
		{
				// Passing null drops the focus and leaves the transform where it last was.
				m_focus = go;
			
				if (go != null) {
						transform.position = m_focus.transform.position;
						transform.rotation = m_focus.transform.rotation;
				}
		}

		public GameObject GetFocus ()
		{
				return m_focus;
		}

		public void ClearContext ()
		{
				GameObject focus = GetFocus ();
			
				if (focus != null) {
						PropControl propControl = focus.GetComponentInChildren<PropControl> ();
					
						//only close context if it isn't this incase of actions being called when multiple menus are active
						if (propControl != this) {
								if (propControl != null) {
										propControl.CloseContext ();
								}
						}
				}
		}

		/// <summary>
		/// LateUpdate runs after Update, so this picks up any movement the focus made during the
		/// frame.
		/// </summary>
		void LateUpdate ()
		{
				if (m_focus != null) {
						transform.position = m_focus.transform.position;
						transform.rotation = m_focus.transform.rotation;
				}
		}
}

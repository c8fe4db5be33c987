/*
 * Defines a two-item context wheel for a prop, with delete and duplicate. Tap turns the selected
 * item index into a tracking log entry and then calls that item's Tap. Delete removes the prop
 * from the active bot's list and from TouchControl, clears the focus, destroys the prop's parent
 * object and saves. Duplicate clones the parent object under the grid cube, moves the clone aside
 * and focuses it.
 */
using System;
using UnityEngine;

[Serializable]
public class DuplicatePropButton : BaseContextItem
{
		public PlacementControl m_pControl;
		public GameObject m_target;
		private float deltaPosition;

		public DuplicatePropButton (string path, PlacementControl pControl, GameObject target) : base (path)
		{
				m_pControl = pControl;
				m_target = target;
		}

		public override bool Touch (Vector2 position)
		{
				if (base.Touch(position)) {
						return true;
				}

				return false;
		}

		public override bool Move (Finger finger)
		{
				return true;
		}

		public override void Tap (Vector2 position)
		{
				// The prop is the object above the wheel's target, and its PropControl sits
				// somewhere in that hierarchy.
				var propControl = m_target.transform.parent.GetComponentInChildren<PropControl>();
			
				m_pControl.SetFocus (null);
				
				propControl.CloseContext ();
				GameObject prop = m_target.transform.parent.gameObject;

				GameObject box = GameObject.Instantiate (prop, prop.transform.position, prop.transform.rotation);
				box.transform.SetParent (GameObject.FindGameObjectWithTag (Tags.GRID_CUBE).transform);
			
				// The clone copies the parent hierarchy, and the open wheel's object sits under
				// that parent (PropControl.OpenContext puts it there), so the copied wheel
				// component is removed. A fresh wheel is opened on the clone at the end.
				UnityEngine.Object.Destroy (box.GetComponentInChildren<PropContextWheel> ());
				propControl.modelPersistence.activeBotControl.props.Add (box.GetComponentInChildren<PropControl>());

				// Moves the clone along the prop's negative right axis by twice the distance from
				// the prop's centre to its collider face. For example, a face 0.5 units away gives
				// a shift of 1.0.
				Vector3 right = -propControl.transform.right;
				float distance = propControl.GetDistanceToColliderSides (right);
				box.transform.position += right * (distance * 2.0f);

				propControl.modelPersistence.SaveActiveScene();

				m_pControl.SetFocus (box);

				propControl = box.GetComponentInChildren<PropControl>();
				
				propControl.OpenContext ();
		}
}

[Serializable]
public class PropContextWheel : ContextWheelBase
{
		public PlacementControl m_pControl;
		private LineRenderer m_lineRenderer;

		/// <summary>
		/// The list and TouchControl entries are removed before the deferred Destroy, so neither
		/// keeps a reference to the destroyed prop, and SaveActiveScene no longer finds the prop in
		/// the active bot's list.
		/// </summary>
		public void Delete (Vector2 pos)
		{
				var prop = transform.parent.GetComponentInChildren<PropControl>();
			
				prop.modelPersistence.activeBotControl.props.Remove (prop);

				TouchControl.Remove (prop);

				m_pControl.SetFocus (null);

				UnityEngine.Object.Destroy (target.transform.parent.gameObject);
			
				prop.modelPersistence.SaveActiveScene();
				PlacementControl.SetControlsActive (false);
		}

		override public void Start ()
		{
				GameObject asobj = GameObject.FindWithTag(Tags.AUDIO);
				guiAudio = asobj.GetComponent<GUIAudio>();
				// Index 0 is delete and index 1 is duplicate; the switch in Tap relies on this
				// order.
				contextItems = new BaseContextItem[2];
				contextItems [0] = new SimpleTapButton ("Context/Sprites/Delete", Delete);
				contextItems [1] = new DuplicatePropButton ("Context/Sprites/Duplicate", m_pControl, target);

				base.Start ();
			
				menuRadius = 1.0f;
		}

		override public void Update ()
		{
				base.Update ();
		}
	
		public override bool Tap (Finger finger, int catchOrder)
		{
				// Return false so that the parent's tap function gets called instead
				if (finger != this.activeFinger || catchOrder > 0) {
						return false;
				}
				
			
				// A negative or out-of-range index selects nothing, and the tap is passed on by
				// returning false.
				if (activeFingerIndex >= 0 && activeFingerIndex < contextItems.Length) {
						switch (activeFingerIndex) {
						case 0:
								Tracking.LogContextMenuClick("delete");
								break;
						case 1:
								Tracking.LogContextMenuClick("duplicate");
								break;
						}
						contextItems [activeFingerIndex].Tap (finger.position);
						return true;
				}

				return false;
		}
}

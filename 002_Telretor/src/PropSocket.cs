/*
 * While the owning prop is moving, this socket looks for overlapping sockets on other props and
 * draws a lightning line to any that face nearly the same way. End then snaps the parent prop onto
 * that socket and removes the line. SetOwningProp must run before any trigger, because
 * OnTriggerStay reads owningControl.
 */
using UnityEngine;

public class PropSocket : MonoBehaviour
{
		public Material m_lightningMat;

		bool withinRange;
		
		PropControl owningControl;
		PropSocket otherSocket;

		public void SetOwningProp(PropControl control)
		{
			owningControl = control;
		}

		void OnTriggerStay (Collider other)
		{
				if (!owningControl.m_isMoving) {
						return;
				}

				if (other.tag == Tags.PROP_SOCKET) {	
						if (other.gameObject.name != gameObject.name) {
								PropControl control = other.transform.parent.gameObject.GetComponentInChildren<PropControl> ();
			
								if (control != owningControl) {
										otherSocket = other.GetComponent<PropSocket>();
										float dot = Vector3.Dot (other.transform.forward, transform.forward);

										// Forward vectors are unit length, so the dot is 1 when
										// they are aligned; 1 - dot < 0.01 allows about 8 degrees
										// of tilt. Sockets at the same spot are skipped.
										if (1.0f - dot < 0.01f && !Mathf.Approximately (Vector3.Distance (other.transform.position, transform.position), 0)) {
												withinRange = true;
												DisplayLightning (other.transform.position, transform.position);
										} else {
												withinRange = false;
										}
								}
						}
				}
		}

		public void End ()
		{
				if (otherSocket == null || !withinRange) {
					return;
				}

				// A renderer is only present while lightning is shown.
				if (owningControl.m_isMoving && GetComponent<LightningRenderer> ()) {
						// With this socket at (0,0,0) and the other at (1,0,0), the parent moves
						// by (1,0,0).
						transform.parent.position += otherSocket.transform.position - transform.position;
				}
				HideLightning ();
		}

		void OnTriggerExit (Collider other)
		{
				if (other.tag == Tags.PROP_SOCKET) {
						HideLightning ();
						otherSocket = null;
				}			
		}

		void DisplayLightning (Vector3 start, Vector3 end)
		{
				LightningRenderer lRenderer = GetComponent<LightningRenderer> ();
				if (lRenderer == null) {
						lRenderer = gameObject.AddComponent<LightningRenderer> ();
				}
		
				lRenderer.SetPosition (0, start, m_lightningMat);
				lRenderer.SetPosition (1, end, m_lightningMat);
		}

		void HideLightning ()
		{
				LightningRenderer lRenderer = GetComponent<LightningRenderer> ();
				if (lRenderer != null) {
						Destroy (lRenderer);
				}	
		}
}

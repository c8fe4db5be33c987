/*
 * Each LateUpdate, turns the object about its parent's up axis so that its forward points at the
 * camera's projection onto the plane through the object perpendicular to that axis. The camera
 * position is cast along the parent's up toward that plane, and the hit point gives the direction
 * used to set right, forward and up.
 */
using UnityEngine;

public class YawTowardsCamera : MonoBehaviour {

	Camera m_mainCamera = null;

	void Start() {
		m_mainCamera = GameObject.FindGameObjectWithTag(Tags.MAIN_CAMERA).
				GetComponent<Camera>();
	}

	void LateUpdate() {
		Plane plane = new Plane(transform.parent.transform.up, transform.position);
		Vector3 viewVector = (m_mainCamera.transform.position - transform.position).normalized;
		// flip the up depending
		Vector3 upVec = -transform.parent.transform.up;
		// The cast goes down when the camera is above the plane and up when it is level or below,
		// so the ray heads toward the plane.
		if(Vector3.Dot(viewVector, transform.parent.transform.up) <= 0.0f)
			upVec *= -1.0f;

		float depth = 0.0f;
		Ray ray = new Ray(m_mainCamera.transform.position, upVec);
		if(plane.Raycast(ray, out depth)) {
			Vector3 point = ray.GetPoint(depth);

			// set Z-axis towards this point
			Vector3 towardsCam = (point - transform.position).normalized;
			// Right is derived from the parent's up and the facing direction before forward and up
			// are set, keeping the three axes perpendicular.
			transform.right = Vector3.Cross(transform.parent.transform.up, 
											towardsCam).normalized;
			transform.forward = towardsCam;
			transform.up = transform.parent.transform.up;
		}
	}
}

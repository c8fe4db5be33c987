/*
 * Each frame, sets this object's rotation to the target's world rotation undone.
 */
using UnityEngine;

public class InvertCamera : MonoBehaviour {

	public Transform target;

	public void Update()
	{
		transform.rotation = Quaternion.Inverse(target.rotation);	
	}
}

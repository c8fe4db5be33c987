/*
 * Removes the GameObject it sits on when Close is called.
 */
using UnityEngine;

public class ModifyGizmoStateIndicator : MonoBehaviour {

	public void Close()
	{
		// Removal takes effect after the current Update loop and takes child objects with it.
		Destroy (gameObject);
	}

}

/*
 * Destroys its object in Finished unless the Animator's "activate" bool is set.
 */
using UnityEngine;

public class DestroyWhenFinished : MonoBehaviour {

	public void Finished()
	{
		if(!GetComponent<Animator>().GetBool("activate"))
		{
			Destroy (gameObject);
		}
	}

}

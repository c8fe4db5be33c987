/*
 * Shows or hides named prefabs from Resources under a holder transform, based on a bitmask where
 * bit i stands for objectList[i]. Start must run first, because it sizes the object cache and
 * finds the camera and camera controller. Every change goes through the three-argument SetField,
 * which acts only on bits that differ from the current mask and reuses spawned objects.
 */
using UnityEngine;

public class EnvironmentMultiSwapper : MonoBehaviour {

	public Transform holder;
	GameObject[] sourceObjects;
	public int objectActive;
	public string[] objectList;
	Camera editorCamera;
	CameraController cameraController;
	// --------------------------
	// Use this for initialization
	// --------------------------
	public void Start () {
		sourceObjects = new GameObject[objectList.Length];
		// get the components we need from the other scene objects
		GameObject mainCamera = GameObject.FindWithTag(Tags.MAIN_CAMERA);
		editorCamera = mainCamera.GetComponent<Camera>();
		GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
		cameraController = managers.GetComponent<CameraController>();
	}
	public int ActivateIndex(int index, bool instant)
	{
		// Adds bit index to the current mask and returns the new mask; with index 2 and mask 1 the
		// result is 5.
		SetField(objectActive | (1 << index), instant);
		return objectActive;
	}
	public int DeactivateIndex(int index, bool instant)
	{
		SetField(objectActive & ~(1 << index), instant);
		return objectActive;
	}
	public void SetField(int field, bool instant, bool focus)
	{
		// XOR marks changed bits; current 0101 and field 0110 give 0011, so object 0 turns off,
		// object 1 turns on and object 2 is left alone.
		int change = objectActive ^ field;
		for (int i = 0; i < 32; i++) {
			int mask = 1 << i;
			if((change & mask) != 0 && i < objectList.Length){
				if((field & mask) != 0){
					EnvironmentController controller = null;
					if(sourceObjects [i] == null){
						GameObject obj = Instantiate(Resources.Load<GameObject>(objectList[i]));
						// Reading the prefab's local pose before reparenting and writing it back
						// keeps that pose relative to holder.
						Vector3 pos = obj.transform.localPosition;
						Quaternion rot = obj.transform.localRotation;
						Vector3 scale = obj.transform.localScale;
						obj.transform.parent = holder.transform;
						obj.transform.localScale = scale;
						obj.transform.localRotation = rot;
						obj.transform.localPosition = pos;
						sourceObjects[i] = obj;
						controller = sourceObjects[i].GetComponent<EnvironmentController>();
						if(controller != null){controller.index = i;}
					}
					if(!instant){
						sourceObjects[i].GetComponent<Animator>().SetBool("activate", true);
						controller = sourceObjects[i].GetComponent<EnvironmentController>();
						if(focus && controller != null && controller.IsMovable()){
							Vector3 worldPos = controller.GetPosition();
							Vector2 viewPos = editorCamera.WorldToViewportPoint(worldPos);
							// Pans only when the object's viewport point lies outside the camera's
							// rect.
							if(!editorCamera.rect.Contains(viewPos)){
								cameraController.PanTo(worldPos, 2.4f, true);		// pan to it
							}
						}
					}
				} else {
					// A non-instant deactivate only clears the animator flag, so the object stays
					// cached.
					if(!instant){
						if(sourceObjects[i] != null)
						{
							sourceObjects[i].GetComponent<Animator>().SetBool("activate", false);
						}
						
					} else {
						Destroy(sourceObjects[i]);
					}
				}
			}
		}
		objectActive = field;
	}
	public void SetField(int field, bool instant)
	{
		SetField(field, instant, true);
	}
	public void SetObjectPositionAndRotation(int index, Vector3 position, Quaternion rotation){
		// Ignores indices that are out of range or not spawned yet.
		if(index < 0 || index >= sourceObjects.Length) {return;}
		if(sourceObjects [index] == null) {return;}
		EnvironmentController controller = sourceObjects [index].GetComponent<EnvironmentController>();
		if(controller != null && controller.IsMovable()){
			controller.SetPositionAndRotation(position, rotation);
		}
	}
}

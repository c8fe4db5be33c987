using UnityEngine;

public class Sun : MonoBehaviour {
    public float maxBounceIntensity;

    private Light sunLight;
    private Light sunBounceLight;

	public void Start(){
		GameObject sunTag = GameObject.FindWithTag(Tags.SUN_LIGHT);
		sunLight = sunTag.GetComponent<Light>();

		sunTag = GameObject.FindWithTag(Tags.SUN_BOUNCE); 
		sunBounceLight = sunTag.GetComponent<Light>();
	}

	public void Update(){
		// Adjust the bounce - multiplied by a multiplier between 0 - 1, using dot product between the  
		// forward of the bounce and a positive world up
		Quaternion rotation = Quaternion.FromToRotation(sunLight.transform.forward, -transform.forward);   
		sunLight.transform.rotation = rotation * sunLight.transform.rotation;

		float vec = Vector3.Dot(sunLight.transform.forward, -Vector3.up);
		float clamped = Mathf.Clamp(vec, 0, 1);
		sunBounceLight.intensity = clamped * maxBounceIntensity;
	}
}

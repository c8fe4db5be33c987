/*
 * Puts a full-screen GUITexture overlay in front of the view and hides it again. The first
 * SetOverlay call with a prefab assigned creates the overlay object and stretches it to the screen
 * size. Each later call reactivates it and sets its alpha, z depth and layer. HideOverlay
 * deactivates it and sets alpha to zero.
 */
using UnityEngine;

public class OverlayComponent : MonoBehaviour
{
	
	/// <summary>
	/// Caps the overlay opacity: SetOverlay multiplies its alpha by this, so alpha 1 gives 0.257.
	/// </summary>
	float overlayMaxAlpha=0.257f;	
	public GameObject overlayPrefab;
	GameObject overlayObject;
	
	public void SetOverlay(float alpha, float depth, int layer)
	{
		if (overlayObject == null && overlayPrefab != null)
		{
			overlayObject = GameObject.Instantiate(overlayPrefab);
			
			// Rect is a struct, so it is copied, changed and assigned back.
			Rect pi = overlayObject.GetComponent<GUITexture>().pixelInset;
			pi.width = Screen.width;
			overlayObject.GetComponent<GUITexture>().pixelInset = pi;
			
			pi = overlayObject.GetComponent<GUITexture>().pixelInset;
			pi.height = Screen.height;
			overlayObject.GetComponent<GUITexture>().pixelInset = pi;
		}
		
		if (overlayObject != null)
		{
			overlayObject.SetActive(true);
			
			Color ctex = overlayObject.GetComponent<GUITexture>().color;
			ctex.a = alpha * overlayMaxAlpha;
			overlayObject.GetComponent<GUITexture>().color = ctex;
			
			Vector3 p = overlayObject.transform.position;
			p.z = depth;
			overlayObject.transform.position = p;
			overlayObject.layer = layer;
		}
	}
	
	public void HideOverlay()
	{
		if (overlayObject != null)
		{
			overlayObject.SetActive(false);
			Color c =overlayObject.GetComponent<GUITexture>().color;
			c.a = 0.0f;
			overlayObject.GetComponent<GUITexture>().color = c;
		}
	}
}

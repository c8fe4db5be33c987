/*
 * Shows a brief full-screen flash: Flash builds a new LinearInterpol(1, 0, flashDuration), and
 * while its position is at most 1, Update stretches the GUITexture to the screen size and uses the
 * curve's value as alpha.
 */
using UnityEngine;

public class FlashComponent : MonoBehaviour
{
	public float flashDuration = 0.3f;
	
	GUITexture flashTexture;
	LinearInterpol flashCurve = null;
	
	public void Flash()
	{
		flashCurve = new LinearInterpol(1, 0, this.flashDuration);
	}
	
	void Start () 
	{
		flashTexture = GetComponent<GUITexture>();
	}
	
	void Update () 
	{
		if (flashCurve != null && flashCurve.Position() <= 1)
		{	
			if (flashTexture.pixelInset.width != Screen.width)
			{
				Rect pi = flashTexture.pixelInset;
				pi.width = Screen.width;
				flashTexture.pixelInset = pi;
			}
			
			if (flashTexture.pixelInset.height != Screen.height)
			{
				Rect pi = flashTexture.pixelInset;
				pi.height = Screen.height;
				flashTexture.pixelInset = pi;
			}
			
			Color c = flashTexture.color;
			
			c.a = flashCurve.V();
				
			flashTexture.color = c;
		}
    }
}

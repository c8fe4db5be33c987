/*
 * Implements the buttons of a context wheel. On the first SetPosition call an item builds its
 * sprite and a base prefab, parents the sprite under the prefab, and sets the Animator's "open"
 * flag. Every call then places the prefab on a plane through the origin facing -z, at the camera's
 * screen projection of the given world point, and rescales the sprite. Touch hit-tests a screen
 * point against a radius around the sprite. ContextItem adds the poser and wheel. ModifyButton
 * uses these on a tap to close the wheel and gizmo and spawn a ReplacementGizmo for the same
 * poser.
 */
using UnityEngine;

[System.Serializable]
public class BaseContextItem
{
	private static string contextItemObjectPath = "Context/Sprites/ContextItem";
	private GameObject baseObject;
	public SpriteRenderer spriteRenderer;
	protected string path;
	
	private Camera editorCamera;
	
	public BaseContextItem ()
	{
		GameObject mainCamera = GameObject.FindWithTag (Tags.MAIN_CAMERA);
		this.editorCamera = mainCamera.GetComponent<Camera>();
	}
	
	public BaseContextItem (string path)
	{
		this.path = path;
		GameObject mainCamera = GameObject.FindWithTag (Tags.MAIN_CAMERA);
		this.editorCamera = mainCamera.GetComponent<Camera>();
	}
	
	public void SetPosition (Vector3 position)
	{
		if (spriteRenderer == null)
		{
			// If sprite creation fails, spriteRenderer stays null and the method returns, so the
			// next SetPosition call attempts creation again.
			spriteRenderer = Util.CreateSprite (path, "ContextItem");
			if (spriteRenderer == null)
			{
				return;
			}
			
			// On the highlight layer so it does not interfere with camera orbit around part
			spriteRenderer.gameObject.layer = LayerMask.NameToLayer ("Highlight");
			
			// Create base object at position
			baseObject = Object.Instantiate (Resources.Load (contextItemObjectPath)) as GameObject;
			if (baseObject == null)
			{
				Debug.LogError ("ContextItem base object not found: " + contextItemObjectPath);
				return;
			}
			
			// Reparent and position particle under base object
			spriteRenderer.gameObject.transform.parent = baseObject.transform;
			// The sprite sits at the base object's origin, so moving the base object at the end of
			// this method moves the sprite with it.
			spriteRenderer.gameObject.transform.localPosition = Vector3.zero;
			
			// Set animation to load on pop
			baseObject.GetComponent<Animator>().SetBool("open", true);
		}
		Vector3 normalizedPosition = Util.GetPointInPlane (new Plane(-Vector3.forward, Vector3.zero), editorCamera.WorldToScreenPoint (position));
		baseObject.transform.position = normalizedPosition;
		
		// The sprite is enlarged only on short screens. A 7 cm screen gives 14 / min(14, 7) = 2,
		// for a scale of 0.5. Any height of 14 cm or more gives a factor of 1, for a scale of
		// 0.25.
		float height = Util.PixelsToCm ((int)Util.screen.height);
		float targetSize = 14f;
		spriteRenderer.transform.localScale = Vector3.one * 0.25f * (targetSize / Mathf.Min (targetSize, height));
	}
	
	public void Destroy ()
	{
		// Destroy base object
		if (spriteRenderer != null)
		{
			// After SetPosition has reparented the sprite, its parent is the base object, so
			// destroying that parent removes the sprite as well.
			Object.Destroy(spriteRenderer.transform.parent.gameObject);
		}
	}
	
	public virtual bool Touch (Vector2 position)
	{
		if (spriteRenderer == null || editorCamera == null)
		{
			return false;
		}
		
		Vector2 spritePosition = editorCamera.WorldToScreenPoint(spriteRenderer.transform.position);
		// The hit radius scales with screen height. On a 1080 px screen it is 32.4 px, measured
		// from the sprite's projected screen position.
		float dragRadius = (Screen.height * 0.03f); // arbitrary scalar is arbitrary
		if (Vector2.Distance (spritePosition, position) <= dragRadius)
		{
			return true;
		}
		
		return false;
	}
	
	public virtual bool Move (Finger finger)
	{
		return true;
	}
	
	public bool End (Vector2 position)
	{
		return true;
	}
	
	public virtual void Tap (Vector2 position)
	{
	}
}

[System.Serializable]
public class ContextItem : BaseContextItem
{
	protected ContextWheel wheel;
	protected Poser poser;
	
	public ContextItem (string path, Poser poser, ContextWheel wheel) : base (path)
	{
		this.poser = poser;
		this.wheel = wheel;
	}
}

[System.Serializable]
public class ModifyButton : ContextItem
{
	public ModifyButton (string path, Poser poser, ContextWheel wheel) : base (path, poser, wheel)
	{
	}
	
	public override void Tap (Vector2 position)
	{
		// The tap acts only if it lands within this button's hit radius. The wheel is destroyed
		// before the gizmo is closed.
		if (Touch (position))
		{
			wheel.Destroy ();
			this.poser.CloseGizmo();
			
			GameObject replacementGizmoGO = new GameObject("ModifyGizmo");
			ReplacementGizmo replacementGizmo = replacementGizmoGO.AddComponent<ReplacementGizmo>();
			replacementGizmo.poser = poser;
		}
	}
}

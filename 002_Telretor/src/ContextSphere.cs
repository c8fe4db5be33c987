/*
 * Places a sphere over the active structure that expands on Start and contracts when the user taps
 * it or touches outside it. Awake reads the active bot from ModelPersistence and subscribes to
 * structure changes, which keep currentBot current for DestroySphere. Start registers the
 * controller in TouchControl after GUIController, enlarges it on short screens and caches the main
 * camera. Update pins the sprite and collider to the z = 0 plane under the sphere's screen
 * projection.
 */
using UnityEngine;
using System.Collections.Generic;

public class ContextSphere : Controller
{
	public GameObject sprite;
	public Collider sphere;
	public Poser poser;
	
	private BotControl currentBotControl;
	private GameObject currentBot;
	private Camera editorCamera;
	
	private void Awake()
	{
		EventMessenger.AddListener<ActiveStructureChangedEvent> (OnActiveStructureChanged);
		GameObject managers = GameObject.FindWithTag (Tags.MANAGERS);
		ModelPersistence persistance = managers.GetComponent<ModelPersistence>();
		currentBotControl = persistance.activeBotControl;
		currentBot = persistance.activeBot;
	}
	
	public void Start ()
	{
		// Play expanding animation
		(GetComponent("Animator") as Animator).SetTrigger ("Expand");
		
		// Add control to priority queue
		TouchControl.AddAfter(string.Empty + typeof(GUIController), this);
		
		// Set scale based on display
		if(sprite != null)
		{
			float targetCmSize = 12f; // Bad, arbitrary values here.
			// The scale never drops below 1, so it only grows. A 6 cm screen gives 12 / 6 = 2,
			// doubling the size, and any screen of 12 cm or more leaves the size unchanged.
			float spriteSpriteScale = Mathf.Max(targetCmSize / Util.PixelsToCm( (int)Util.screen.height), 1f);
			transform.localScale *= spriteSpriteScale;
		}
		
		GameObject mainCamera = GameObject.FindWithTag (Tags.MAIN_CAMERA);
		editorCamera = mainCamera.GetComponent<Camera>();
	}
	
	public void OnActiveStructureChanged (ActiveStructureChangedEvent eventInfo)
	{
		currentBotControl = eventInfo.newBotControl;
		// A null control from the event clears currentBot as well, so the two fields stay paired.
		if (currentBotControl != null)
		{
			currentBot = currentBotControl.gameObject;
		}
		else
		{
			currentBot = null;
		}
	}
	
	public void Update ()
	{
		if (sprite != null)
		{
			// Always face the camera
			Vector3 position = Util.GetPointInPlane(new Plane(-Vector3.forward, Vector3.zero), editorCamera.WorldToScreenPoint(transform.position));
			sprite.transform.position = position;
			sphere.transform.position = position;
		}
	}
	
	public override bool Touch (Finger finger, int catchOrder)
	{
		// Object deleted out from under us
		if (sphere == null)
		{
			return false;
		}
		
		// Destroy if touch has moved outside of sphere
		if (!Util.ScreenPointCollision (sphere, finger.position).success)
		{
			DestroySphere ();
			if (poser != null)
			{
				poser.partControl.UnHighlight(false);
			}
			return false;
		}
		
		return true;
	}
	
	public override bool Move (Finger finger, int catchOrder)
	{
		// Exit drag too far
		if (finger.tapRadiusBroken)
		{
			return false;
		}
		
		return true;
	}
	
	public override bool Stationary (Finger finger, int catchOrder)
	{
		return true;
	}
	
	public override bool Tap (Finger finger, int catchOrder)
	{
		// Spawn context wheel
		if (Util.ScreenPointCollision (sphere, finger.position).success)
		{
			if (poser != null)
			{
				poser.OpenGizmo();
			}
			
			DestroySphere ();
			return true;
		}
		return false;
	}
	
	public void DestroySphere ()
	{
		// The sphere is reparented to the current bot before contracting. It is also removed from
		// TouchControl, so it gets no further touches during the animation.
		transform.parent = currentBot.transform;
		(GetComponent("Animator") as Animator).SetTrigger("Contract");
		TouchControl.Remove (this);
	}
	
	public void EndContract ()
	{
		Destroy (gameObject);
	}
}

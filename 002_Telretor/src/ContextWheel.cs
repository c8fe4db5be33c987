using UnityEngine;

public class ContextWheelBase : Controller
{
	public GameObject target;
	protected BaseContextItem[] contextItems;
	protected float menuRadius;
	protected Finger activeFinger;
	protected int activeFingerIndex;
	private float menuSpacing;
	private ModelPersistence modelPersistence;
	protected GUIAudio guiAudio;
	private StateControl appState;
	
	public GUIAudio audio
	{
		get
		{
			return guiAudio;
		}
	}
	
	public void EnterDetailMode (Vector2 position, Poser poser, ContextWheel wheel)
	{
		wheel.Destroy ();
		poser.CloseGizmo ();
		
		// Pull up details
		modelPersistence.activeBotControl.FocusPart (poser.partControl, 1);
		appState.EnterDetailMode (poser.partControl);
	}
	
	public void TrashPart (Vector2 position, Poser poser, ContextWheel wheel)
	{
		wheel.Destroy ();
		poser.CloseGizmo ();
		
		// Separate and destroy the current part
		poser.partControl.Separate ();
		poser.partControl.Trash ();
		modelPersistence.SaveActiveStructure(false);
		guiAudio.Play ("trash_part");
	}
	
	public virtual void Start ()
	{
		menuSpacing = 360f / contextItems.Length;
		menuRadius = 1f;
		
		transform.position = target.transform.position;
		
		TouchControl.AddFirst (this);
		
		Tracking.LogContextWheelOpen();
		
		// Set up state data
		GameObject managers = GameObject.FindWithTag (Tags.MANAGERS);
		modelPersistence = managers.GetComponent<ModelPersistence>();
		appState = managers.GetComponent<StateControl>();
		
		GameObject managersObject = GameObject.FindWithTag (Tags.AUDIO);
		guiAudio = managersObject.GetComponent<GUIAudio>();
	}
	
	public virtual void Update ()
	{
		Vector3 normalizedPos = transform.position + (Vector3.up * menuRadius);
		// offset by half a step if there are an even number of items
		if (contextItems.Length % 2 == 0)
		{
			normalizedPos = Util.RotateVectorAroundPoint (normalizedPos, transform.position, (menuSpacing * .5f), -Vector3.forward);
		}
		for(int i = 0; i < contextItems.Length; i++)
		{
			// First item is in the right spot 
			if (i != 0)
			{
				normalizedPos = Util.RotateVectorAroundPoint (normalizedPos, transform.position, menuSpacing, -Vector3.forward);
			}
			contextItems[i].SetPosition (normalizedPos);
		}
	}
	
	public void Destroy ()
	{
		if (contextItems != null)
		{
			for (int i = 0; i < contextItems.Length; i++)
			{
				if (contextItems [i] != null)
				{
					contextItems [i].Destroy ();
				}
			}
		}
		TouchControl.Remove (this);
		Destroy (this);
	}
	
	public override bool Touch (Finger finger, int catchOrder)
	{
		// There is already an active finger, or we are subordinate
		if (activeFinger != null || catchOrder > 0)
		{
			return false;
		}
		
		// Check for context options
		for (int i = 0; i < contextItems.Length; i++)
		{
			if (contextItems[i].Touch (finger.position))
			{
				activeFinger = finger;
				activeFingerIndex = i;
				return true;
			}
		}
		
		return false;
	}
	
	public override bool Move (Finger finger, int catchOrder)
	{
		// Not the active finger, subordinate catcher
		if (finger != activeFinger || catchOrder > 0)
		{
			return false;
		}
		
		// Move all active contexts to new position
		if (activeFingerIndex >= 0 && activeFingerIndex < contextItems.Length)
		{
			return contextItems [activeFingerIndex].Move (finger);
		}
		
		return true;
	}
	
	public override bool Stationary (Finger finger, int catchOrder)
	{	
		return Move (finger, catchOrder);
	}
	
	public override bool End (Finger finger, int catchOrder)
	{
		// Not the active finger, subordinate catcher
		if (finger != activeFinger || catchOrder > 0)
		{
			return false;
		}
		
		// Finalize motion if a context was being used
		if (activeFingerIndex >= 0 && activeFingerIndex < contextItems.Length)
		{
			contextItems [activeFingerIndex].End (finger.position);
		}
		
		activeFinger = null;
		activeFingerIndex = -1;
		
		// Cannot only end and no longer control.
		// Will cause multiple contexts to pop allowing move without tap.
		return false;
	}
	
	public override bool Tap (Finger finger, int catchOrder)
	{
		// Not the active finger, subordinate catcher
		if (finger != activeFinger || catchOrder > 0)
		{
			return false;
		}
		return false;
	}
	
	// Destroy all context
	public void OnDestroy ()
	{
		Destroy ();
	}
}

[System.Serializable]
public class ContextWheel : ContextWheelBase
{
	public Poser poser;
	
	public override void Start ()
	{
		// Add all context items
		int elements = 2; // Duplicate and Delete 
		if (this.poser.partControl.Displacer != null && this.poser.partControl.Displacer.CanDisplace())
		{
			elements++;
		}
		if (this.poser.GetReplacementParts ().Length > 0)
		{
			elements++;
		}
		
		contextItems = new ContextItem [elements];
		
		contextItems[0] = new DuplicateButton("Context/Sprites/Duplicate", poser, this);
		contextItems[1] = new TapButton("Context/Sprites/Delete", poser, this, TrashPart);
		int i = 1;
		if (this.poser.partControl.Displacer != null && this.poser.partControl.Displacer.CanDisplace())
		{
			i++;
			this.contextItems[i] = new TapButton("Context/Sprites/Detail", poser, this, EnterDetailMode);
		}
		if (this.poser.GetReplacementParts ().Length > 0)
		{
			i++;
			this.contextItems[i] = new ModifyButton("Context/Sprites/Modify", poser, this);
		}
		
		// Call super start
		base.Start ();
		
		// Set other Wheel specific data
		menuRadius = (poser.GetGizmoScale() * 0.5f);
	}
	
	public override void Update ()
	{
		base.Update ();
		// Destroy without tap if gizmo is gone or untouched
		if (poser == null || activeFinger == null && !poser.IsGizmoOpen())
		{
			Destroy ();
		}
	}
	
	public override bool Tap (Finger finger, int catchOrder)
	{
		// Not the active finger, subordinate catcher
		if (finger != activeFinger || catchOrder > 0)
		{
			return false;
		}
		
		// Handle tap for each of the context options
		if (activeFingerIndex >= 0 && activeFingerIndex < contextItems.Length)
		{
			switch(activeFingerIndex)
			{
			case 0:
				Tracking.LogContextMenuClick("duplicate");
				break;
			case 1:
				Tracking.LogContextMenuClick("delete");
				break;
			case 2:
				Tracking.LogContextMenuClick("detail");
				break;
			case 3:
				Tracking.LogContextMenuClick("swap");
				break;
			default:
				break;
			}
			contextItems [activeFingerIndex].Tap (finger.position);
			return true;
		}
		
		return false;
	}
}

/*
 * Shows the poser's replacement parts on a circle of indicators and swaps a touched one in. Start
 * fills states from the poser, builds one part copy per indicator and listens for camera movement.
 * Update places the indicators around the poser's start position and destroys the gizmo after a
 * flagged miss if the camera is still. SwapIn animates the chosen copy onto the poser, replaces
 * the poser's part with a new instance, stores the old part's ID in that slot and saves the
 * structure.
 */
using UnityEngine;
using System.Collections;

using Telretor;

[System.Serializable]
public class ReplacementGizmo : ModifyGizmo {
	private GameObject[] stateIndicatorParts;
	/// <summary>
	/// Poser's local position captured at Start. Update converts it through the poser's parent each
	/// frame, so the circle follows the parent.
	/// </summary>
	private Vector3 gizmoOrigin;
    private bool destroy;
    private ModelPersistence modelPersistence;
    private GUIAudio guiAudio;
    private bool isCameraMoving;
    private float partScale = 0.4f;

	public ReplacementGizmo()
	{

	}

    public override void Awake()
    {
        base.Awake();
    }

    public override void Start() 
    {
        // states must hold the replacement IDs before base Start runs, since base Start sizes the
        // indicator array from it.
        base.states = poser.GetReplacementParts();
        base.Start();
		
		stateIndicatorParts = new GameObject[states.Length];
		for (int i = 0; i < stateIndicators.Length; i++)
		{
			SetStateIndicatorPart(i, states[i]);
        }
        
        gizmoOrigin = poser.transform.localPosition;
        
        GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
        modelPersistence = managers.GetComponent<ModelPersistence>();
        
        GameObject audio = GameObject.FindWithTag(Tags.AUDIO);
        guiAudio = audio.GetComponent<GUIAudio>();
        
        // Listen to Events
        EventMessenger.AddListener<MovingCameraEvent>(OnMovingCameraEvent);
    }

    public void OnMovingCameraEvent(MovingCameraEvent eventInfo)
    {
        isCameraMoving = eventInfo.isMoving;
    }
    
    new public void Update()
    {
        Vector3 gizmoOriginInWorld = poser.transform.parent.TransformPoint(gizmoOrigin);
        float r = 2*Mathf.PI / stateIndicators.Length;
        
        // Site 0 starts 0.5 units above the origin, and each next site turns by r = 2π/n. With an
        // even count, site 0 first turns by half a step, so 4 sites sit at 45, 135, 225 and 315
        // degrees from the top instead of one straight above.
        Vector3 sitePosition = gizmoOriginInWorld + Vector3.up * 0.5f;
        
        // Position some sites around a circle.
        if (stateIndicators.Length % 2 == 0)
        {
            // Even number
            sitePosition = Util.RotateVectorAroundPoint(sitePosition, gizmoOriginInWorld, r * 0.5f * Mathf.Rad2Deg, -Vector3.forward);
        }

        for (int i = 0; i < stateIndicators.Length; i++)
        {
            if (i != 0)
            {
                sitePosition = Util.RotateVectorAroundPoint(sitePosition, gizmoOriginInWorld, r * Mathf.Rad2Deg, -Vector3.forward);
            }
            stateIndicators[i].transform.position = sitePosition;
            stateIndicatorParts[i].transform.position = sitePosition;
        }
        
        // Self-destruct if we need to.
        if (destroy && !isCameraMoving)
        {
            Destroy();
        }
		
		// Cleared every frame, so a miss made while the camera moves is dropped rather than acted
		// on later.
		destroy = false;
    }
	
	/// <summary>
	/// Replaces the copy in slot state with a new copy of partID and starts it before scaling it.
	/// With partScale at 0, it would shrink by volume instead. Parenting comes last, so the copy
	/// keeps the world scale it was given.
	/// </summary>
	public void SetStateIndicatorPart(int state, string partID)
	{
		if (stateIndicatorParts[state] != null)
		{
			Destroy(stateIndicatorParts[state]);
		}

		stateIndicatorParts[state] = Instantiate(PartSupplier.GetPart(partID));
		PartControl part = stateIndicatorParts[state].GetComponent<PartControl>();
		part.nonInteractive = true;
		part.Start();
		
		if (partScale != 0)
		{
			part.transform.localScale = Vector3.one * partScale;
		}
		else
		{
			part.DownScalePartVolume(0.025f);
		}
		Util.SetLayerRecursively(part.gameObject, LayerMask.NameToLayer("Dialog"));
		stateIndicatorParts[state].transform.parent = stateIndicators[state].transform;
	}
	
	// replace the poser with the part in the given state
	public IEnumerator SwapIn(int state, float time)
	{
        // Moves, grows, turns and recolors the copy toward the poser for time seconds, summed from
        // Time.deltaTime. The color curves get no time warp.
        float delta = 0;
        
        LinearInterpol swapCurve = new LinearInterpol(stateIndicatorParts[state].transform.position, poser.transform.position, time);
        swapCurve.timeWarp = Interpol.SineSlowStartEnd;
        
        LinearInterpol growCurve = new LinearInterpol(stateIndicatorParts[state].transform.localScale, Vector3.one, time);
        growCurve.timeWarp = Interpol.SineSlowStartEnd;
        
        SphericalInterpol turnCurve = new SphericalInterpol(stateIndicatorParts[state].transform.rotation, poser.transform.rotation, time);
        turnCurve.timeWarp = Interpol.SineSlowStartEnd;
        
        LinearInterpol colorCurve = new LinearInterpol(stateIndicatorParts[state].GetComponent<PartControl>().GetColor(), poser.partControl.GetColor(), time);
        LinearInterpol specCurve = new LinearInterpol(stateIndicatorParts[state].GetComponent<PartControl>().GetSpecular(), poser.partControl.GetSpecular(), time);
        
        while (delta < time)
        {
            stateIndicatorParts[state].transform.position = swapCurve.VVector3();
            stateIndicatorParts[state].transform.localScale = growCurve.VVector3();
            stateIndicatorParts[state].transform.rotation = turnCurve.VQuaternion();
            
            stateIndicatorParts[state].GetComponent<PartControl>().SetColor(colorCurve.VColor(), specCurve.VColor());
            
            delta += Time.deltaTime;
            yield return null;
        }
        
		// The new part is made from the chosen ID before states[state] is overwritten with the
		// poser's current ID, which that slot then shows.
		GameObject newPart = Instantiate(PartSupplier.GetPart(states[state]));
		PartControl newPartControl = newPart.GetComponent<PartControl>();
		
		states[state] = poser.GetPartIDString();
		
		SetStateIndicatorPart(state, states[state]);
		stateIndicatorParts[state].transform.position = stateIndicators[state].transform.position;
		
		// Keeps the scale the new copy ended with, then grows the copy from zero back to that size
		// over 0.2 seconds.
		float scale = stateIndicatorParts[state].transform.localScale.x;
		stateIndicatorParts[state].transform.localScale = Vector3.zero;
		StartCoroutine(GrowPart(state, scale, 0.2f));
		
		// The new part takes over the poser part's place, material and original color. poser then
		// points at the new part, so later swaps replace it.
		newPartControl.Start();
		newPartControl.ReplacePart(poser.partControl);
		newPartControl.PaintMeshRecursively(poser.partControl.OrigMaterial);
		newPartControl.origColor = poser.partControl.origColor;
		
		poser = newPartControl.poser;
		
		modelPersistence.SaveActiveStructure(false);
	}
	
	public IEnumerator GrowPart(int state, float size, float time)
	{
		float delta = 0;
		LinearInterpol growCurve = new LinearInterpol(Vector3.zero, Vector3.one * size, time);
		growCurve.timeWarp = Interpol.SineSlowStartEnd;
		while (delta < time)
		{
			stateIndicatorParts[state].transform.localScale = growCurve.VVector3();
			delta += Time.deltaTime;
			yield return null;
		}

	}
	
	/// <summary>
	/// A touch with catchOrder above 0, or one that misses every indicator, flags the gizmo for
	/// destruction and returns false. A hit plays a sound, logs the swap and starts SwapIn for that
	/// slot.
	/// </summary>
	public override bool Touch(Finger finger, int catchOrder)
	{
        if (catchOrder > 0)
        {
            destroy = true;
            return false;
        }
        
        for (int i = 0; i < stateIndicators.Length; i++)
        {
			if (Util.IsPointOnCollider(stateIndicators[i].GetComponentInChildren<Collider>(), finger.position))
			{
				guiAudio.Play("exchange_part");
                Tracking.LogPartSwapped(poser.GetPartIDString(), states[i]);
                StartCoroutine(SwapIn(i, 0.2f));
                return true;
			}
		}
        destroy = true;
        return false;
    }
	
	public override bool Move(Finger finger, int catchOrder)
	{
	    return true;
    }

	public override bool Stationary(Finger finger, int catchOrder)
	{
        return Move(finger, catchOrder);
    }

	public override bool End(Finger finger, int catchOrder)
	{
        return true;
    }
    
    override public void Destroy()
    {
		// Null until Start has run. The copies are destroyed before base Destroy closes the
		// indicators they are parented to.
		if (stateIndicatorParts != null)
		{
			for (int i = 0; i < stateIndicatorParts.Length; i++)
			{
				Destroy(stateIndicatorParts[i]);
			}
		}
        base.Destroy();
    }
}

/*
 * Base for touch gizmos that show one indicator per state. It registers with TouchControl on Awake
 * and creates one copy of the Resources prefab per entry of states on Start. On Destroy it closes
 * each copy, unregisters and destroys its own GameObject.
 */
using UnityEngine;

using Telretor;

public class ModifyGizmo : Controller 
{
    public string[] states;
	public Poser poser;
	
	protected GameObject stateIndicator;
	protected GameObject[] stateIndicators;
    protected string pathToStateIndicator = "Poser/ModifyGizmoStateIndicator";
    
    public ModifyGizmo()
    {
    
    }
		
	public virtual void Awake() 
	{
		TouchControl.AddFirst(this);
	}
	
	public virtual void Start() 
	{		
        stateIndicator = Resources.Load<GameObject>(pathToStateIndicator);
        if (stateIndicator == null)
        {
            Debug.LogError("StateIndicator not found at " + pathToStateIndicator);
        }
        
		// states must already be filled here; ReplacementGizmo sets it just before calling this.
		stateIndicators = new GameObject[states.Length];
		
		for (int i = 0; i < stateIndicators.Length; i++)
		{
            stateIndicators[i] = Instantiate(stateIndicator);
        }
	}
		
	public virtual void Destroy()
	{
        for (int i = 0; i < stateIndicators.Length; i++)
		{
            stateIndicators[i].SendMessage("Close");
        }
		TouchControl.Remove(this);
		Destroy(gameObject);
	}
}

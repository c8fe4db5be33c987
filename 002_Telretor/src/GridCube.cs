/*
 * Moves this grid object and the ROOT-tagged object between stored scene and model positions when
 * the mode switches between model and part views. It also picks which of two cameras draws the
 * Grid and Extends layers. Start subscribes the handlers, and the mode handler records positions
 * before each switch and animates them through Transition. m_switchInit keeps the first recorded
 * root scene position across later model-to-part switches; Init only animates while it is false.
 */
using UnityEngine;

public class GridCube : MonoBehaviour
{
	private StateControl appState;
	public Vector3 m_gridScenePosition, m_gridModelPosition, m_rootScenePosition, m_rootModelPosition;
	public Camera m_gridCamera, m_defaultCamera;
	public bool m_switchInit;
	
	/// <summary>
	/// Needs an object tagged MANAGERS that carries a StateControl, because EndOfProcAnimation
	/// reads its mode.
	/// </summary>
	void Start()
	{
		transform.position = CameraConstants.origin;
		
		m_switchInit = false;
		
		GameObject manager = GameObject.FindWithTag(Tags.MANAGERS);
		appState = manager.GetComponent<StateControl>();
		EventMessenger.AddListener<ActiveStructureChangedEvent>(CurrentBotControlChanged);
		EventMessenger.AddListener<ApplicationStateChangeEvent>(OnApplicationModeChanged);
		EventMessenger.AddListener<ApplicationStateTransitionEvent>(OnApplicationTransitionChanged);
	}
	
	/// <summary>
	/// Moves the grid by the negated local offset of its RootReference child, so a child at (0,1,0)
	/// sends the grid one unit down.
	/// </summary>
	public bool Init()
	{
		if(!m_switchInit)
		{
			Transform rootRef = transform.Find("RootReference");
			Transition(gameObject, transform.position, transform.position - rootRef.localPosition);
			return true;
		}
		return false;
	}
	
	public void OnApplicationTransitionChanged(ApplicationStateTransitionEvent eventInfo)
	{
	}
	
	public void CurrentBotControlChanged(ActiveStructureChangedEvent eventInfo)
	{
		m_gridScenePosition = Vector3.zero;
		m_gridModelPosition = Vector3.zero;
	}
	
	public void OnApplicationModeChanged(ApplicationStateChangeEvent eventInfo)
	{
		if(eventInfo.toMode == Modes.MODEL_VIEW || eventInfo.toMode == Modes.POSE_VIEW)
		{
			m_gridCamera.cullingMask |= 1 << LayerMask.NameToLayer("Grid");
			m_gridCamera.cullingMask |= 1 << LayerMask.NameToLayer("Extends");
			m_defaultCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Extends"));
			m_defaultCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Grid"));
		}
		if(eventInfo.fromMode == Modes.POSE_VIEW && eventInfo.toMode == Modes.PART_VIEW)
		{
			m_gridCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Extends"));
			m_gridCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Grid"));
			m_defaultCamera.cullingMask |= 1 << LayerMask.NameToLayer("Extends");
			m_defaultCamera.cullingMask |= 1 << LayerMask.NameToLayer("Grid");
		}
		
		// Grid and root shift by the same rootDiff, which keeps their relative offset: root scene
		// (0,0,0), root model (2,0,0) and grid (5,0,0) send the grid to (3,0,0) and the root to
		// (0,0,0).
		if(eventInfo.fromMode == Modes.MODEL_VIEW && eventInfo.toMode == Modes.PART_VIEW)
		{
			if(!m_switchInit)
			{
				m_rootScenePosition = GameObject.FindGameObjectWithTag(Tags.ROOT).transform.localPosition;
				m_switchInit = true;
			}
			
			m_rootModelPosition = GameObject.FindGameObjectWithTag(Tags.ROOT).transform.localPosition;
			m_gridModelPosition = transform.localPosition;
			
			Vector3 rootDiff = m_rootModelPosition -  m_rootScenePosition;
			
			Transition(gameObject, m_gridModelPosition, m_gridModelPosition - rootDiff);
			Transition(GameObject.FindGameObjectWithTag(Tags.ROOT), m_rootModelPosition, m_rootScenePosition);
		}
		else if(eventInfo.fromMode == Modes.PART_VIEW && eventInfo.toMode == Modes.MODEL_VIEW)
		{
			m_rootScenePosition = GameObject.FindGameObjectWithTag(Tags.ROOT).transform.localPosition;
			m_gridScenePosition = transform.localPosition;
			
			Vector3 rootDiff = m_rootScenePosition -  m_rootModelPosition;
			
			Transition(gameObject, m_gridScenePosition, m_gridScenePosition - rootDiff);
			Transition(GameObject.FindGameObjectWithTag(Tags.ROOT), m_rootScenePosition, m_rootModelPosition);
		}
		else
		{
			// Any other mode change, including POSE-to-PART, lets the next model-to-part switch
			// record a fresh root scene position.
			m_switchInit = false;
		}
	}
	
	/// <summary>
	/// Each call builds a new clip with a 0.5 ease-in-out translation and plays it under the name
	/// Transition.
	/// </summary>
	public void Transition(GameObject gO, Vector3 fromPos, Vector3 toPos)
	{
		Animation transition = ProceduralAnimGen.Initialize(gO);
		AnimationClip clip = new AnimationClip();
		ProceduralAnimGen.Translate(clip, 0.5f, fromPos, toPos,
		                            AnimationCurve.EaseInOut);
		ProceduralAnimGen.AddClipAndPlay(transition, "Transition", clip);
	}
	
	public void EndOfProcAnimation(string parameter)
	{
		if(appState.mode == Modes.PART_VIEW)
		{
			// Hands both layers to the default camera, as the POSE-to-PART branch does.
			m_gridCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Extends"));
			m_gridCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Grid"));
			m_defaultCamera.cullingMask |= 1 << LayerMask.NameToLayer("Extends");
			m_defaultCamera.cullingMask |= 1 << LayerMask.NameToLayer("Grid");
		}
	}
	
	public void Translate(Vector3 amount)
	{
		this.transform.position = this.transform.position + amount;
	}
}

// Controls transitions between areas
using UnityEngine;
using Telretor.Extensions;

public class StateControl : MonoBehaviour {
    
    private Inventory _inventory;
    private ModelPersistence modelPersistence;
    private GUIController guiController;
    private TableSelectorController selectorController;
    private GameObject gridCube;
    private Camera editorCamera;
	private GUIAudio guiAudio;
	/// <summary>
	/// Set by EnterSelector and cleared by ExitEditor. IsInTransition also reports true while a
	/// transition event is still pending.
	/// </summary>
	public bool transition;

	public GameObject fullScreenSplash;
	private GameObject pauseScreen;
	public float trashBorderSize = 0.08f;
	public bool paused = false;
    /// <summary>
    /// These Time.time stamps let HandleCaches throttle cache clearing, mesh destruction and asset
    /// unloading.
    /// </summary>
    public float timeLastHandledCaches;
    public float timeLastEnterEditor;
    public float timeLastExitEditor;
    public float timeLastUnload;

    public CameraController cameraController;

    private Modes currentMode;
    private Modes lastMode;

	/// <summary>
	/// Setting the current mode again does nothing. Otherwise the old mode goes to lastMode and
	/// currentMode takes the new value before the ApplicationStateChangeEvent is sent. The event
	/// carries the active structure's data, or null when no bot control is active.
	/// </summary>
	public Modes mode
    {
        get { return currentMode; }
        set {
			if ( currentMode == value )
				return;
            lastMode = currentMode;
            TelretorData.Structure s = null;
            if (modelPersistence.activeBotControl != null)
               s = modelPersistence.activeBotControl.GetStructureData();
            var ev = new ApplicationStateChangeEvent {fromMode = currentMode, toMode = value, structure = s};
            currentMode = value;
            EventMessenger.SendEvent(ev);
        }
    }

    /// <summary>
    /// Destroys modify gizmos, closes open poser gizmos and prop context menus, and deactivates
    /// placement controls. It runs before switching between the editors and before returning to the
    /// selector.
    /// </summary>
    public void CloseGizmos() {
		foreach (var gizmo in FindObjectsOfType<ModifyGizmo>()) {
			gizmo.Destroy();
		}
		foreach (var poser in FindObjectsOfType<Poser>()) {
			if(poser.IsGizmoOpen())
				poser.CloseGizmo();
		}
		foreach (var controls in FindObjectsOfType<PropControl>()) {
			controls.CloseContext();
		}
        PlacementControl.SetControlsActive(false);
    }

    private ApplicationStateTransitionEvent currentTransition;

    /// <summary>
    /// Sends an event with transitionStarted true. If changeStateAfter is false, the mode changes
    /// before the event is sent. If it is true, the mode stays until EndCurrentTransition applies
    /// toMode. A new call replaces any pending transition without ending it.
    /// </summary>
    public void TransitionToState(Modes toMode, bool changeStateAfter)
    {
        var transition = new ApplicationStateTransitionEvent { fromMode = currentMode, toMode = toMode, transitionStarted = true };
        currentTransition = transition;
        if (!changeStateAfter)
            mode = toMode;
        EventMessenger.SendEvent(transition);
    }

    /// <summary>
    /// Re-sends the pending event with transitionStarted false, switches to its target mode if
    /// needed, and then clears it. It does nothing when no transition is pending.
    /// </summary>
    public void EndCurrentTransition()
    {
        if (currentTransition != null)
        {
            currentTransition.transitionStarted = false;
            EventMessenger.SendEvent(currentTransition);
            if (currentMode != currentTransition.toMode)
                mode = currentTransition.toMode;
            currentTransition = null;
        }
    }

    public bool IsInTransition()
    {
        return transition || currentTransition != null;
    }

    public bool InEditor
    {
        get { return mode == Modes.modelEditing || mode == Modes.sceneEditing; }
    }

    public bool IsPaused()
    {
        return paused;
    }

    /// <summary>
    /// modelPersistence must be assigned before the mode is set, because the mode setter reads its
    /// active bot control.
    /// </summary>
    public void Awake()
    {
        FileControl.Initialize();
        Startup.OnStartup();

        _inventory = GetComponent<Inventory>();
        cameraController = GetComponent<CameraController>();
        guiController = GetComponent<GUIController>();
        modelPersistence = GetComponent<ModelPersistence>();
		GameObject aud = GameObject.FindWithTag( Tags.AUDIO );
		guiAudio = aud.GetComponent<GUIAudio>();
        mode = Modes.selectorView;
    }

    public void Start()
    {
        ExitEditor();
        gridCube = GameObject.FindWithTag(Tags.GRID_CUBE);
        GameObject camera = GameObject.FindWithTag(Tags.MAIN_CAMERA);
        editorCamera = camera.GetComponent<Camera>();
        EventMessenger.AddListener<ActiveStructureChangedEvent>(OnActiveStructureChanged);
    }

    public void Update()
    {
        HandleCaches();
        
        // Windows Snap Check
        if (WindowsSnapHandler.paused && !paused) {
            PauseApp ();
        } else if (!WindowsSnapHandler.paused && paused) {
            UnpauseApp ();
        }

        // Resize Check
        if (Screen.width != Util.Screen.width || Screen.height != Util.Screen.height) {
            var rect = Util.Screen;
            rect.width = Screen.width;
            rect.height = Screen.height;
            Util.Screen = rect; 
        }
    }

	/// <summary>
	/// On every side, the border is a fraction of the screen width: at 1000 pixels wide and 0.08,
	/// it is 80 pixels. With the part drawer open, points within 0.3 of the screen width of the
	/// top-right corner also count.
	/// </summary>
	public bool IsInTrashZone(Vector3 position) {
		Vector2 position2d = editorCamera.WorldToScreenPoint(position);
		
		if(position2d.x < trashBorderSize * Screen.width)
			return true;
		if(position2d.x > Screen.width - trashBorderSize * Screen.width)
			return true;
		if(position2d.y < trashBorderSize * Screen.width)
			return true;
		if(position2d.y > Screen.height - trashBorderSize * Screen.width)
			return true;
		if(guiController.PartDrawerIsOpen() && Vector2.Distance(new Vector2(Screen.width, Screen.height), position2d) < 0.3f * Screen.width)
			return true;

		return false;
	}

    public void OnActiveStructureChanged(ActiveStructureChangedEvent eventInfo)
    {
        if (mode == Modes.detailView)
        {
            ExitDetailMode();
        }
	}

	/// <summary>
	/// Only model editing can switch to scene editing; any other mode is left unchanged.
	/// </summary>
	public void EnterSceneEditor() {
		if (mode != Modes.modelEditing)
			return;
		CloseGizmos ();
		mode = Modes.sceneEditing;
	}

	public void EnterModelEditor() {
		if (mode != Modes.sceneEditing)
			return;
		CloseGizmos ();
		mode = Modes.modelEditing;
	}
	
	/// <summary>
	/// Moves the grid cube and the active bot back to the origin with identity rotation over 0.5
	/// seconds, while the mode stays unchanged. The grid cube's callback then runs ExitEditor,
	/// which ends the transition and only then switches to the selector view.
	/// </summary>
	public void EnterSelector(bool deleteActive)
	{
        CloseGizmos();
		transition = true;
        TransitionToState(Modes.selectorView, true);
		Interpolator.StopAllOnTarget( gridCube.transform );
		Interpolator.AddPositionInterpolator ( gridCube.transform, gridCube.transform.position, 
		                                      CameraConstants.origin, 0.5f, -1, false, false,false);
		Interpolator.AddRotationInterpolator( gridCube.transform, gridCube.transform.rotation, 
		                                     Quaternion.identity, 0.5f, -1, false);
		Interpolator.StopAllOnTarget( modelPersistence.activeBot.transform );
		Interpolator.AddPositionInterpolator ( modelPersistence.activeBot.transform, modelPersistence.activeBot.transform.position, 
		                                      CameraConstants.origin, 0.5f, -1, false, false, false );
		Interpolator.AddRotationInterpolator( modelPersistence.activeBot.transform, modelPersistence.activeBot.transform.rotation, 
		                                     Quaternion.identity, 0.5f, -1, false );
		Interpolator.AddInterpolatorCallback ( gridCube.transform, delegate() { ExitEditor(); } );
	}

	public void EnterSelector()
    {
        EnterSelector(false);
	}

	/// <summary>
	/// HandleCaches waits at least five seconds after this timestamp before destroying unused
	/// meshes.
	/// </summary>
	public void LoadModel( string modelID )
	{
		modelPersistence.SetActiveStructure(modelID, false);
		modelPersistence.LoadScene( modelID );
        timeLastEnterEditor = Time.time;
	}

	public void ExitEditor()
	{
        Displacer.ImmediateDestroy = false;
        timeLastExitEditor = Time.time;
        GCHack.FreeTimes(10f);
		EventMessenger.SendEvent( new PosingEvent() { isPosing = false } );
        EndCurrentTransition();
		transition = false;
	}

    /// <summary>
    /// The body runs at most once per second. In the selector view, caches are cleared once ten
    /// seconds have passed since leaving the editor. In other modes, unused assets are unloaded at
    /// most every ten seconds. Unused meshes are destroyed once, five seconds after entering the
    /// editor, until ExitEditor resets the flag. The inventory timeout cutoff is now minus 5
    /// seconds in the selector and realizer mode, and now minus 15 seconds otherwise.
    /// </summary>
    public void HandleCaches()
    {
        float now = Time.time;
        if (now - timeLastHandledCaches >= 1)
        {
            timeLastHandledCaches = now;
            if (mode == Modes.selectorView)
            {
                if (now - timeLastExitEditor >= 10f)
                    Displacer.ClearCaches();
                _inventory.Instance.Timeout(5, now - 5f);
            }
            else
            {
                if (now - timeLastUnload >= 10f)
                {
                    Resources.UnloadUnusedAssets();
                    timeLastUnload = now;
                }
                if (now - timeLastEnterEditor >= 5f && !Displacer.ImmediateDestroy)
                {
                    Displacer.DestroyUnusedMeshes();
                    Displacer.ImmediateDestroy = true;
                }
                
                if (mode == Modes.realizerMode) {
                    _inventory.Instance.Timeout(5, now - 5f);
                }
                else {
                    _inventory.Instance.Timeout(5, now - 15f);
                }
            }
        }
    }

    /// <summary>
    /// Returns to model editing from any mode outside the two editors.
    /// </summary>
    public void ExitPreDetailMode()
	{
		if ( InEditor )
			return;
		mode = Modes.modelEditing;
	}

    /// <summary>
    /// Works only from model editing. The chosen part is stored on the camera controller before the
    /// mode change event is sent.
    /// </summary>
    public void EnterDetailMode(PartControl part)
	{
        if (mode != Modes.modelEditing || mode == Modes.detailView)
            return;

        modelPersistence.activeBotControl.HideFloating();
        cameraController.activePart = part;
        mode = Modes.detailView;
		 guiAudio.Play("transition_detail_in");
		Tracking.LogEnterDetailMode (part.PartID);
	}

	/// <summary>
	/// Works only from detail view. It returns to model editing, restores the bot's focus and
	/// floating parts, and saves the active structure.
	/// </summary>
	public void ExitDetailMode()
	{
        if (mode != Modes.detailView || (mode == Modes.modelEditing && transition))
            return;
        mode = Modes.modelEditing;
        modelPersistence.activeBotControl.ResetFocus();
        modelPersistence.activeBotControl.ShowFloating();
        modelPersistence.SaveActiveStructure( false );
        guiAudio.Play("transition_detail_out");
	}

    public void EnterConstructionMode()
    {
        if (mode == Modes.constructionView)
            return;
        mode = Modes.constructionView;
    }

    public void ExitConstructionMode()
    {
        if (mode != Modes.constructionView)
            return;
        mode = Modes.modelEditing;
    }

    /// <summary>
    /// Calling this again while already in realizer mode leaves lastMode unchanged but still plays
    /// the sound.
    /// </summary>
    public void EnterRealizerMode()
    {
        mode = Modes.realizerMode;
        guiAudio.Play("realizer_all_off");
    }

    /// <summary>
    /// Returns to the mode that preceded the last mode change; right after EnterRealizerMode, that
    /// is the mode it was entered from.
    /// </summary>
    public void ExitRealizerMode()
    {
        if(mode == Modes.realizerMode) {
            mode = lastMode;
            guiAudio.Play("realizer_all_on");
        }
    }

	public void ExitStartupMode()
	{
		if ( mode == Modes.startUpLoading )
			mode = Modes.selectorView;
	}

	/// <summary>
	/// Pauses only when the window is narrower than the recorded screen width, and shows a copy of
	/// fullScreenSplash.
	/// </summary>
	public void PauseApp ()
	{
		if(!paused) {
			if( Screen.width < Util.Screen.width) {
				paused = true;
				pauseScreen = GameObject.Instantiate( fullScreenSplash );
			}
		}
	}

	/// <summary>
	/// Unpauses only when the window width matches the recorded width again.
	/// </summary>
	public void UnpauseApp()
	{
		if(paused) {
			if( Screen.width == Util.Screen.width) {
				paused = false;
				Destroy( pauseScreen );
			}
		}
	}
}

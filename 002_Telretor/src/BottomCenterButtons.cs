/*
 * Opens and closes the bottom-centre toolbar buttons according to the application mode, and turns
 * touches on them into mode changes. Awake subscribes to mode-change, mode-transition and
 * active-structure events on EventMessenger. Start finds the StateControl on the object tagged as
 * managers. Mode-change handlers set each button's open flag, and Update keeps the realize
 * button's texture and touchability in step with CanEnterRealizerMode. Touch reads the same state
 * to decide whether to open the snapshot pane, enter realizer mode or switch to the scene editor.
 */
using UnityEngine;
using Telretor;

public class BottomCenterButtons : Controller {
    
    public UndoGUI undoButton;
    public UndoGUI redoButton;
    public ButtonPane playButton;
    public RealizerPane realizerGUI;
    public ButtonPane realizeButton;
    public ButtonPane sceneModeButton;
    public ButtonPane centerCameraButton;
    public ButtonPane snapshotButton;
    public SnapshotPane snapshotPane;
    
    /// <summary>
    /// Assigned only in Start, so Update, Touch and CanEnterRealizerMode need Start to have run and
    /// the managers object to carry a StateControl.
    /// </summary>
    private StateControl appState;
    /// <summary>
    /// Replaced on every active-structure event and null when no structure is active;
    /// CanEnterRealizerMode treats null like an empty structure.
    /// </summary>
    private BotControl currentBotControl;
    private GameObject currentBot;

    // Use this for initialization
    public void Start () {
        // The pane starts hidden and closed; Touch opens it only while both open and opening are
        // false.
        snapshotPane.gameObject.SetActive(false);
        snapshotPane.open = false;
        GameObject appStateObj = GameObject.FindWithTag(Tags.MANAGERS);
        appState = appStateObj.GetComponent<StateControl>();
	}
    
    /// <summary>
    /// Registering in Awake lets events raised during other objects' Start calls arrive here. The
    /// handlers never read appState, so they work before Start has set it.
    /// </summary>
    public void Awake()
    {
        EventMessenger.AddListener<ApplicationStateChangeEvent>(OnApplicationStateChanged);
        EventMessenger.AddListener<ApplicationStateTransitionEvent>(OnApplicationStateTransition);
        EventMessenger.AddListener<ActiveStructureChangedEvent>(OnActiveStructureChanged);

    }
    
    public void OnActiveStructureChanged(ActiveStructureChangedEvent eventInfo)
    {
        this.currentBotControl = eventInfo.newBotControl;
        if (this.currentBotControl != null)
        {
			this.currentBot = this.currentBotControl.gameObject;
        } 
        else 
        {
            this.currentBot = null;
        }
    }

    
    /// <summary>
    /// Activates six buttons' game objects but not centerCameraButton; the Enter methods set the
    /// open flags afterwards.
    /// </summary>
    private void ActivateElements() {
        realizeButton.gameObject.SetActive(true);
        undoButton.gameObject.SetActive(true);
        redoButton.gameObject.SetActive(true);
        playButton.gameObject.SetActive(true);
        snapshotButton.gameObject.SetActive(true);
        sceneModeButton.gameObject.SetActive(true);
        
    }
    
    public void OnApplicationStateChanged(ApplicationStateChangeEvent eventInfo)
    {
        // The exit step runs before the enter step. Leaving construction for SELECT first reopens
        // snapshot and realize, then EnterSelector closes them again.
        switch (eventInfo.fromMode) {
            case Modes.CONSTRUCTION:
                this.ExitConstruction();
                break;
        }
        // Modes not listed here leave every button as it was.
        switch (eventInfo.toMode)
        {
            case Modes.EDIT_MODEL:
                this.EnterModelEditor();
                break;
            case Modes.EDIT_SCENE:
                this.EnterSceneEditor();
                break;
            case Modes.SELECT:
                this.EnterSelector();
                break;
            case Modes.DETAIL:
                this.EnterDetail();
                break;
            case Modes.CONSTRUCTION:
                this.EnterConstruction();
                break;
            case Modes.REALIZE:
                this.EnterRealizerMode();
                break;
            
        }
        
    }
    
    public void EnterSelector()
    {
        this.ActivateElements();
        snapshotButton.open = false;
        centerCameraButton.open = false;
        undoButton.open = false;
        redoButton.open = false;
        playButton.open = false;
        realizeButton.open = false;
        sceneModeButton.open = false;
    }
    
    public void EnterModelEditor()
    {
        this.ActivateElements();
        undoButton.open = true;
        redoButton.open = true;
        playButton.open = false;
        snapshotButton.open = true;
        realizeButton.open = true;
        sceneModeButton.open = true;
        centerCameraButton.open = false;
        
    }
    
    public void EnterSceneEditor()
    {
        this.ActivateElements();
        snapshotButton.open = false;
        undoButton.open = true;
        redoButton.open = true;
        realizeButton.open = false;
        sceneModeButton.open = false;
        centerCameraButton.open = true;
    }
    
    /// <summary>
    /// Neither this nor EnterDetail calls ActivateElements, and each leaves some flags untouched.
    /// In REALIZE, Update closes the realize button every frame.
    /// </summary>
    public void EnterRealizerMode()
    {
        snapshotButton.open = false;
        undoButton.open = false;
        redoButton.open = false;
        sceneModeButton.open = false;
    }
    
    public void EnterDetail()
    {
        snapshotButton.open = false;
        undoButton.open = false;
        redoButton.open = false;
        realizeButton.open = false;
        sceneModeButton.open = false;
        
    }
    
    /// <summary>
    /// Undo and redo keep whatever state the previous mode left them in.
    /// </summary>
    public void EnterConstruction()
    {
        snapshotButton.open = false;
        realizeButton.open = false;
        sceneModeButton.open = false;
        playButton.open = true;
        playButton.SetActiveTexture();
        
    }
    
    public void ExitConstruction() {
        snapshotButton.open = true;
        realizeButton.open = true;
    }
    
    /// <summary>
    /// Closes undo and redo as soon as the move from model editing to selection starts, instead of
    /// waiting for the later mode-change event.
    /// </summary>
    public void OnApplicationStateTransition(ApplicationStateTransitionEvent eventInfo)
    {
        if (eventInfo.transitionStarted && eventInfo.fromMode == Modes.EDIT_MODEL && eventInfo.toMode == Modes.SELECT)
        {
            undoButton.open = false;
            redoButton.open = false;
        }
    }
    
    /// <summary>
    /// Needs an editor mode plus either a non-empty active structure or realizerGUI.ClosedInMake().
    /// For example, in EDIT_SCENE with no active structure the result is just ClosedInMake().
    /// </summary>
    public bool CanEnterRealizerMode()
    {
        bool botOK = currentBotControl != null && !currentBotControl.IsEmpty;
        return (appState.mode == Modes.EDIT_MODEL || appState.mode == Modes.EDIT_SCENE) && (botOK || realizerGUI.ClosedInMake());
    }
    
    // Update is called once per frame
    public void Update () {
        
        // The texture and touchable flag are flipped only when they disagree with the current
        // permission, so SetAltTexture and ResetTexture are not called every frame.
        if (appState.mode == Modes.EDIT_MODEL)
        {
            realizeButton.open = true;
            bool realizerMode = this.CanEnterRealizerMode();
            if (!realizeButton.altTextureOn && !realizerMode)
            {
                realizeButton.SetAltTexture();
                realizeButton.touchable = false;
            }
            else if (realizeButton.altTextureOn && realizerMode)
            {
                realizeButton.ResetTexture();
                realizeButton.touchable = true;
            }
        }
        if (appState.mode == Modes.REALIZE)
        {
            realizeButton.open = false;
        }
        
    }
    
    /// <summary>
    /// Checks run in priority order, and the first match decides the result. During a transition
    /// every touch is consumed. In an editor or construction mode, hits on undo, redo or play
    /// return false. Only the first catcher (catchOrder 0) can open the snapshot pane.
    /// </summary>
    public override bool Touch(Finger finger, int catchOrder)
    {
        if (appState.transition)
            return true;
        
        if (appState.InEditor || appState.mode == Modes.CONSTRUCTION)
        {
            if(undoButton.Hit(finger.position) || redoButton.Hit(finger.position) || playButton.Hit(finger.position)){
                return false;
            }
        }
        
        
        if(catchOrder == 0)
        {
            if (!snapshotPane.open && !snapshotPane.opening && appState.InEditor)
            {
                // The snapshot and centre-camera buttons both open the snapshot pane.
                if (snapshotButton.Hit(finger.position) || centerCameraButton.Hit(finger.position))
                {
                    StartCoroutine(snapshotPane.Open());
                    return true;
                }
            }
        }
        
        if (realizeButton.Hit(finger.position) && CanEnterRealizerMode())
        {
            appState.EnterRealizerMode();
            return true;
        }

        
        // A scene-mode hit switches modes with no further precondition.
        if (sceneModeButton.Hit(finger.position))
        {
            appState.EnterSceneEditor();
            return true;
        }
        
        return false;
    }
    
    public override bool Move(Finger finger, int catchOrder)
    {
        // put here in case I ever do drag n drop
        return true;
    }
    
    /// <summary>
    /// Stationary touches share Move's handling, so both always report the touch as consumed.
    /// </summary>
    public override bool Stationary(Finger finger, int catchOrder)
    {
        return Move(finger, catchOrder);
    }
}

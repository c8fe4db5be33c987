/*
 * Keeps the scene's sky, foreground and background in step with the active bot and the application
 * mode. Awake fetches the current BotControl and subscribes four handlers to EventMessenger, and
 * each handler routes into SwitchEnvironments. That method swaps a sky or foreground through its
 * swapper, or passes "Open" and "Close" on to ApplyTransition. The open flag, changed only in
 * ApplyTransition, decides whether swaps play audio and the ambient trigger. Start must have run
 * before any audible swap, because guiAudio is looked up there.
 */
using UnityEngine;
using TelretorData;

public class EnvironmentTransition : MonoBehaviour { 

    public Camera gridCamera;
    private BotControl currentBotControl;
    public Animator foregroundAnim, skyAnim, ambientAnim;
    private bool open = false;
    private GUIAudio guiAudio;

    public int activeBackground;
    /// <summary>
    /// A value of -1 matches no real index, so the first sky or foreground request always swaps;
    /// for example, activeSky -1 and index 0 pass the inequality test.
    /// </summary>
    public int activeForeground = -1;
    public int activeSky = -1;

    public int defaultForeground;
    public int emptyForeground;
    public int defaultSky;
    public int defaultBackground;

    public EnvironmentMultiSwapper backgroundSwapper;
    public EnvironmentSwapper foregroundSwapper;
    public EnvironmentSkySwapper skyboxSwapper;
    public AmbientTransition ambientTransition;

    private void GetCurrentBot(){
        GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
        ModelPersistence persist = managers.GetComponent<ModelPersistence>();
        currentBotControl = persist.activeBotControl;
    }


	// Use this for initialization
    private void Awake(){
        // Needs an object tagged MANAGERS carrying ModelPersistence to exist already, or the
        // GetComponent call throws.
        GetCurrentBot();
        EventMessenger.AddListener<ActiveStructureChangedEvent>(OnActiveStructureChanged);
        EventMessenger.AddListener<EnvironmentTransitionEvent>(OnEnvironmentTransition);
        EventMessenger.AddListener<ApplicationStateChangeEvent>(OnApplicationStateChanged);
        EventMessenger.AddListener<ApplicationStateTransitionEvent>(OnApplicationStateTransition);
    }

    public void Start () {
        GameObject audioTag = GameObject.FindWithTag(Tags.AUDIO);
        guiAudio = audioTag.GetComponent<GUIAudio>();
    }

    public void OnEnvironmentTransition(EnvironmentTransitionEvent eventInfo){
        if(eventInfo.goingIn){      
            if(eventInfo.structure != null) {
                if(eventInfo.structure.SkyIndex != -1)
                    SwitchEnvironments("skies", eventInfo.structure.SkyIndex);

                // The foreground is shown and swapped only when the structure sets an index other
                // than -1 and other than defaultForeground; a default foreground keeps whatever is
                // current.
                if(eventInfo.structure.ForegroundIndex != -1 && eventInfo.structure.ForegroundIndex != -1 && eventInfo.structure.ForegroundIndex != defaultForeground){
                    foregroundSwapper.Show();
                    SwitchEnvironments("foregrounds", eventInfo.structure.ForegroundIndex);
                }
            }
        }else{
            // Leaving always requests Close, which ApplyTransition ignores unless the environment
            // is open.
            SwitchEnvironments("Close", 0);
        }   
    }

    public void OnApplicationStateTransition(ApplicationStateTransitionEvent eventInfo){
        if(eventInfo.transitionStarted && eventInfo.toMode == Modes.Local){
            SwitchEnvironments("Close", 0);
        }
    }

    public void OnApplicationStateChanged(ApplicationStateChangeEvent eventInfo){
        if(eventInfo.fromMode == Modes.EditMode || eventInfo.fromMode == Modes.InfoEdit || eventInfo.fromMode == Modes.PlaceStructure){
            if((eventInfo.toMode == Modes.Local)){
                foregroundSwapper.Hide();
                ambientTransition.SwapToBox();
            }
        }
        if(eventInfo.toMode == Modes.EditMode && eventInfo.fromMode == Modes.Local){
            foregroundSwapper.Show();
        }
    }

    public void OnActiveStructureChanged(ActiveStructureChangedEvent eventInfo){
        currentBotControl = eventInfo.newBotControl;
        if(currentBotControl == null)
            return;

        // Only the first non-null bot opens the environment; a later change of bot just updates
        // currentBotControl.
        if(open == false)
            SwitchEnvironments("Open", 0, false);
    }

    public bool activateBackground(int index, bool instant){
        // The stored index is whatever the swapper returns, which may differ from index. The
        // method returns true and plays the sound only when that value differs from the bot's
        // saved ActiveBackground.
        activeBackground = backgroundSwapper.ActivateIndex(index, instant);
        // Unlike the sky and foreground paths, this one has no null check, so a bot must be set
        // before any background call.
        if(currentBotControl.ActiveBackground != activeBackground){
            currentBotControl.ActiveBackground = activeBackground;
            if(! instant)
                guiAudio.Play("transition_bg");
            return true;
        }
        return false;
    }

    public bool activateBackground(int index){
        return activateBackground(index, false);
    }

    public bool deactivateBackground(int index, bool instant){
        activeBackground = backgroundSwapper.DeactivateIndex(index, instant);
        if(currentBotControl.ActiveBackground != activeBackground){
            currentBotControl.ActiveBackground = activeBackground;
            return true;
        }
        return false;
    }

    public bool deactivateBackground(int index){
        return deactivateBackground(index, false);
    }


    public void SetBackground(int field, bool instant, bool focus){
        backgroundSwapper.SetField(field, instant, focus);
        activeBackground = field;
        currentBotControl.ActiveBackground = field;
    }

    // NAME: Open, Close, skies, foregrounds
    public bool SwitchEnvironments(string name,  int index, bool instant){
        // Matching uses Contains, so any name holding "skies" counts. Asking for the index already
        // active falls through to ApplyTransition, which does nothing for such names, and the
        // method returns false.
        if(name.Contains("skies") && activeSky != index){
            skyboxSwapper.SwapTo(index, instant);
            ambientTransition.SwapTo(index, instant);
            // Instant swaps and swaps while closed change the visuals silently.
            if(! instant && open){
                ambientAnim.SetTrigger("switch");
                guiAudio.Play("transition_sky");
            }

            activeSky = index;

            if(currentBotControl != null)
                currentBotControl.ActiveSky = activeSky;
            return true;
        }else if(name.Contains("foregrounds") && activeForeground != index){
            foregroundSwapper.SwapTo(index, instant);
            if(! instant && open){
               guiAudio.Play("transition_props");
            }

            activeForeground = index;

            if(currentBotControl != null)
                currentBotControl.ActiveForeground = activeForeground;         
            return true;
        }else{
            ApplyTransition(name, index);
        }
        return false; 
    }    

    public bool SwitchEnvironments(string name, int index){
        return SwitchEnvironments(name, index, false);
    }


    public void EndAnimations(){
        // Jumps the current layer-0 state to normalized time 1, its end, so a running transition
        // finishes at once.
        Animator animator = GetComponent<Animator>();
        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
        animator.Play(state.fullPathHash, 0, 1.0f);
    }


    public void OnDisable () {
        // Solid colour clearing while disabled, and depth-only clearing while enabled, so the grid
        // camera draws its own background only when this component is off.
        if(gridCamera != null)
            gridCamera.clearFlags = CameraClearFlags.SolidColor;
    }


    public void OnEnable () {
        if(gridCamera != null)
            gridCamera.clearFlags = CameraClearFlags.Depth;
    }

    public void ApplyTransition(string name, int index){
        // Open and Close only act on a real state change, so repeated requests are harmless.
        if(name == "Open" && open == false){
            open = true;
            // Reapplies the current sky's ambient with a non-instant swap on opening.
            ambientTransition.SwapTo(activeSky, false);
            guiAudio.Play("environment_transition");
        }else if(name == "Close" && open == true){
            // open is cleared before the resets, so the sky and foreground swaps below play no
            // transition sounds. For example, with a sky of 3 and a defaultSky of 0, the sky
            // changes silently and only "environment_transition" is heard.
            open = false;
            SwitchEnvironments("skies", defaultSky);
            if(activeForeground != defaultForeground)
                SwitchEnvironments("foregrounds", emptyForeground);

            SetBackground(defaultBackground, false, false);

            guiAudio.Play("environment_transition");
        }
    }

    public bool IsOpen(){
        return open;
    }

}

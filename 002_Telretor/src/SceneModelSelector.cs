/*
 * Keeps two mode buttons in step with the application mode and passes button presses on to a
 * shared StateControl. Awake finds that controller on the managers object and subscribes to
 * mode-change events. Each event then disables the button for the mode just entered and enables
 * the other. Two serializable classes beside it only hold animation references and part placement
 * values.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class PartAnim {
    public Curve flyCurve;
    public Transform toCoords, fromCoords;
    public Curve partScaler;
    public Pulser botScaler;
    public AlphaFader partFader, botFader;
}

[System.Serializable]
public class PiecePlace {
    public int index, partID;
    public bool omit;
    public Vector3 minBounds, maxBounds, extent;
    public int width, height;
    public bool fitted;
    public int plateIndex;
    public Vector2 offset;
    public bool rotated;
}

public class SceneModelSelector : MonoBehaviour {

    /// <summary>
    /// Set in Awake, so EnterSceneEditor and EnterModelEditor need Awake to have run first.
    /// </summary>
    StateControl appState;

    public Button modelSelectButton, sceneSelectButton;

    void Awake() {
	    GameObject go = GameObject.FindWithTag(Tags.MANAGERS);
        appState = go.GetComponent<StateControl>();
	    EventMessenger.AddListener<ApplicationStateChangeEvent>(OnApplicationStateChanged);
    }

    public void OnApplicationStateChanged(ApplicationStateChangeEvent eventInfo) {
        // Any mode other than these two leaves both buttons as they were.
        if (eventInfo.toMode == Modes.SCENE_EDITOR) {
            modelSelectButton.interactable = false;
            sceneSelectButton.interactable = true;
        } else if (eventInfo.toMode == Modes.MODEL_EDITOR) {
            sceneSelectButton.interactable = false;
            modelSelectButton.interactable = true;
        }
    }

    /// <summary>
    /// Button states are not changed here; only OnApplicationStateChanged changes them.
    /// </summary>
    public void EnterSceneEditor() {
        appState.EnterSceneEditor();
    }

    public void EnterModelEditor() {
        appState.EnterModelEditor();
    }
}

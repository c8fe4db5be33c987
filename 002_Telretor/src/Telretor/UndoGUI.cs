/*
 * Serves as either the undo button or the redo button, chosen by the undo flag. Each frame it
 * polls ModelPersistence to enable or disable itself and swap its texture. Taps only act in
 * part-customize, scene-customize and construction modes. There they log the press and then undo,
 * redo or skip a construction step. Start must run first, because it finds the managers and audio
 * objects by tag.
 */
using UnityEngine;
using System;

namespace Telretor{
[Serializable]
public class UndoGUI : ButtonPane {
	public bool undo = false; // !undo == redo
	/// <summary>
	/// Copy of the last CanUndo result, updated only on undo buttons.
	/// </summary>
	public bool canUndoD = false;

	ModelPersistence modelPersistence;
	GUIAudio guiAudio;
	StateControl appState;
		
	public new void Start () {
		base.Start();
		
		GameObject managerGO = GameObject.FindWithTag( Tags.MANAGERS );
		modelPersistence = managerGO.GetComponent<ModelPersistence>();		
		appState = managerGO.GetComponent<StateControl>();

		GameObject audioGO = GameObject.FindWithTag( Tags.AUDIO );
		guiAudio = audioGO.GetComponent<GUIAudio>();
	}
	
	/// <summary>
	/// The paired conditions swap textures only when availability changes, not on every frame.
	/// </summary>
	public override void Update() {
		base.Update();
		
		if (undo) {
			bool canUndo = modelPersistence.CanUndo();
			
			canUndoD = canUndo;
			touchable = canUndo;

			if ( !altTextureOn && !canUndo ) {
				SetAltTexture();
			} else if ( altTextureOn &&  canUndo ) {
				ResetTexture();
			}

		} else {
			bool canRedo = ( modelPersistence.CanRedo() );
			touchable = canRedo;

			if ( !altTextureOn && !canRedo ) {
				SetAltTexture();
			} else if ( altTextureOn && canRedo ) {
				ResetTexture();
			}
		}
	}

	public override bool Touch(Finger finger, int catchOrder) {
		if(appState.mode != Modes.PartCustomize && appState.mode != Modes.SceneCustomize && appState.mode !=Modes.Construction){
			return false;
		}

		// When neither action is available, a hit still claims the touch, so nothing underneath
		// receives it.
		if (modelPersistence.CanUndo() || modelPersistence.CanRedo()) {
			return base.Touch(finger,catchOrder);
		} else {
			return GetComponent<GUITexture>().HitTest( finger.position );
		}
	}
	
	public override bool Tap(Finger finger, int catchOrder) {
		// Only the finger that began this button's touch triggers an action.
		if(finger == this.finger){
			bool success = false;

			if (undo) {
				if(appState.mode == Modes.PartCustomize){
					Tracking.LogEditModeButtonPressed("undo",appState.mode.ToString().ToLower());
				}else if(appState.mode == Modes.Construction){
					Tracking.LogContructionButtonPressed("backward",appState.mode.ToString().ToLower());
				}else if(appState.mode == Modes.SceneCustomize){
					Tracking.LogSceneModeButtonPressed("backward",appState.mode.ToString().ToLower());
				}
				modelPersistence.Undo();
				success = true;
			}

			if (!undo) {
				if(appState.mode == Modes.PartCustomize){
					Tracking.LogEditModeButtonPressed("redo",appState.mode.ToString().ToLower());
				}
				else if(appState.mode == Modes.Construction){
					Tracking.LogContructionButtonPressed("forward",appState.mode.ToString().ToLower());
				}else if(appState.mode == Modes.SceneCustomize){
					Tracking.LogSceneModeButtonPressed("forward",appState.mode.ToString().ToLower());
				}

				// In construction mode, redo skips the current build step instead of replaying
				// history.
				if(appState.mode == Modes.PartCustomize || appState.mode == Modes.SceneCustomize){
					modelPersistence.Redo(); 
				}else if(appState.mode == Modes.Construction){
					modelPersistence.activeBotControl.SkipCurrentStep();
				}
				success = true;
			}	
			
			if( success ){
				guiAudio.Play("wheel_tick");
				return base.Tap(finger, catchOrder);
			}
		}

		// Taps from other fingers are still reported as handled.
		return true;
	}
}
	
}

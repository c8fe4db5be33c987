/*
 * A button that takes touches only in PLAY mode; a tap by the finger that pressed it fast-forwards
 * the active bot and shows the inactive texture.
 */
using UnityEngine;

	public class PlayButton:ButtonPane 
	{
		
		
		StateControl appState;

		ModelPersistence modelPersistence;

		public void Start(){
			base.Start ();
			// The object tagged MANAGERS supplies the app state and model persistence.
			GameObject managers = GameObject.FindWithTag (Tags.MANAGERS);
			appState = managers.GetComponent<StateControl> ();
		
			modelPersistence = managers.GetComponent<ModelPersistence>();
		}
		
		

		public override bool Touch(Finger finger, int catchOrder)
		{
			if (appState.mode != Modes.PLAY){
				return false;
			}
			return base.Touch(finger, catchOrder);

		}
		public override bool Tap(Finger finger, int catchOrder)
		{
			if(finger==this.finger) {
				modelPersistence.activeBotControl.FastForward();
				SetInactiveTexture();
			}
			return true;
		}


	}

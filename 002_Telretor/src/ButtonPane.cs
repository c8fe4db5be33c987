/*
 * A touchable GUI-texture button built on SlidePane that plays a short scale pulse when tapped or
 * dragged, and can swap between its original, alternate and inactive textures. Touch records the
 * finger and, for non-draggable buttons, calls Tap at once. Move and Stationary turn a touch into
 * a drag once the finger stops being a potential tap. End shrinks a drag pulse back and clears the
 * finger. The finger and state fields link these gesture calls, and origTexture is shared by the
 * alt and inactive swaps.
 */
using UnityEngine;
using System;

[System.Serializable]
public class ButtonPane : SlidePane
{
	public bool draggable;
	/// <summary>
	/// The point of the open rect that stays fixed while the pulse scales around it.
	/// </summary>
	public ScaleOrigin pulseOrigin;
	public float pulseSize = 0.05f;
	public float pulseTime = 0.1f;
	public bool touchable = true;
	
	public Texture2D altTexture; //if we need to use an alternate texture, this is the texture you get when you hit toggle texture
	public bool altTextureOn;
    public Texture2D inactiveTexture;
    public bool inactive;
	public bool crankAlpha;
	
	public enum State {Still, Touched, Tapped, Dragging};
	protected Finger finger;
	protected State state = State.Still;
	protected Texture2D origTexture;
	
	public override void Update(){
		base.Update();
		if(crankAlpha){
			Color newCol = GetComponent<GUITexture>().color;
			// Scales whatever alpha the base update left by 1.8, so 0.5 becomes 0.9.
			newCol.a *= 1.8f;
			GetComponent<GUITexture>().color = newCol;
		}
	}
	
	public bool Hit(Vector2 position){
		return gameObject.activeInHierarchy && touchable && open && GetComponent<GUITexture>().HitTest(position);
	}
	
	public override bool Touch(Finger finger, int catchOrder){
		// Only the first catcher, catchOrder 0, is considered, and this method returns false on
		// every path, even after a hit.
		if(catchOrder > 0){
			return false;
		}
		
		if(Hit(finger.position)){
			this.finger = finger;
			state = State.Touched;
			if(!draggable){
				Tap(finger, catchOrder);
			}
			return false;
		}
		return false;
	}
	
	
	public override bool Tap(Finger finger, int catchOrder){
		if(catchOrder > 0){
			return false;
		}
		
		// While already Tapped, a second tap does not restart the pulse; End resets the state to
		// Still.
		if(state != State.Tapped){
			paneRect.Set(paneOpenRect, PulseRect(), pulseTime, Time.time);
			paneRect.timeWarp = Interpol.SineSharpPulse;
			state = State.Tapped;
			return true;
		}else{
			return true;
		}
	}
	
	public override bool Stationary(Finger finger, int catchOrder){
		return Move(finger, catchOrder);
	}
	
	public override bool Move(Finger finger, int catchOrder){
		if(finger == this.finger){
			// Only draggable buttons enter Dragging, and only once the finger no longer counts as
			// a potential tap; the pulse here is half as long and uses the identity timewarp.
			if(draggable && state == State.Touched && !finger.PotentialTap()){
				paneRect.Set(paneOpenRect, PulseRect(), pulseTime * 0.5f, Time.time);
				paneRect.timeWarp = Interpol.IdentityTimewarp;
				state = State.Dragging;
			}
			return true;
		}
		return false;
	}

    public void ForceClose() {        
        // Sets the base-class open flags directly, without going through the gesture states.
        lastOpen = true;
        open = false;
        timeLastClosed = Time.time;
        timeLastUpdate = 0f;
    }
	
	public override bool End(Finger finger, int catchOrder){
		if(this.finger == finger){
			if(state == State.Dragging){
				// Shrinks back from the pulse rect, with a duration scaled by how far the pulse
				// had got, as given by paneRect.Position().
				paneRect.Set(PulseRect(), paneOpenRect, pulseTime * 0.5f * paneRect.Position(), Time.time);
			}
			state = State.Still;
			this.finger = null;
			return true;
		}
		return false;
	}
	
	private Rect PulseRect(){
		// Scales paneOpenRect about the anchor point. With pulseSize 0.05 and a 100-wide rect at x
		// 0 anchored at x 50, x becomes -2.5 and width becomes 105.
		Rect rect = paneOpenRect;
		Vector2 anchorPoint = SlidePane.ScalePoint(rect, pulseOrigin);
		float scale = 1f + pulseSize;
		return new Rect((rect.x - anchorPoint.x) * scale + anchorPoint.x, 
		                (rect.y - anchorPoint.y) * scale + anchorPoint.y, 
						rect.width * scale, 
						rect.height * scale);
	}
	
	public void ToggleTexture(){
		if (altTextureOn) {
			ResetTexture();
		} else {
			SetAltTexture();
		}
	}
	
	public void SetAltTexture(){
		if (!altTextureOn) {
			//store the texture
			GUITexture gui = GetComponent<GUITexture>();
			if (gui != null) {
				// origTexture is the same field SetInactiveTexture writes, so whichever swap ran
				// last decides what a reset restores.
				origTexture = (Texture2D)gui.texture;
				//set to the alt texture if it exists
				if (altTexture != null) {
					gui.texture = altTexture;
				}
				altTextureOn = true;
			}
		}
	}
	
	public void ResetTexture(){
		if (altTextureOn) {
			GUITexture gui = GetComponent<GUITexture>();
			if (gui != null) {
				gui.texture = origTexture;
				altTextureOn = false;
			}
		}
	}
	
	public void SetInactiveTexture(){
		if (!inactive) {
			//store the texture
			GUITexture gui = GetComponent<GUITexture>();
			if (gui != null) {
				origTexture = (Texture2D)gui.texture;
				//set to the inactive texture if it exists
				if (inactiveTexture != null) {
					gui.texture = inactiveTexture;
				}
				inactive = true;
			}
		}
	}
	
	public void SetActiveTexture(){
		if (inactive) {
			GUITexture gui = GetComponent<GUITexture>();
			if (gui != null) {
				gui.texture = origTexture;
				inactive = false;
			}
		}
	}
	
}

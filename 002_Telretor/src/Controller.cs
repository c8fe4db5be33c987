using UnityEngine;

// Any script that needs to get Input from the Input Compositor
// Must extend
public class Controller : MonoBehaviour {
	virtual public bool Tap(Finger finger, int catchOrder) {
		return false;
	}
	virtual public bool DoubleTap(Finger finger, int catchOrder) {
		return false;
	}
	virtual public bool LongPress(Finger finger, int catchOrder) {
		return false;
	}
	virtual public bool Touch(Finger finger, int catchOrder) {
		return false;
	}
	virtual public bool Move(Finger finger, int catchOrder) {
		return false;
	}
	virtual public bool Stationary(Finger finger, int catchOrder) {
		return false;
	}
	virtual public bool End(Finger finger, int catchOrder) {
		return false;
	}
}

using UnityEngine;
using System;
using System.Collections.Generic;

// The Input Compositor: every frame turns the touches (or the mouse, when there are none, as one finger)
// into Fingers and hands them to the Controllers, highest priority first.
// Touch is offered to every controller; catchOrder is the number that caught the finger before (0 = first),
// and those that return true are the finger's catchers, each with catchOrder = its place among them:
// they get Move/Stationary (returning false lets the finger go to the ones below), then at the lift
// Tap (if it was one) until one takes it, and End. DoubleTap and LongPress are offered like Tap.
public class TouchControl : MonoBehaviour {
	const int mouseFingerId = 0;

	public Controller[] startControllers;	// the scene's controllers, highest priority first

	static List<Controller> controllers = new List<Controller>();
	static List<Finger> fingers = new List<Finger>();			// fingers that are down
	static List<Finger> waitingFingers = new List<Finger>();	// taps that may still become a double tap
	static Finger mouseFinger;

	public void Awake() {
		controllers = new List<Controller>(startControllers);
	}

	public static void AddFirst(Controller controller) {
		controllers.Insert(0, controller);
	}

	// After the controller whose type is named controllerName
	public static void AddAfter(string controllerName, Controller controller) {
		controllers.Insert(controllers.FindIndex(c => c.GetType().ToString() == controllerName) + 1, controller);
	}

	public static void Insert(int index, Controller controller) {
		controllers.Insert(index, controller);
	}

	public static void Remove(Controller controller) {
		controllers.Remove(controller);
		foreach (Finger finger in fingers) {
			finger.listeningControllers.Remove(controller);
		}
	}

	public static int GetControllerCount() {
		return controllers.Count;
	}

	public static int GetTouchCount() {
		return fingers.Count;
	}

	// Ends every finger that is down; they reach no controller until lifted
	public static void EndAll() {
		foreach (Finger finger in fingers.ToArray()) {
			End(finger);
		}
	}

	public void Update() {
		waitingFingers.RemoveAll(f => Time.time - f.tapEndTime >= f.doubleTapTime);

		foreach (Finger finger in fingers) {
			finger.wasSet = false;
		}
		for (int i = 0; i < Input.touchCount; i++) {
			Touch touch = Input.GetTouch(i);
			Finger finger = fingers.Find(f => f != mouseFinger && f.fingerId == touch.fingerId);
			if (finger != null && touch.phase != TouchPhase.Began) {
				bool waitingForLongPress = finger.waitingForLongPress;
				finger.Set(touch);
				Follow(finger, waitingForLongPress);
			} else {
				finger = new Finger();
				finger.Set(touch, true);
				Began(finger);
			}
		}
		// touches gone without an end
		foreach (Finger finger in fingers.ToArray()) {
			if (!finger.wasSet && finger != mouseFinger) {
				finger.phase = Phase.Ended;
				Release(finger);
			}
		}

		if (Input.touchCount == 0) {
			Vector2 position = Input.mousePosition;
			if (Input.GetMouseButtonDown(0)) {
				mouseFinger = new Finger();
				mouseFinger.SetMouse(position, mouseFingerId, true, false);
				Began(mouseFinger);
			} else if (mouseFinger != null) {
				bool waitingForLongPress = mouseFinger.waitingForLongPress;
				mouseFinger.SetMouse(position, mouseFingerId, false, !Input.GetMouseButton(0));
				Follow(mouseFinger, waitingForLongPress);
			}
		}
	}

	static void Began(Finger finger) {
		fingers.Add(finger);
		Finger firstTap = waitingFingers.Find(f => f.DoubleTap(finger.position));
		foreach (Controller controller in controllers.ToArray()) {
			if (controller.Touch(finger, finger.listeningControllers.Count)) {
				finger.listeningControllers.Add(controller);
			}
		}
		if (firstTap != null) {
			waitingFingers.Remove(firstTap);
			Offer(finger, (c, catchOrder) => c.DoubleTap(finger, catchOrder));
		}
		Follow(finger, false);
	}

	static void Follow(Finger finger, bool waitingForLongPress) {
		if (finger.phase == Phase.Moved || finger.phase == Phase.Stationary) {
			foreach (Controller controller in finger.listeningControllers.ToArray()) {
				int catchOrder = finger.listeningControllers.IndexOf(controller);
				if (catchOrder < 0) continue;
				bool held = finger.phase == Phase.Moved ? controller.Move(finger, catchOrder) : controller.Stationary(finger, catchOrder);
				if (!held) {
					finger.listeningControllers.Remove(controller);
				}
			}
			if (waitingForLongPress && finger.longPress) {
				Offer(finger, (c, catchOrder) => c.LongPress(finger, catchOrder));
			}
		} else if (finger.phase == Phase.Ended || finger.phase == Phase.Waiting) {
			Release(finger);
		}
	}

	static void Release(Finger finger) {
		if (finger.tap) {
			Offer(finger, (c, catchOrder) => c.Tap(finger, catchOrder));
		}
		End(finger);
		fingers.Remove(finger);
		if (finger == mouseFinger) {
			mouseFinger = null;
		}
		if (finger.phase == Phase.Waiting) {
			waitingFingers.Add(finger);
		}
	}

	static void End(Finger finger) {
		foreach (Controller controller in finger.listeningControllers.ToArray()) {
			int catchOrder = finger.listeningControllers.IndexOf(controller);
			if (catchOrder >= 0) {
				controller.End(finger, catchOrder);
			}
		}
		finger.listeningControllers.Clear();
	}

	// To the finger's catchers in order, until one takes it
	static void Offer(Finger finger, Func<Controller, int, bool> gesture) {
		foreach (Controller controller in finger.listeningControllers.ToArray()) {
			int catchOrder = finger.listeningControllers.IndexOf(controller);
			if (catchOrder >= 0 && gesture(controller, catchOrder)) {
				return;
			}
		}
	}
}

// Stand-in for UnityEngine.Input, Touch, TouchPhase and KeyCode (Unity engine, absent here): fed by the host between frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static Touch[] currentTouches = new Touch[0];
        private static Vector3 mouse;
        private static bool button0, button0LastFrame;
        private static float scroll;
        private static string typed = "";
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> keysLastFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static bool touchSupported { get { return true; } }
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount { get { return currentTouches.Length; } }
        public static Touch[] touches { get { return (Touch[])currentTouches.Clone(); } }
        public static Touch GetTouch(int index) { return currentTouches[index]; }

        public static Vector3 mousePosition { get { return mouse; } }
        public static bool GetMouseButton(int button) { return button == 0 && button0; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && button0 && !button0LastFrame; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !button0 && button0LastFrame; }

        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !keysLastFrame.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !keys.Contains(key) && keysLastFrame.Contains(key); }

        // The text typed in the frame; '\b' is a backspace
        public static string inputString { get { return typed; } }

        public static float GetAxis(string axisName)
        {
            return axisName == "Mouse ScrollWheel" ? scroll : 0f;
        }

        // Stand-in only (host feed): the touches seen from the next frame on, until changed. The mouse position follows
        // the first touch, as Unity's by default (simulateMouseWithTouches).
        public static void SetTouches(params Touch[] touches)
        {
            currentTouches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
            if (currentTouches.Length > 0)
                mouse = currentTouches[0].position;
        }

        // Stand-in only (host feed): mouse position and left button; Down/Up hold for the one frame after a change.
        public static void SetMouse(Vector3 position, bool button0Down)
        {
            mouse = position;
            button0 = button0Down;
        }

        // Stand-in only (host feed): the scroll wheel delta of the next frame ("Mouse ScrollWheel"); cleared after that frame.
        public static void SetScroll(float delta) { scroll = delta; }

        // Stand-in only (host feed): the key goes down in the next frame and up in the frame after.
        public static void PressKey(KeyCode key)
        {
            keys.Add(key);
            pressed.Add(key);
        }

        // Stand-in only (host feed): text typed on the keyboard in the next frame ('\b' a backspace).
        public static void TypeText(string text) { typed += text; }

        internal static void EndFrame()
        {
            typed = "";
            button0LastFrame = button0;
            keysLastFrame.Clear();
            keysLastFrame.UnionWith(keys);
            keys.ExceptWith(pressed);
            pressed.Clear();
            scroll = 0f;
        }

        internal static void ResetState()
        {
            currentTouches = new Touch[0];
            mouse = Vector3.zero;
            button0 = button0LastFrame = false;
            scroll = 0f;
            typed = "";
            keys.Clear();
            keysLastFrame.Clear();
            pressed.Clear();
            multiTouchEnabled = true;
        }
    }
}

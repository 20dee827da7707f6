// Stand-in for UnityEngine.Input, KeyCode, Touch and TouchPhase: reports what the host presses.
// A press the host makes (PressKey, ClickMouse, PressTouches) counts during the next frame only: the core's
// EngineHost.FrameStart moves it from pending to current.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only a subset of Unity's KeyCode members is defined here; the members that are present keep
    /// Unity's numeric values.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    /// <summary>
    /// Carries only fingerId, position and phase, out of the many members of Unity's Touch.
    /// </summary>
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly object Lock = new object();
        static HashSet<KeyCode> s_PendingKeys = new HashSet<KeyCode>(), s_Keys = new HashSet<KeyCode>();
        static List<Touch> s_PendingTouches = new List<Touch>(), s_Touches = new List<Touch>();

        static Input() { EngineHost.FrameStart += NewFrame; }

        static void NewFrame()
        {
            lock (Lock)
            {
                (s_Keys, s_PendingKeys) = (s_PendingKeys, s_Keys);
                s_PendingKeys.Clear();
                (s_Touches, s_PendingTouches) = (s_PendingTouches, s_Touches);
                s_PendingTouches.Clear();
            }
        }

        // The host's side.
        public static void PressKey(KeyCode key) { lock (Lock) s_PendingKeys.Add(key); }
        public static void ClickMouse(int button, Vector2 position)
        {
            lock (Lock) { mousePosition = position; s_PendingKeys.Add(KeyCode.Mouse0 + button); }
        }
        public static void PressTouches(params Touch[] touches) { lock (Lock) s_PendingTouches.AddRange(touches); }

        /// <summary>
        /// Settable here and written by ClickMouse, whereas Unity's mousePosition is read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static bool GetKeyDown(KeyCode key) { lock (Lock) return s_Keys.Contains(key); }
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static int touchCount { get { lock (Lock) return s_Touches.Count; } }
        public static Touch GetTouch(int index) { lock (Lock) return s_Touches[index]; }
    }
}

// Stand-in for Unity's UnityEngine.Input, Touch, TouchPhase and KeyCode. There is no device: no
// touches, no mouse buttons and no keys unless the host or a test sets them through
// UnityEngine.StandIn.Player (SetMouse, SetTouches, SetKey). A button or key pressed since the last
// frame reads as "down" for one frame, a released one as "up". While a touch is down, the mouse
// position follows the first touch and keeps its last position after it (simulateMouseWithTouches,
// as on a phone).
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
        Escape = 27,
        F10 = 291
    }

    public struct Touch
    {
        int m_FingerId;
        Vector2 m_Position;
        Vector2 m_PositionDelta;
        TouchPhase m_Phase;

        public int fingerId { get { return m_FingerId; } set { m_FingerId = value; } }
        public Vector2 position { get { return m_Position; } set { m_Position = value; } }
        public Vector2 deltaPosition { get { return m_PositionDelta; } set { m_PositionDelta = value; } }
        public TouchPhase phase { get { return m_Phase; } set { m_Phase = value; } }
    }

    public class Input
    {
        internal static Vector3 s_MousePosition;
        static readonly bool[] s_MouseWanted = new bool[3];
        static readonly bool[] s_MouseHeld = new bool[3];
        static readonly bool[] s_MouseDown = new bool[3];
        static readonly bool[] s_MouseUp = new bool[3];
        internal static Touch[] s_Touches = new Touch[0];
        static readonly HashSet<KeyCode> s_KeysWanted = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
        static bool s_SimulateMouseWithTouches = true;

        public static Vector3 mousePosition { get { return s_MousePosition; } }

        public static bool GetMouseButton(int button) { return Valid(button) && s_MouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return Valid(button) && s_MouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { return Valid(button) && s_MouseUp[button]; }

        static bool Valid(int button)
        {
            if (button < 0 || button > 2) throw new ArgumentException("Invalid mouse button index.");
            return true;
        }

        public static int touchCount { get { return s_Touches.Length; } }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_Touches.Length) throw new ArgumentException("Index out of bounds.");
            return s_Touches[index];
        }

        /// <summary>The shipped platform (Android) has a touch screen.</summary>
        public static bool touchSupported { get { return true; } }

        public static bool simulateMouseWithTouches
        {
            get { return s_SimulateMouseWithTouches; }
            set { s_SimulateMouseWithTouches = value; }
        }

        public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }

        internal static void SetMouseButton(int button, bool pressed)
        {
            Valid(button);
            s_MouseWanted[button] = pressed;
        }

        internal static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) s_KeysWanted.Add(key);
            else s_KeysWanted.Remove(key);
        }

        internal static void BeginFrame()
        {
            // Only the mouse position follows the first touch in this stub; on a touch device
            // Unity also presses and releases mouse button 0 with that touch, but here the buttons
            // change only through SetMouseButton.
            if (s_SimulateMouseWithTouches && s_Touches.Length > 0)
                s_MousePosition = s_Touches[0].position;
            for (int i = 0; i < 3; i++)
            {
                s_MouseDown[i] = s_MouseWanted[i] && !s_MouseHeld[i];
                s_MouseUp[i] = !s_MouseWanted[i] && s_MouseHeld[i];
                s_MouseHeld[i] = s_MouseWanted[i];
            }
            s_KeysDown.Clear();
            foreach (KeyCode key in s_KeysWanted)
                if (!s_KeysHeld.Contains(key)) s_KeysDown.Add(key);
            s_KeysHeld.Clear();
            s_KeysHeld.UnionWith(s_KeysWanted);
        }

        internal static void Reset()
        {
            s_MousePosition = Vector3.zero;
            Array.Clear(s_MouseWanted, 0, 3);
            Array.Clear(s_MouseHeld, 0, 3);
            Array.Clear(s_MouseDown, 0, 3);
            Array.Clear(s_MouseUp, 0, 3);
            s_Touches = new Touch[0];
            s_KeysWanted.Clear();
            s_KeysHeld.Clear();
            s_KeysDown.Clear();
            s_SimulateMouseWithTouches = true;
        }
    }
}

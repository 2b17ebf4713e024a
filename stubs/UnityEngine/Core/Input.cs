// Stand-in for Unity's engine: Input (keys, mouse, touches as the host sets them), KeyCode, Touch, TouchPhase.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
    }

    public enum TouchPhase { Moved = 1 }

    public struct Touch
    {
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>State the host sets through EngineHost (PressKey, SetMouse, SetTouches); edges last one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static bool mouseHeld, mouseWasHeld, mouseDown, mouseUp;
        static Touch[] m_Touches = new Touch[0];

        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// Only the left button (0) is tracked, so any other button index gives false here, unlike
        /// Unity, which also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
        public static int touchCount => m_Touches.Length;
        public static Touch GetTouch(int index) => m_Touches[index];

        internal static void PressKey(KeyCode key) => pressed.Add(key);
        internal static void SetMouse(Vector3 position, bool held) { mousePosition = position; mouseHeld = held; }
        internal static void SetTouches(Touch[] touches) => m_Touches = touches ?? new Touch[0];

        internal static void BeginFrame()
        {
            up.Clear(); up.UnionWith(down);
            down.Clear(); down.UnionWith(pressed); pressed.Clear();
            up.ExceptWith(down);
            mouseDown = mouseHeld && !mouseWasHeld;
            mouseUp = !mouseHeld && mouseWasHeld;
            mouseWasHeld = mouseHeld;
        }

        internal static void Reset()
        {
            pressed.Clear(); down.Clear(); up.Clear();
            mouseHeld = mouseWasHeld = mouseDown = mouseUp = false;
            mousePosition = Vector3.zero;
            m_Touches = new Touch[0];
        }
    }
}

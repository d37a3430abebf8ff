// Stand-in for UnityEngine.Input and KeyCode: keys, mouse buttons, pointer and wheel as the start's commands set them.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetKeyUp(KeyCode k) => up.Contains(k);
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => GetKeyUp(KeyCode.Mouse0 + b);
        public static float GetAxis(string name) => name == "Mouse ScrollWheel" ? mouseScrollDelta.y : 0f;

        // Driver hooks. Press: down this frame, held until EndFrame, released (up) the frame after.
        public static void Press(KeyCode k) { if (!held.Contains(k)) down.Add(k); held.Add(k); pressed.Add(k); }
        public static void SetHeld(KeyCode k, bool on)
        {
            if (on && held.Add(k)) down.Add(k);
            else if (!on && held.Remove(k)) up.Add(k);
            pressed.Remove(k);
        }
        public static void SetScroll(float y) => mouseScrollDelta = new Vector2(0, y);
        public static void EndFrame()
        {
            down.Clear(); up.Clear(); mouseScrollDelta = Vector2.zero;
            foreach (var k in pressed) { held.Remove(k); up.Add(k); }
            pressed.Clear();
        }
    }
}

// Stand-in for UnityEngine.Input and KeyCode: keys, mouse buttons, pointer and wheel as the start's commands set them.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Backspace = 8, Escape = 27, Alpha1 = 49, Alpha2, Alpha3, Alpha4, E = 101, P = 112, R = 114, X = 120, Delete = 127,
        Keypad1 = 257, Keypad2, Keypad3, Keypad4, Mouse0 = 323, Mouse1,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();
        /// <summary>
        /// Settable here for the driver; Unity's mousePosition is read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);

        // Driver hooks. Press: down this frame, held until EndFrame.
        public static void Press(KeyCode k) { if (held.Add(k)) down.Add(k); pressed.Add(k); }
        public static void SetHeld(KeyCode k, bool on)
        {
            if (on && held.Add(k)) down.Add(k);
            else if (!on) held.Remove(k);
            pressed.Remove(k);
        }
        public static void SetScroll(float y) => mouseScrollDelta = new Vector2(0, y);
        public static void EndFrame() { down.Clear(); mouseScrollDelta = Vector2.zero; held.ExceptWith(pressed); pressed.Clear(); }
    }
}

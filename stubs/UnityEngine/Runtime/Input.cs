// Stand-in for UnityEngine.Input, KeyCode and Touch (Unity engine runtime): key state fed by the console's key
// lines through UnityStandIn.Player.PressKey; the mouse never moves or scrolls.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        static readonly object s_Lock = new object();
        static readonly List<KeyCode> s_Pending = new List<KeyCode>();
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_DownNow = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_UpNow = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_ReleaseNext = new HashSet<KeyCode>();

        // Pressed in the next frame, released in the one after.
        internal static void Queue(KeyCode key)
        {
            lock (s_Lock) s_Pending.Add(key);
        }

        internal static void BeginFrame()
        {
            s_DownNow.Clear();
            s_UpNow.Clear();
            foreach (KeyCode k in s_ReleaseNext)
                if (s_Held.Remove(k)) s_UpNow.Add(k);
            s_ReleaseNext.Clear();
            lock (s_Lock)
            {
                foreach (KeyCode k in s_Pending)
                {
                    if (s_Held.Add(k)) s_DownNow.Add(k);
                    s_ReleaseNext.Add(k);
                }
                s_Pending.Clear();
            }
        }

        internal static void Reset()
        {
            lock (s_Lock) s_Pending.Clear();
            s_Held.Clear();
            s_DownNow.Clear();
            s_UpNow.Clear();
            s_ReleaseNext.Clear();
        }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_DownNow.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_UpNow.Contains(key); }
        public static bool GetKey(string name) { return GetKey(KeyByName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyByName(name)); }

        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        /// <summary>
        /// Always zero in this stub; Unity's mousePosition is the pointer's current pixel position.
        /// </summary>
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        /// <summary>
        /// Always zero here; in Unity this is how far the wheel moved during the frame.
        /// </summary>
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }

        /// <summary>
        /// No touch ever occurs in this stub, so GetTouch below can only throw; on a touchscreen
        /// Unity counts the fingers that are down.
        /// </summary>
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { throw new System.ArgumentException("Index out of bounds."); }

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                // Snaps to exactly -1, 0 or 1 in the frame a key changes, as Unity's GetAxisRaw
                // does; Unity's GetAxis with the default axis settings eases toward those values
                // over several frames. Example: D held alone gives 1 - 0 = 1, and D with LeftArrow
                // held gives 1 - 1 = 0.
                case "Horizontal": return Dir(KeyCode.RightArrow, KeyCode.D) - Dir(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return Dir(KeyCode.UpArrow, KeyCode.W) - Dir(KeyCode.DownArrow, KeyCode.S);
                // Always 0 here; in Unity these follow the mouse's movement and wheel.
                case "Mouse X": case "Mouse Y": case "Mouse ScrollWheel": return 0f;
                default: throw new System.ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        static float Dir(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1f : 0f; }

        // Unity's key names: "a", "1", "space", "up", "[1]", "enter", "left shift"...
        static KeyCode KeyByName(string name)
        {
            string n = (name ?? "").ToLowerInvariant();
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && n[1] >= '0' && n[1] <= '9') return KeyCode.Keypad0 + (n[1] - '0');
            if (n.Length > 1 && n[0] == 'f' && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 12) return KeyCode.F1 + (f - 1);
            switch (n)
            {
                case "space": return KeyCode.Space;
                case "return": return KeyCode.Return;
                case "enter": return KeyCode.KeypadEnter;
                case "escape": return KeyCode.Escape;
                case "tab": return KeyCode.Tab;
                case "backspace": return KeyCode.Backspace;
                case "delete": return KeyCode.Delete;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "[+]": return KeyCode.KeypadPlus;
                case "[-]": return KeyCode.KeypadMinus;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt;
                case "right alt": return KeyCode.RightAlt;
                case "mouse 0": return KeyCode.Mouse0;
                case "mouse 1": return KeyCode.Mouse1;
                case "mouse 2": return KeyCode.Mouse2;
            }
            throw new System.ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}

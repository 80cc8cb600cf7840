// Stand-in for the Unity engine: Input from a keyboard and mouse (no touch screen); a key or button pressed or released through the host's Press/Release calls takes effect at the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool down)> s_Pending = new List<(KeyCode, bool)>();

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static int touchCount => 0;
        public static bool anyKey => s_Held.Count > 0;
        public static bool multiTouchEnabled { get; set; } = true;

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetKeyUp(string name) => GetKeyUp(KeyNamed(name));
        public static bool GetMouseButton(int button) => GetKey(Mouse(button));
        public static bool GetMouseButtonDown(int button) => GetKeyDown(Mouse(button));
        public static bool GetMouseButtonUp(int button) => GetKeyUp(Mouse(button));

        public static Touch GetTouch(int index) => throw new UnityException("Index out of bounds.");

        /// <summary>The host's keyboard: the key goes down at the next frame (GetKeyDown in that frame) and is held until released.</summary>
        public static void PressKey(KeyCode key) => s_Pending.Add((key, true));

        /// <summary>The key comes up at the next frame (GetKeyUp in that frame).</summary>
        public static void ReleaseKey(KeyCode key) => s_Pending.Add((key, false));

        /// <summary>The host's mouse: the button (0 left, 1 right, 2 middle) goes down at the pointer's position from the next frame.</summary>
        public static void PressMouseButton(int button, Vector2 position)
        {
            MoveMouse(position);
            PressKey(Mouse(button));
        }

        public static void ReleaseMouseButton(int button) => ReleaseKey(Mouse(button));

        /// <summary>The pointer's position on the screen, in pixels from the bottom left.</summary>
        public static void MoveMouse(Vector2 position) => mousePosition = position;

        /// <summary>At the start of each frame the presses and releases given since the last one take effect.</summary>
        internal static void BeginFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            foreach (var (key, down) in s_Pending)
            {
                if (down && s_Held.Add(key)) s_Down.Add(key);
                else if (!down && s_Held.Remove(key)) s_Up.Add(key);
            }
            s_Pending.Clear();
        }

        internal static void ResetState()
        {
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_Pending.Clear();
            mousePosition = Vector3.zero;
        }

        static KeyCode Mouse(int button) => button >= 0 && button <= 6 ? KeyCode.Mouse0 + button : throw new ArgumentException("Invalid mouse button index.");

        /// <summary>A key by its name, as the engine's input manager names it: a one-character name is that character's key.</summary>
        static KeyCode KeyNamed(string name) => name != null && name.Length == 1 && Enum.IsDefined(typeof(KeyCode), (int)char.ToLowerInvariant(name[0]))
            ? (KeyCode)char.ToLowerInvariant(name[0])
            : throw new ArgumentException($"Input Key named: {name} is unknown");
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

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
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Semicolon = 59,
        Equals = 61,
        BackQuote = 96,
        E = 101,
        L = 108,
        Tilde = 126,
        UpArrow = 273,
        DownArrow = 274,
        LeftShift = 304,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        Mouse3 = 326,
        Mouse4 = 327,
        Mouse5 = 328,
        Mouse6 = 329
    }
}

// Stand-in for the Unity engine: the clock, keys and mouse, the cursor, the screen and the app's
// folders. The host sets what is held before each frame; Unity's reads answer from it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl,
        Mouse0 = 323, Mouse1
    }

    public static class Time
    {
        public static float time { get; private set; }
        /// <summary>
        /// There is no time scale here, so the unscaled values always equal the scaled ones.
        /// </summary>
        public static float unscaledTime => time;
        /// <summary>
        /// Follows the frame clock rather than the wall clock, so real-time waits pass only as
        /// Frame advances time, whereas in Unity this value is real elapsed time.
        /// </summary>
        public static float realtimeSinceStartup => time;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime => deltaTime;
        public static int frameCount { get; private set; }
        internal static void Advance(float dt) { time += dt; deltaTime = dt; frameCount++; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), before = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static readonly List<Event> queued = new List<Event>();
        static readonly bool[] clicked = new bool[3];
        static readonly bool[] clicking = new bool[3];
        static string typed = "", typing = "";
        internal static Vector2 guiMouse;

        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 3 && clicked[button];
        public static bool anyKeyDown => down.Count > 0 || clicked.Any(c => c);
        public static string inputString => typed;
        public static Vector3 mousePosition => new Vector3(guiMouse.x, Screen.height - guiMouse.y, 0);

        // ---- the host's side: what the player does before the next frame ----
        public static void SetKey(KeyCode k, bool isHeld) { if (isHeld) held.Add(k); else held.Remove(k); }
        public static void Type(string text) { typing += text; }
        public static void Click(float x, float y, int button = 0)
        {
            guiMouse = new Vector2(x, y);
            clicking[button] = true;
            queued.Add(new Event(EventType.MouseDown) { button = button });
            queued.Add(new Event(EventType.MouseUp) { button = button });
        }

        internal static void BeginFrame()
        {
            down.Clear();
            foreach (KeyCode k in held) if (!before.Contains(k)) down.Add(k);
            Array.Copy(clicking, clicked, 3);
            Array.Clear(clicking, 0, 3);
            // As Unity does, backspace and return also come through inputString.
            typed = typing + (down.Contains(KeyCode.Backspace) ? "\b" : "") + (down.Contains(KeyCode.Return) || down.Contains(KeyCode.KeypadEnter) ? "\n" : "");
            typing = "";
        }

        internal static IEnumerable<Event> TakeEvents()
        {
            var list = queued.ToList();
            queued.Clear();
            return list;
        }

        internal static void EndFrame()
        {
            before.Clear();
            before.UnionWith(held);
            Array.Clear(clicked, 0, 3);
            typed = "";
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable in this stub, whereas in Unity width and height are read-only and come from the
        /// window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Application
    {
        /// <summary>Set by the host to a folder under its game folder.</summary>
        public static string persistentDataPath { get; set; } = System.IO.Path.GetTempPath();
    }
}

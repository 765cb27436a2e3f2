// Stand-in for the Unity engine API (UnityEngine): Time and Input, whose values the host (Host.Step, Host.PressKey) sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>Keys are sampled at the start of each Host.Step: GetKeyDown/GetKeyUp hold for that one step.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new(), s_pressed = new(), s_released = new();
        private static HashSet<KeyCode> s_frameHeld = new(), s_frameDown = new(), s_frameUp = new();

        public static bool GetKey(KeyCode key) => s_frameHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_frameDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_frameUp.Contains(key);

        internal static void Press(KeyCode key) { if (s_held.Add(key)) s_pressed.Add(key); }
        internal static void Release(KeyCode key) { if (s_held.Remove(key)) s_released.Add(key); }

        internal static void BeginFrame()
        {
            s_frameHeld = new HashSet<KeyCode>(s_held);
            s_frameDown = new HashSet<KeyCode>(s_pressed);
            s_frameUp = new HashSet<KeyCode>(s_released);
            s_pressed.Clear();
            s_released.Clear();
        }

        internal static void Reset()
        {
            s_held.Clear(); s_pressed.Clear(); s_released.Clear();
            s_frameHeld.Clear(); s_frameDown.Clear(); s_frameUp.Clear();
        }
    }

    // A subset of Unity's key codes, with Unity's values.
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }
}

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

    /// <summary>Keys pressed by the host go down at the start of the next Host.Step: GetKeyDown holds for that one step.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_pressed = new();
        private static HashSet<KeyCode> s_frameDown = new();

        public static bool GetKeyDown(KeyCode key) => s_frameDown.Contains(key);

        internal static void Press(KeyCode key) => s_pressed.Add(key);

        internal static void BeginFrame()
        {
            s_frameDown = new HashSet<KeyCode>(s_pressed);
            s_pressed.Clear();
        }

        internal static void Reset()
        {
            s_pressed.Clear();
            s_frameDown.Clear();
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

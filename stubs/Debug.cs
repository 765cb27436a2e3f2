// Stand-in for the Unity engine API (UnityEngine): logging (Debug, Application.logMessageReceived) and the no-op Gizmos renderer.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for every Debug.Log/LogWarning/LogError/LogException and failed Debug.Assert.</summary>
        public static event LogCallback logMessageReceived;

        /// <summary>The stand-in only runs as a player: always true.</summary>
        public static bool isPlaying => true;

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            Console.Error.WriteLine($"[{type}] {condition}");
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Raise(message?.ToString() ?? "Null", "", LogType.Log);
        public static void LogWarning(object message) => Application.Raise(message?.ToString() ?? "Null", "", LogType.Warning);
        public static void LogError(object message) => Application.Raise(message?.ToString() ?? "Null", Trace(), LogType.Error);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) =>
            Application.Raise($"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "", LogType.Exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);

        /// <summary>Like Unity: a failed assertion is logged (LogType.Assert), nothing is thrown.</summary>
        public static void Assert(bool condition)
        {
            if (!condition) Application.Raise("Assertion failed", Trace(), LogType.Assert);
        }

        private static string Trace() => new System.Diagnostics.StackTrace(2, false).ToString();
    }

    /// <summary>Editor drawing: nothing is rendered here.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

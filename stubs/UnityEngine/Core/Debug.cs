// Stand-in for the Unity engine: Debug (console output), Application and Resources (no asset files: Load finds
// nothing; built-in resources are named empty instances). Headless; no drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(Text(message));
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + Text(message));
        public static void LogError(object message, Object context) => LogError(message);

        public static void LogException(Exception exception)
        {
            while (exception is TargetInvocationException && exception.InnerException != null) exception = exception.InnerException;
            if (exception == null) { LogError("Null exception"); return; }
            // The reflection frames that called the script differ from run to run (JIT tiers): leave them out.
            var lines = exception.ToString().Split('\n')
                .Where(l => !l.Contains(" System.Reflection.") && !l.Contains("InvokeStub_"))
                .Select(l => l.TrimEnd('\r'));
            Console.WriteLine("Error: " + string.Join("\n", lines));
        }

        static string Text(object message) => message == null ? "Null" : message.ToString();
    }

    public static class Application
    {
        internal static bool s_quitRequested, s_quitSent;

        public static bool isPlaying => true;

        /// <summary>Kept and read back; frames are always Engine.FrameSeconds long.</summary>
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Asks to quit: OnApplicationQuit goes to every script at the end of the frame (at once outside
        /// a frame), Engine.QuitRequested turns true and Engine.Run stops.</summary>
        public static void Quit()
        {
            s_quitRequested = true;
            if (!Engine.InFrame) Engine.SendQuit();
        }

        internal static void Reset()
        {
            s_quitRequested = s_quitSent = false;
            targetFrameRate = -1;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> builtin = new Dictionary<string, Object>();

        /// <summary>There are no asset files: always null.</summary>
        public static T Load<T>(string path) where T : Object => null;

        /// <summary>A named instance of T (the file name without extension), the same one on every call.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            string key = typeof(T).FullName + "|" + path;
            if (builtin.TryGetValue(key, out var o) && o is T found && found != null) return found;
            var made = (T)Activator.CreateInstance(typeof(T), true);
            string n = path ?? "";
            int slash = n.LastIndexOf('/');
            if (slash >= 0) n = n.Substring(slash + 1);
            int dot = n.LastIndexOf('.');
            if (dot > 0) n = n.Substring(0, dot);
            made.name = n;
            builtin[key] = made;
            return made;
        }

        internal static void Reset() => builtin.Clear();
    }
}

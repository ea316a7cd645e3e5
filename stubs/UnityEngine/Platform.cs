// Stand-in for Unity's Time, Input, KeyCode, Screen, Application, RuntimePlatform, PlayerPrefs and Debug (headless; called members only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return (float)Engine.time; } }
        /// <summary>
        /// Fixed at 0.02 every frame, matching the step Engine adds to Time.time, unlike Unity,
        /// which reports the measured frame time.
        /// </summary>
        public static float deltaTime { get { return 0.02f; } }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    public static class Input
    {
        static readonly List<KeyCode> pressed = new List<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static Vector3 mousePositionValue;

        public static Vector3 mousePosition { get { return mousePositionValue; } }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        /// <summary>
        /// Mouse buttons always read as not pressed in this stub, unlike Unity, which reports real
        /// clicks.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }

        internal static void Press(KeyCode k) { pressed.Add(k); }

        internal static void NewFrame()
        {
            up.Clear();
            up.UnionWith(down);
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
        }

        internal static void Reset()
        {
            pressed.Clear();
            down.Clear();
            up.Clear();
            mousePositionValue = Vector3.zero;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Screen size is fixed at 640 by 1136 and Application.platform always reports Android,
        /// whatever the machine, unlike Unity, which reports the actual device.
        /// </summary>
        public static int width { get { return 640; } }
        public static int height { get { return 1136; } }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static string persistentDataPath { get { return EngineHost.PersistentDataPath; } }
        public static string loadedLevelName { get { return Engine.loadedLevelName; } }
        public static void LoadLevel(string name) { Engine.RequestLoad(name, false); }
        public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestLoad(name, false); }
    }

    // Kept in <persistentDataPath>/PlayerPrefs.json, written on every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, string[]> prefs;
        static readonly object gate = new object();

        static string FilePath { get { return Path.Combine(EngineHost.PersistentDataPath, "PlayerPrefs.json"); } }

        internal static void Invalidate() { lock (gate) prefs = null; }

        static Dictionary<string, string[]> Prefs
        {
            get
            {
                if (prefs == null)
                {
                    prefs = new Dictionary<string, string[]>();
                    try
                    {
                        if (File.Exists(FilePath))
                            prefs = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)) ?? prefs;
                    }
                    catch (Exception ex) { Debug.LogWarning("PlayerPrefs file unreadable: " + ex.Message); }
                }
                return prefs;
            }
        }

        static void Set(string key, string type, string value)
        {
            lock (gate)
            {
                Prefs[key] = new[] { type, value };
                Save();
            }
        }

        static string Get(string key, string type)
        {
            lock (gate) return Prefs.TryGetValue(key, out var v) && v.Length == 2 && v[0] == type ? v[1] : null;
        }

        static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs)); }

        public static bool HasKey(string key) { lock (gate) return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (gate) { if (Prefs.Remove(key)) Save(); } }
        public static void SetInt(string key, int value) { Set(key, "int", value.ToString()); }
        public static void SetString(string key, string value) { Set(key, "string", value ?? ""); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { string v = Get(key, "int"); return v == null ? defaultValue : int.Parse(v); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, "string") ?? defaultValue; }
    }

    public static class Debug
    {
        static readonly object gate = new object();

        public static void Log(object message)
        {
            // Log prints only when EngineHost.Verbose is set, unlike Unity, which records every
            // Log call; warnings and errors always print.
            if (EngineHost.Verbose) Write(Console.Out, message?.ToString() ?? "Null");
        }

        public static void LogWarning(object message) { Write(Console.Out, "Warning: " + message); }

        public static void LogError(object message) { Write(Console.Error, "Error: " + message); }

        public static void LogException(Exception exception) { Write(Console.Error, "Exception: " + exception); }

        static void Write(TextWriter w, string text)
        {
            lock (gate) w.WriteLine(text);
        }
    }
}

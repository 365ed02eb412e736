// Stands in for the Unity engine (UnityEngine): Application, Time, Input, Debug, PlayerPrefs, SystemInfo and settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { Android = 11 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    /// <summary>The device build: Android, not the editor; data in UNITY_DATA_PATH (default ./data).</summary>
    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>UNITY_DATA_PATH (default ./data) as a full path, created if missing; read at each call.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? "./data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static int loadedLevel { get { return Engine.current == null ? -1 : Engine.current.index; } }
        public static string loadedLevelName { get { return Engine.current?.name; } }

        public static void LoadLevel(int index) { Engine.RequestLoad(Engine.FindScene(index), false); }
        public static void LoadLevel(string name) { Engine.RequestLoad(Engine.FindScene(name), false); }
        public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestLoad(Engine.FindScene(name), true); }

        /// <summary>Only one scene is loaded at a time, and Unity does not unload the last loaded scene.</summary>
        public static bool UnloadLevel(string name) { return false; }

        public static void OpenURL(string url) { Console.Out.WriteLine("[url] " + url); }

        /// <summary>Sends OnApplicationQuit to every behaviour; the host stops after the frame.</summary>
        public static void Quit() { Engine.Quit(); }
    }

    /// <summary>
    /// Frames of 1/60 s; time and deltaTime scaled by timeScale, the unscaled ones not. A frame runs as many physics
    /// steps (FixedUpdate) as fit the scaled time since the last one: one at the fixedDeltaTime of 1/60 s, none while
    /// paused, and at Unity's default of 0.02 s none in every sixth frame.
    /// </summary>
    public static class Time
    {
        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        internal static float sinceFixedStep;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            realtimeSinceStartup += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = sinceFixedStep = 0;
            timeScale = 1;
            fixedDeltaTime = 1f / 60f;
        }
    }

    public enum KeyCode
    {
        None = 0, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift = 304
    }

    /// <summary>Keys the host holds down for the coming frame.</summary>
    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();

        /// <summary>True in the frame the key went down.</summary>
        public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !before.Contains(key); }

        /// <summary>The key by name ("c", "space", "escape", "left shift").</summary>
        public static bool GetKeyDown(string name)
        {
            return Enum.TryParse(name.Replace(" ", ""), true, out KeyCode key) && GetKeyDown(key);
        }

        internal static void Hold(IEnumerable<KeyCode> keys)
        {
            before = held;
            held = new HashSet<KeyCode>(keys ?? new KeyCode[0]);
        }
    }

    /// <summary>Prints "[log] ...", "[warning] ...", "[error] ...", "[exception] ..." lines on standard output.</summary>
    public static class Debug
    {
        public static void Log(object message) { Print("log", message); }
        public static void Log(object message, Object context) { Print("log", message); }
        public static void LogWarning(object message) { Print("warning", message); }
        public static void LogWarning(object message, Object context) { Print("warning", message); }
        public static void LogError(object message) { Print("error", message); }
        public static void LogError(object message, Object context) { Print("error", message); }

        public static void LogException(Exception exception)
        {
            Print("exception", exception.GetType().Name + ": " + exception.Message);
        }

        public static void LogException(Exception exception, Object context) { LogException(exception); }

        /// <summary>Draws nothing: there is no scene view.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        static void Print(string kind, object message)
        {
            Console.Out.WriteLine("[" + kind + "] " + (message == null ? "Null" : message.ToString()));
        }
    }

    /// <summary>Preferences kept in PlayerPrefs.json in the data folder, written at each change.</summary>
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static readonly object gate = new object();

        public static int GetInt(string key)
        {
            lock (gate) return Load().Ints.TryGetValue(key, out int v) ? v : 0;
        }

        public static void SetInt(string key, int value)
        {
            lock (gate)
            {
                Load().Ints[key] = value;
                Save();
            }
        }

        public static string GetString(string key)
        {
            lock (gate) return Load().Strings.TryGetValue(key, out string v) ? v : "";
        }

        public static void SetString(string key, string value)
        {
            lock (gate)
            {
                Load().Strings[key] = value;
                Save();
            }
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                Load().Ints.Remove(key);
                Load().Strings.Remove(key);
                Save();
            }
        }

        public static void DeleteAll()
        {
            lock (gate)
            {
                store = new Store();
                Save();
            }
        }

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Load()
        {
            if (store == null)
                store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
            return store;
        }

        static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(store)); }

        /// <summary>Drops the cached values, so the next read loads the file of the current data folder.</summary>
        internal static void Forget()
        {
            lock (gate) store = null;
        }
    }

    public static class SystemInfo
    {
        /// <summary>UNITY_DEVICE_ID, else an id made once and kept in the data folder.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
                if (!string.IsNullOrEmpty(id)) return id;
                string file = Path.Combine(Application.persistentDataPath, "device-id");
                if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(file).Trim();
            }
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { level = index; }
        static int level;
    }

    public static class Handheld
    {
        public static void StopActivityIndicator() { }
    }
}

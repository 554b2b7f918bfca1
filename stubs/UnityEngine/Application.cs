// Stands in for the Unity engine: Application, Time, Debug, PlayerPrefs, SystemInfo, Screen, Input and their enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage
    {
        Chinese = 6, English = 10, French = 14, German = 15, Portuguese = 28, Spanish = 34,
        ChineseSimplified = 40, ChineseTraditional = 41
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public enum ScreenOrientation { Landscape = 3 }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public enum KeyCode { Escape = 27 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Fixed values: every run reports a non-editor Android mobile player, version 1.0 and
        /// English, while Unity reports the real ones.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return true; } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static string version { get { return "1.0"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static int targetFrameRate { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; }

        public static NetworkReachability internetReachability
        {
            get { return EngineHost.InternetReachability; }
        }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(EngineHost.PersistentDataPath);
                return EngineHost.PersistentDataPath;
            }
        }

        public static string streamingAssetsPath
        {
            // A folder under the app's base directory, while Unity on Android gives a jar:file URL
            // inside the APK.
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        public static void Quit()
        {
            // Unity ends the player, while here only the EngineHost flag is set.
            EngineHost.QuitRequested = true;
        }

        internal static void RaiseLog(string condition, LogType type)
        {
            // The stack trace is always empty, while Unity passes the real one.
            logMessageReceived?.Invoke(condition, "", type);
        }
    }

    public static class Time
    {
        internal static int frame;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }

    public static class Debug
    {
        static readonly object gate = new object();

        public static bool isDebugBuild { get { return false; } }

        static void Write(LogType type, string message)
        {
            lock (gate)
            {
                string label = type == LogType.Log ? "Log" : type == LogType.Warning ? "Warning" : "Error";
                Console.WriteLine("[" + label + "] " + message);
                Application.RaiseLog(message, type);
            }
        }

        /// <summary>
        /// A null message writes an empty text, while Unity logs "Null".
        /// </summary>
        public static void Log(object message) { Write(LogType.Log, message?.ToString()); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message?.ToString()); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, message?.ToString()); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.ToString()); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
    }

    // Kept as JSON in persistentDataPath: read at first use, written by Save() and on quit.
    public static class PlayerPrefs
    {
        /// <summary>
        /// Ints and floats are kept apart, so a key set by SetInt and then by SetFloat keeps both
        /// values. In Unity a key holds one value, and the later Set replaces it.
        /// </summary>
        class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
        }

        static Store store;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        static Store Data
        {
            get
            {
                if (store == null)
                {
                    store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                }
                return store;
            }
        }

        internal static void Forget()
        {
            store = null;
        }

        public static bool HasKey(string key)
        {
            return Data.Ints.ContainsKey(key) || Data.Floats.ContainsKey(key);
        }

        public static int GetInt(string key)
        {
            return Data.Ints.TryGetValue(key, out int value) ? value : 0;
        }

        public static float GetFloat(string key)
        {
            return Data.Floats.TryGetValue(key, out float value) ? value : 0;
        }

        public static void SetInt(string key, int value)
        {
            Data.Ints[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Data.Floats[key] = value;
        }

        public static void Save()
        {
            if (store != null)
            {
                File.WriteAllText(FilePath, JsonSerializer.Serialize(store));
            }
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// The same identifier on every machine and run, while Unity's differs per device.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return "5f3c9a1e7b2d4c6e8a0b1c2d3e4f5a6b"; } }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes and dpi whatever the display, while Unity reports the device's.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
        public static float dpi { get { return 320; } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Landscape;
    }

    public static class Input
    {
        public static bool GetKeyUp(KeyCode key)
        {
            return EngineHost.keysUp.Contains(key);
        }
    }
}

// Stand-in for the Unity engine: Application paths, platform, quit and log events.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_PersistentDataPath;

        public static event LogCallback logMessageReceived;

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath != null) return s_PersistentDataPath;
                // Unity reads no environment variable here, and on Windows it uses the LocalLow
                // folder, not the local application data folder used below.
                var path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), companyName, productName);
                Directory.CreateDirectory(path);
                return s_PersistentDataPath = path;
            }
        }

        internal static void ResetPaths() => s_PersistentDataPath = null;

        internal static void ResetState()
        {
            logMessageReceived = null;
            targetFrameRate = -1;
            backgroundLoadingPriority = ThreadPriority.Normal;
        }

        /// <summary>
        /// Unity's player gives the build's data folder, not the base directory.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        // The game builds for the Windows and macOS desktop players only; this player plays the Windows one.
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Game";
        internal static string companyName = "Company";
        public static string identifier { get; set; } = "com.company.game";
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            Debug.Log($"Application.Quit({exitCode}) requested");
            Engine.RequestQuit();
        }

        /// <summary>
        /// Only logs; Unity opens the URL.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log($"Application.OpenURL: {url}");
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }
}

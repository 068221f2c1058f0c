// Stand-in for UnityEngine.Application (Unity 4 engine): level loading of scenes the start program registers, paths, platform, quit, web-page calls as console lines.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class Application
    {
        internal static int s_LoadedLevel;
        internal static string s_LoadedLevelName = "";

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        static LogCallback s_LogCallback;
        public static void RegisterLogCallback(LogCallback handler) => s_LogCallback = handler;
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback cb = s_LogCallback;
            if (cb == null) return;
            s_LogCallback = null;   // a log inside the handler does not call it again
            try { cb(condition, stackTrace, type); } finally { if (s_LogCallback == null) s_LogCallback = cb; }
        }

        public static int loadedLevel => s_LoadedLevel;
        public static string loadedLevelName => s_LoadedLevelName;

        static string NameOf(int index) => index >= 0 && index < PlayerLoop.s_Scenes.Count ? PlayerLoop.s_Scenes[index].Key : "#" + index;
        public static void LoadLevel(string name) => PlayerLoop.QueueLoad(name, false);
        public static void LoadLevel(int index) => PlayerLoop.QueueLoad(NameOf(index), false);
        public static void LoadLevelAdditive(string name) => PlayerLoop.QueueLoad(name, true);
        public static AsyncOperation LoadLevelAsync(string name) => PlayerLoop.QueueLoad(name, false);
        public static AsyncOperation LoadLevelAdditiveAsync(string name) => PlayerLoop.QueueLoad(name, true);
        public static bool CanStreamedLevelBeLoaded(string levelName) => PlayerLoop.s_Scenes.Exists(s => s.Key == levelName);
        public static float GetStreamProgressForLevel(string levelName) => CanStreamedLevelBeLoaded(levelName) ? 1f : 0f;

        public static void Quit() { PlayerLoop.QuitRequested = true; }

        /// <summary>Folder that stands for the game's data folder; persistentDataPath is under it unless set.</summary>
        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-persistent");

        public static RuntimePlatform platform { get; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor { get; }
        public static bool isWebPlayer { get; }
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        /// <summary>
        /// Always reports LAN reachability, unlike Unity, which reflects the current network.
        /// </summary>
        public static NetworkReachability internetReachability { get; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool webSecurityEnabled => false;

        /// <summary>
        /// Only prints a line, as OpenURL and CaptureScreenshot do; Unity calls the page's script,
        /// opens a browser or writes an image.
        /// </summary>
        public static void ExternalCall(string functionName, params object[] args)
            => Console.WriteLine("ExternalCall " + functionName + "(" + string.Join(", ", Array.ConvertAll(args ?? new object[0], a => a == null ? "null" : a.ToString())) + ")");
        public static void ExternalEval(string script) => Console.WriteLine("ExternalEval " + script);
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
        public static void CaptureScreenshot(string filename) => Console.WriteLine("CaptureScreenshot " + filename);
        public static void CaptureScreenshot(string filename, int superSize) => CaptureScreenshot(filename);
    }
}

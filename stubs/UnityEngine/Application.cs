// Stand-in for the Unity engine: Application (scene loading, data path, URLs, page calls, quit, logging hook).
using System.IO;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// This stub always gives false, unlike Unity, which gives true when running in the Editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static int loadedLevel { get { return Engine.loadedLevel; } }
        public static string loadedLevelName { get { return Engine.loadedLevelName; } }
        /// <summary>
        /// This is settable here, unlike Unity, where it is read-only and reports the device's
        /// network.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(Engine.PersistentDataPath);
                return Engine.PersistentDataPath;
            }
        }

        // Completes at the end of the frame (see Engine.Step).
        public static AsyncOperation LoadLevelAsync(int index)
        {
            return Engine.RequestLoad(index);
        }

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            int index = Engine.SceneIndex(levelName);
            if (index >= 0)
                return Engine.RequestLoad(index);
            Debug.LogError("Scene '" + levelName + "' couldn't be loaded because it has not been added to the build settings.");
            return null;
        }

        /// <summary>
        /// No browser is opened, unlike Unity; the URL is only recorded and printed.
        /// </summary>
        public static void OpenURL(string url)
        {
            Engine.OpenedUrls.Add(url);
            Engine.Print("URL " + url);
        }

        // A call into the hosting web page: recorded and printed.
        public static void ExternalCall(string functionName, params object[] args)
        {
            string call = functionName + " " + string.Join(", ", args ?? new object[0]);
            Engine.ExternalCalls.Add(call);
            Engine.Print("EXTERNAL " + call);
        }

        public static void Quit()
        {
            if (Engine.QuitRequested)
                return;
            Engine.QuitRequested = true;
            Engine.Broadcast("OnApplicationPause", true);
            Engine.Broadcast("OnApplicationQuit", null);
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            backgroundLoadingPriority = ThreadPriority.BelowNormal;
            Cursor.lockState = CursorLockMode.None;
        }
    }
}

// Stand-in for UnityEngine.Application (Unity engine, absent here): paths, quit, URLs, reachability, platform, the log callback. Scene loading is in Core/Application.Scenes.cs.
namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static partial class Application
    {
        private static NetworkReachability reachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        // Raised for every logged line, on the thread that logged it (Debug raises it; the stand-in has no stack traces).
        public static event LogCallback logMessageReceivedThreaded;

        internal static void LogReceived(string condition, LogType type)
        {
            LogCallback handlers = logMessageReceivedThreaded;
            if (handlers != null) handlers(condition, "", type);
        }

        public static string persistentDataPath { get { return Engine.PersistentDataPath; } }

        // The app ships its Google (Android) store content, so the stand-in runs as an Android player.
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static bool isEditor { get { return false; } }

        public static bool isMobilePlatform { get { return true; } }

        public static NetworkReachability internetReachability { get { return reachability; } }

        // Stand-in only: the host/tests choose what internetReachability answers.
        public static void SetReachability(NetworkReachability value) { reachability = value; }

        public static void Quit() { Engine.QuitRequested = true; }

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL " + url);
            lock (Engine.OpenedURLs) Engine.OpenedURLs.Add(url);
        }

        internal static void ResetState()
        {
            reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            logMessageReceivedThreaded = null;
        }
    }
}

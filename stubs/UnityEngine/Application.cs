// Stand-in for Unity's UnityEngine.Application as the shipped Android player sees it: English
// system language, no network, persistentDataPath and streamingAssetsPath pointing at folders
// the host or a test chooses (UnityEngine.StandIn.Player).
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public enum SystemLanguage
    {
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Russian = 30,
        Spanish = 34,
        Unknown = 42
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public class Application
    {
        public static string persistentDataPath { get { return StandIn.Player.PersistentDataPath; } }

        public static string streamingAssetsPath { get { return StandIn.Player.StreamingAssetsPath; } }

        public static bool isPlaying { get { return true; } }

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

        /// <summary>There is no network here.</summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }

        /// <summary>No browser or store opens; the URL is logged.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }
    }
}

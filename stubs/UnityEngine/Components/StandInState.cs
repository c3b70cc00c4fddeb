// Part of the Unity stand-in, not of Unity: puts the static settings of the components and the
// outside SDKs' stand-ins back as a new player starts them, so each test starts afresh.
using UnityEngine.Purchasing;

namespace UnityEngine.StandIn
{
    internal static class StandInState
    {
        internal static void Reset()
        {
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            AudioListener.pause = false;
            Gizmos.color = Color.white;
            QualitySettings.shadowDistance = 0f;
            RenderSettings.skybox = null;
            Social.Active = null;
            GooglePlayGames.PlayGamesPlatform.instance = null;
            GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = false;
            FyberPlugin.Fyber.started = false;
            FyberPlugin.FyberCallback.Clear();
            FyberPlugin.TestAds.NextAdFinishes = false;
            TestStore.NextPurchasePaid = false;
            OneSignal.builder = null;
            OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.None;
        }
    }
}

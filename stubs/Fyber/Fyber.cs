// Stand-in for the Fyber ads SDK (FyberPlugin). Nothing is sent anywhere: a rewarded-video request
// answers that no ad is available, through FyberCallback as the SDK would. Only a test, through
// TestAds.NextAdFinishes, may make a request find an ad that then plays to its end. Callbacks are
// delivered at once.
using System;

namespace FyberPlugin
{
    public enum AdFormat
    {
        REWARDED_VIDEO
    }

    public enum AdStatus
    {
        OK,
        Error
    }

    public class Settings
    {
    }

    public class Fyber
    {
        internal static bool started;

        private Fyber()
        {
        }

        public static Fyber With(string appId)
        {
            return new Fyber();
        }

        public Fyber WithSecurityToken(string securityToken)
        {
            return this;
        }

        /// <summary>Records that the SDK was started; no server is contacted.</summary>
        public Settings Start()
        {
            started = true;
            return new Settings();
        }
    }

    public static class IntegrationAnalyzer
    {
        /// <summary>Nothing is shown.</summary>
        public static void ShowTestSuite()
        {
        }
    }

    public class Ad
    {
        private readonly bool withVirtualCurrency;

        internal Ad(AdFormat adFormat, bool withVirtualCurrency)
        {
            AdFormat = adFormat;
            this.withVirtualCurrency = withVirtualCurrency;
        }

        public AdFormat AdFormat { get; private set; }

        /// <summary>
        /// Plays the ad to its end at once: AdStarted, then AdFinished with "CLOSE_FINISHED". A
        /// virtual-currency request attached to the ad then fails, as there is no network.
        /// </summary>
        public void Start()
        {
            FyberCallback.OnAdStarted(this);
            FyberCallback.OnAdFinished(new AdResult(AdFormat, AdStatus.OK, "CLOSE_FINISHED"));
            if (withVirtualCurrency)
                FyberCallback.OnVirtualCurrencyError(new VirtualCurrencyErrorResponse("ERROR_NETWORK", "", "No network connection"));
        }
    }

    public class AdResult
    {
        internal AdResult(AdFormat adFormat, AdStatus status, string message)
        {
            AdFormat = adFormat;
            Status = status;
            Message = message;
        }

        public AdFormat AdFormat { get; private set; }
        public AdStatus Status { get; private set; }
        public string Message { get; private set; }
    }

    public class RequestError
    {
        internal RequestError(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }

    public class VirtualCurrencyResponse
    {
        public double DeltaOfCoins { get; private set; }
        public string LatestTransactionId { get; private set; }
        public string CurrencyId { get; private set; }
        public string CurrencyName { get; private set; }
        public bool DefaultCurrency { get; private set; }
    }

    public class VirtualCurrencyErrorResponse
    {
        internal VirtualCurrencyErrorResponse(string type, string code, string message)
        {
            Type = type;
            Code = code;
            Message = message;
        }

        public string Type { get; private set; }
        public string Code { get; private set; }
        public string Message { get; private set; }
    }

    public class VirtualCurrencyRequester
    {
        public static VirtualCurrencyRequester Create()
        {
            return new VirtualCurrencyRequester();
        }

        /// <summary>The SDK's own reward notice is never shown here, so the choice changes nothing.</summary>
        public VirtualCurrencyRequester NotifyUserOnReward(bool notifyUserOnReward)
        {
            return this;
        }
    }

    public class RewardedVideoRequester
    {
        private VirtualCurrencyRequester virtualCurrencyRequester;

        public static RewardedVideoRequester Create()
        {
            return new RewardedVideoRequester();
        }

        public RewardedVideoRequester WithVirtualCurrencyRequester(VirtualCurrencyRequester virtualCurrencyRequester)
        {
            this.virtualCurrencyRequester = virtualCurrencyRequester;
            return this;
        }

        /// <summary>
        /// Fails before Fyber.Start; otherwise no ad is available, unless a test has set
        /// TestAds.NextAdFinishes (used up by this request).
        /// </summary>
        public void Request()
        {
            if (!Fyber.started)
            {
                FyberCallback.OnRequestFail(new RequestError("The SDK is not started"));
                return;
            }
            bool fill = TestAds.NextAdFinishes;
            TestAds.NextAdFinishes = false;
            if (fill)
                FyberCallback.OnAdAvailable(new Ad(AdFormat.REWARDED_VIDEO, virtualCurrencyRequester != null));
            else
                FyberCallback.OnAdNotAvailable(AdFormat.REWARDED_VIDEO);
        }
    }

    public static class FyberCallback
    {
        public static event Action<Ad> AdAvailable;
        public static event Action<AdFormat> AdNotAvailable;
        public static event Action<RequestError> RequestFail;
        public static event Action<Ad> AdStarted;
        public static event Action<AdResult> AdFinished;
#pragma warning disable 67, 414 // never raised: with no network, no currency answer comes back
        public static event Action<VirtualCurrencyResponse> VirtualCurrencySuccess;
#pragma warning restore 67, 414
        public static event Action<VirtualCurrencyErrorResponse> VirtualCurrencyError;

        internal static void OnAdAvailable(Ad ad) { if (AdAvailable != null) AdAvailable(ad); }
        internal static void OnAdNotAvailable(AdFormat adFormat) { if (AdNotAvailable != null) AdNotAvailable(adFormat); }
        internal static void OnRequestFail(RequestError error) { if (RequestFail != null) RequestFail(error); }
        internal static void OnAdStarted(Ad ad) { if (AdStarted != null) AdStarted(ad); }
        internal static void OnAdFinished(AdResult result) { if (AdFinished != null) AdFinished(result); }
        internal static void OnVirtualCurrencyError(VirtualCurrencyErrorResponse response) { if (VirtualCurrencyError != null) VirtualCurrencyError(response); }

        /// <summary>Drops every handler (a new player starts with none).</summary>
        internal static void Clear()
        {
            AdAvailable = null;
            AdNotAvailable = null;
            RequestFail = null;
            AdStarted = null;
            AdFinished = null;
            VirtualCurrencySuccess = null;
            VirtualCurrencyError = null;
        }
    }

    /// <summary>
    /// Test-only switch (internal, visible to the Tests assembly only): when set, the next
    /// rewarded-video request finds an ad, and starting that ad plays it to its end. Nothing in the
    /// game or the host sets it.
    /// </summary>
    internal static class TestAds
    {
        internal static bool NextAdFinishes { get; set; }
    }
}

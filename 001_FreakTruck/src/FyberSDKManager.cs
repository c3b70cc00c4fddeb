/*
 * Singleton bridge to the Fyber SDK for rewarded videos. Current lazily loads the prefab from
 * Resources and keeps it across scenes, and Start marks the SDK ready after a fixed ten-second
 * wait. RequestFyberRewardedVideo stores the caller's callback and requests a video once the SDK
 * is ready. The SDK callbacks subscribed in OnEnable show the ad as soon as it is available and
 * pause the game while it plays. They report true only for an OK result with the message
 * CLOSE_FINISHED, and false when no ad is available, the request fails, or the video finishes any
 * other way. Only one request may be pending at a time.
 */
using System;
using System.Collections;
using FreakTruck;
using FyberPlugin;
using UnityEngine;

/// <summary>
/// For documentation and example please see http://unitysdk.fyber.com/Content/Documentation/index.html
/// </summary>
public class FyberSDKManager : MonoBehaviour
{
	/// <summary>
	/// Creation is tracked apart from current, so the prefab is loaded only once per run.
	/// </summary>
	private static bool             created;
	private static FyberSDKManager  current;

    private        bool             initiated;
    private        Ad               rewardedVideoAd;
    private        Action<bool>     currentVideoCallback;
    private        bool             hasVideoRequest;

    private readonly string                androidAppID             = "YOUR_ANDROID_APP_ID";
    private readonly string                iOSAppID                 = "YOUR_IOS_APP_ID";
    private readonly string                androidSecurityToken     = "YOUR_ANDROID_SECURITY_TOKEN";
    private readonly string                iOSSecurityToken         = "YOUR_IOS_SECURITY_TOKEN";

    private readonly VirtualCurrencyRequester virtualCurrencyRequester = VirtualCurrencyRequester.Create().NotifyUserOnReward(false);

    internal static FyberSDKManager Current {
        get {
			if (!created) {
				// Loads the prefab from Resources and keeps its object across scene loads; its
				// Start then begins SDK startup.
				current = Instantiate(Resources.Load<FyberSDKManager>("FreakTruck/FyberSDKManager"));
				DontDestroyOnLoad(current.gameObject);
				created = true;
			}
			return current;
		}
    }
   
    IEnumerator Start()
    {
        Fyber.With(androidAppID).WithSecurityToken(androidSecurityToken).Start();
        // Requests wait on initiated, which is set after this fixed delay no matter how SDK
        // startup went.
        yield return new WaitForSeconds(10f);

        initiated = true;
    }

    // Display the integration analyzer test suite to check the SDK integration status
    private void ShowBundlesActivity()
    {
        IntegrationAnalyzer.ShowTestSuite();
    }

    public void RequestFyberRewardedVideo(Action<bool> userReward) {
        // Only one request may be pending. A second call before OnAdAvailable, OnAdNotAvailable or
        // OnRequestFail clears the flag throws OperationCanceledException.
        if (hasVideoRequest)
            throw new OperationCanceledException();

        StartCoroutine(DoRequestFyberRewardedVideo(userReward));
    }

    IEnumerator DoRequestFyberRewardedVideo(Action<bool> userReward) {
        // The callback is stored before the wait and is never cleared after use, so later SDK
        // callbacks report to the most recent requester.
        currentVideoCallback = userReward;
        hasVideoRequest = true;
        while (!initiated)
            yield return null;

        // The currency requester was created with NotifyUserOnReward(false); the outcome arrives
        // through the FyberCallback events.
        RewardedVideoRequester.Create().WithVirtualCurrencyRequester(virtualCurrencyRequester).Request();
    }

#region Callbacks
    public void ShowVideo() {
        //Showing the rewarded video if there is an ad available
        if (rewardedVideoAd != null) {
            rewardedVideoAd.Start();
            // Cleared so the same ad is never started twice.
            rewardedVideoAd = null;
        }
    }

    void OnEnable()
    {
        // These events are static, so they are unsubscribed in OnDisable and a disabled manager
        // receives no callbacks.
        FyberCallback.AdAvailable += OnAdAvailable;
        FyberCallback.AdNotAvailable += OnAdNotAvailable;
        FyberCallback.RequestFail += OnRequestFail;
        FyberCallback.AdStarted += OnAdStarted;
        FyberCallback.AdFinished += OnAdFinished;
        FyberCallback.VirtualCurrencySuccess += OnCurrencyResponse;
        FyberCallback.VirtualCurrencyError += OnCurrencyErrorResponse;
    }

    void OnDisable()
    {
        FyberCallback.AdAvailable -= OnAdAvailable;
        FyberCallback.AdNotAvailable -= OnAdNotAvailable;
        FyberCallback.RequestFail -= OnRequestFail;
        FyberCallback.AdStarted -= OnAdStarted;
        FyberCallback.AdFinished -= OnAdFinished;
        FyberCallback.VirtualCurrencySuccess -= OnCurrencyResponse;
        FyberCallback.VirtualCurrencyError -= OnCurrencyErrorResponse;
    }

    void OnAdAvailable(Ad ad)
    {
        // An available rewarded video is shown immediately; other ad formats are ignored.
        if (ad.AdFormat == AdFormat.REWARDED_VIDEO) {
            hasVideoRequest = false;
            rewardedVideoAd = ad;
            ShowVideo();
        }
    }

    void OnAdNotAvailable(AdFormat adFormat)
    {
        if (adFormat == AdFormat.REWARDED_VIDEO) {
            hasVideoRequest = false;
            rewardedVideoAd = null;

            if (currentVideoCallback != null)
                currentVideoCallback(false);
        }
    }

    /// <summary>
    /// Reached for any request failure, not only rewarded videos, and answers the stored callback
    /// with false.
    /// </summary>
    void OnRequestFail(RequestError error)
    {
        hasVideoRequest = false;
        rewardedVideoAd = null;

        if (currentVideoCallback != null)
            currentVideoCallback(false);

        Debug.Log("OnRequestError: " + error.Description);
    }

    void OnAdStarted(Ad ad)
    {
        if (ad.AdFormat == AdFormat.REWARDED_VIDEO) {
            // The pause is keyed "fyber" and is lifted in OnAdFinished with the same key.
            GameManager.Current.SetApplicationPause(true, "fyber");
            rewardedVideoAd = null;
        }
    }

    void OnAdFinished(AdResult result)
    {
        if (result.AdFormat == AdFormat.REWARDED_VIDEO) {
            // Only an OK status with the CLOSE_FINISHED message counts as watched; any other
            // status or message passes false.
            if (result.Status == AdStatus.OK && result.Message == "CLOSE_FINISHED") {
                if (currentVideoCallback != null)
                    currentVideoCallback(true);
            } else {
                if (currentVideoCallback != null)
                    currentVideoCallback(false);
            }

            GameManager.Current.SetApplicationPause(false, "fyber");

            Debug.Log("Rewarded video closed with result: " + result.Status +
                        " and message: " + result.Message);
        }
    }

    /// <summary>
    /// This method is called when Fyber returns valid user currency information.
    /// </summary>
    public void OnCurrencyResponse(VirtualCurrencyResponse response)
    {
        // Only logs the response; no currency is credited here.
        Debug.Log("Delta of coins: " + response.DeltaOfCoins + ". Transaction ID: " + response.LatestTransactionId + ".\n" +
                    "Curreny ID: " + response.CurrencyId + ". Currency Name: " + response.CurrencyName + ". Is the default currency?: " + response.DefaultCurrency);
    }

    /// <summary>
    /// This method is called when Fyber returns an error as a response to a user currency request.
    /// </summary>
    public void OnCurrencyErrorResponse(VirtualCurrencyErrorResponse vcsError)
    {
        Debug.Log(string.Format("Delta of coins request failed.\nError Type: {0}\nError Code: {1}\nError Message: {2}", vcsError.Type, vcsError.Code, vcsError.Message));
    }
#endregion
}

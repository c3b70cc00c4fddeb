/*
 * Starts OneSignal push notifications on Start with an opened-notification handler that does
 * nothing, and shows notifications even while the app has focus.
 */
using UnityEngine;

public class PushNotsManager : MonoBehaviour {

	// Use this for initialization
	void Start () {
		OneSignal.StartInit ("YOUR_ONESIGNAL_APP_ID", null)
		    .HandleNotificationOpened (HandleNotificationOpened)
		    .EndInit ();
	    OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
	}
		
	static void HandleNotificationOpened(OSNotificationOpenedResult result) {
	}
}

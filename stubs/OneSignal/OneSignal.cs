// Stand-in for the OneSignal push SDK. StartInit/EndInit and the handlers are recorded; nothing is
// registered with any service and no notification ever arrives.
using UnityEngine;

public class OneSignal : MonoBehaviour
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public enum OSInFocusDisplayOption
    {
        None,
        Notification
    }

    /// <summary>The setup handed to EndInit; null until then.</summary>
    internal static UnityBuilder builder;

    public static OSInFocusDisplayOption inFocusDisplayType { get; set; }

    public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
    {
        return new UnityBuilder { appID = appID, googleProjectNumber = googleProjectNumber };
    }

    public class UnityBuilder
    {
        public string appID;
        public string googleProjectNumber;
        public NotificationOpened notificationOpenedDelegate;

        public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
        {
            notificationOpenedDelegate = inNotificationOpenedDelegate;
            return this;
        }

        public void EndInit()
        {
            builder = this;
        }
    }
}

public class OSNotificationOpenedResult
{
}

// Stand-in for the OneSignal Unity SDK (global namespace): StartInit(...).HandleNotificationOpened(...)
// .EndInit() and inFocusDisplayType are logged; the opened-notification handler is kept, but no
// notification ever arrives. The device has no OneSignal user id (nothing registers it).
using System.Collections.Generic;

public class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public enum OSInFocusDisplayOption
    {
        None,
        InAppAlert,
        Notification
    }

    public class UnityBuilder
    {
        internal string AppId;
        internal NotificationOpened OpenedHandler;

        public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
        {
            OpenedHandler = inNotificationOpenedDelegate;
            return this;
        }

        public void EndInit()
        {
            _notificationOpened = OpenedHandler;
            UnityEngine.Debug.Log("[OneSignal] EndInit (app " + AppId + ", opened handler " + (OpenedHandler != null ? "set" : "none") + ")");
        }
    }

    private static NotificationOpened _notificationOpened;
    private static OSInFocusDisplayOption _inFocusDisplayType = OSInFocusDisplayOption.InAppAlert;

    public static OSInFocusDisplayOption inFocusDisplayType
    {
        get => _inFocusDisplayType;
        set
        {
            _inFocusDisplayType = value;
            UnityEngine.Debug.Log("[OneSignal] inFocusDisplayType = " + value);
        }
    }

    public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
    {
        UnityEngine.Debug.Log("[OneSignal] StartInit " + appID);
        return new UnityBuilder { AppId = appID };
    }

    public static OSPermissionSubscriptionState GetPermissionSubscriptionState()
    {
        return new OSPermissionSubscriptionState { subscriptionStatus = new OSSubscriptionState() };
    }
}

public class OSNotificationOpenedResult
{
    public OSNotification notification;
}

public class OSNotification
{
    public OSNotificationPayload payload;
}

public class OSNotificationPayload
{
    public Dictionary<string, object> additionalData;
}

public class OSPermissionSubscriptionState
{
    public OSSubscriptionState subscriptionStatus;
}

public class OSSubscriptionState
{
    public string userId;
}

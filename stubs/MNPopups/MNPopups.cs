// Stand-in for the Mobile Native Popups plugin (global namespace: MNPopup, MNRateUsPopup, MNIOSNative,
// the native side of MNIOSAlert): Show logs the title, text and buttons of the dialog that would open.
// No native dialog exists here, so nothing is pressed by itself: the actions and listeners are kept
// and never called.
using System;
using System.Collections.Generic;
using System.Linq;

public class MNPopup
{
    private readonly string _title;
    private readonly string _message;
    private readonly List<KeyValuePair<string, Action>> _actions = new List<KeyValuePair<string, Action>>();
    private readonly List<Action> _dismissListeners = new List<Action>();

    public MNPopup(string title, string message)
    {
        _title = title;
        _message = message;
    }

    public void AddAction(string title, Action callback)
    {
        _actions.Add(new KeyValuePair<string, Action>(title, callback));
    }

    public void AddDismissListener(Action callback)
    {
        _dismissListeners.Add(callback);
    }

    public void Show()
    {
        UnityEngine.Debug.Log("[MNPopup] \"" + _title + "\": \"" + _message + "\" buttons [" + string.Join(", ", _actions.Select(a => a.Key)) + "]");
    }
}

public class MNRateUsPopup
{
    private readonly string _title;
    private readonly string _message;
    private readonly string _rateUs;
    private readonly string _remind;
    private readonly string _declined;
    private string _androidAppUrl;
    private readonly List<Action> _rateUsListeners = new List<Action>();
    private readonly List<Action> _remindListeners = new List<Action>();
    private readonly List<Action> _declineListeners = new List<Action>();
    private readonly List<Action> _dismissListeners = new List<Action>();

    public MNRateUsPopup(string title, string message, string rateUs, string remind, string declined)
    {
        _title = title;
        _message = message;
        _rateUs = rateUs;
        _remind = remind;
        _declined = declined;
    }

    public void SetAndroidAppUrl(string url)
    {
        _androidAppUrl = url;
    }

    public void AddRateUsListener(Action callback)
    {
        _rateUsListeners.Add(callback);
    }

    public void AddRemindListener(Action callback)
    {
        _remindListeners.Add(callback);
    }

    public void AddDeclineListener(Action callback)
    {
        _declineListeners.Add(callback);
    }

    public void AddDismissListener(Action callback)
    {
        _dismissListeners.Add(callback);
    }

    public void Show()
    {
        UnityEngine.Debug.Log("[MNRateUsPopup] \"" + _title + "\": \"" + _message + "\" buttons [" + _rateUs + ", " + _remind + ", "
                              + _declined + "] url " + _androidAppUrl);
    }
}

public static class MNIOSNative
{
    // actions: the button captions joined with "|".
    public static void showMessage(string title, string message, string actions)
    {
        UnityEngine.Debug.Log("[MNIOSNative] \"" + title + "\": \"" + message + "\" actions \"" + actions + "\"");
    }
}

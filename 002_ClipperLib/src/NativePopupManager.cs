/*
 * Shows native dialogs whose text comes from LocalizationManager. The enum overload resolves both
 * keys and passes localize false to the string overload, so the text is not looked up twice. Each
 * popup gets a localized Ok action and, if given, a dismiss listener. ShowRate builds a rate-us
 * dialog with an Android market link from GameConfig, and its four listeners only write log lines.
 */
using System;
using UnityEngine;
using Zenject;

public class NativePopupManager
{
    [Inject] private LocalizationManager _localizationManager;
    [Inject] private GameConfig _gameConfig;
    [Inject] private UserPrefsManager _userPrefsManager;

    public void ShowPopup(GameEnums.LocalizationKey title, GameEnums.LocalizationKey text, Action okCallback = null,
        Action dismissCallback = null)
    {
        ShowPopup(_localizationManager.GetValue(title), _localizationManager.GetValue(text), false, okCallback,
            dismissCallback);
    }

    public void ShowPopup(string title, string text, bool localize = true, Action okCallback = null,
        Action dismissCallback = null)
    {
        if (localize)
        {
            title = _localizationManager.GetValue(title);
            text = _localizationManager.GetValue(text);
        }

        // A no-op default lets the Ok action invoke okCallback with no null check.
        if (okCallback == null)
            okCallback = () => { };

        var popup = new MNPopup(title, text);
        popup.AddAction(_localizationManager.GetValue(GameEnums.LocalizationKey.Ok), () => { okCallback.Invoke(); });
        // A dismiss listener is registered only when a callback is supplied.
        if (dismissCallback != null)
            popup.AddDismissListener(() => { dismissCallback.Invoke(); });
        popup.Show();
    }

    public void ShowRate()
    {
        var popup = new MNRateUsPopup(
            _localizationManager.GetValue(GameEnums.LocalizationKey.rate_us_title),
            _localizationManager.GetValue(GameEnums.LocalizationKey.rate_us_message),
            _localizationManager.GetValue(GameEnums.LocalizationKey.rate_us_ok_button),
            _localizationManager.GetValue(GameEnums.LocalizationKey.rate_us_remind_button),
            _localizationManager.GetValue(GameEnums.LocalizationKey.rate_us_decline_button)
        );

        // The link is the market scheme prefix followed directly by AndroidUrlId.
        popup.SetAndroidAppUrl("market://details?id=" + _gameConfig.AndroidUrlId);

        popup.AddDeclineListener(() => { Debug.Log("rate us declined"); });
        popup.AddRemindListener(() => { Debug.Log("remind me later"); });
        popup.AddRateUsListener(() => { Debug.Log("rate us!!!"); });
        popup.AddDismissListener(() => { Debug.Log("rate us dialog dismissed :("); });
        popup.Show();
    }
}

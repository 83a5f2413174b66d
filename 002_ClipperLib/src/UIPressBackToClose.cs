/*
 * Back action that calls the method named by _closeMethod on the assigned panel through
 * SendMessage; with no panel it does nothing.
 */
using UnityEngine;

public class UIPressBackToClose : UIPressBackToAction {
    [SerializeField]
    private GameObject _panel;
    [SerializeField]
    private string _closeMethod = "Close";

    protected override void OnClick() {
        if (_panel != null) {
            _panel.SendMessage(_closeMethod);
        }
    }
}

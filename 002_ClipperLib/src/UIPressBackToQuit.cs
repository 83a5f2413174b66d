/*
 * Back action that quits the application.
 */
using UnityEngine;

public class UIPressBackToQuit : UIPressBackToAction {
    protected override void OnClick() {
        Application.Quit();
    }
}

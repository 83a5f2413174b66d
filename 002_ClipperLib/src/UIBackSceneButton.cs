/*
 * On a back press or click, returns to the previous scene through SceneLoader.
 */
using UnityEngine;
using Zenject;

public class UIBackSceneButton : UIPressBackToAction {

    [Inject]
    private SceneLoader _sceneLoader;

    protected override void OnClick() {
        _sceneLoader.BackToPreviousScene();
    }
}

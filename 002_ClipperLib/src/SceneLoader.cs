/*
 * Loads scenes asynchronously and keeps a static stack of previously active scene names for back
 * navigation. Loading by enum pushes the current scene unless it is Compose or already on top, and
 * BackToPreviousScene pops and loads the top entry. The LoadViewer overloads optionally play an ad
 * and show the splash screen. They then store the image key and open Compose, seeding the history
 * with Menu and Viewer when it is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

public class SceneLoader : MonoBehaviour
{
    [Inject] private GameConfig _gameConfig;
    [Inject] private UISplashScreen _splashScreen;
    [Inject] private RuntimeGameConfig _runtimeGameConfig;
    [Inject] private NativePopupManager _nativePopupManager;
    [Inject] private DatabaseManager _databaseManager;
    [InjectOptional] private AdsManager _adsManager;
    [InjectOptional] private UISharingMenu _sharingMenu;

    /// <summary>
    /// Static, so the history outlives this MonoBehaviour across scene loads.
    /// </summary>
    private static Stack<string> _scenes = new Stack<string>();

    public void LoadScene(GameEnums.Scenes scene)
    {
        // Scenes with no mapped name are ignored without loading anything.
        if (_gameConfig.Scenes.ContainsKey(scene))
        {
            var sceneName = _gameConfig.Scenes[scene];

            // Compose is never pushed, so going back from a scene opened from Compose skips it.
            // Example: Menu, then Compose, then another scene leaves the stack as [Menu], and back
            // returns to Menu.
            if (SceneManager.GetActiveScene().name != _gameConfig.Scenes[GameEnums.Scenes.Compose])
            {
                // Prevents the same scene from being pushed twice in a row.
                if (_scenes.Count == 0 || _scenes.Peek() != SceneManager.GetActiveScene().name)
                {
                    _scenes.Push(SceneManager.GetActiveScene().name);
                }
            }

            LoadScene(sceneName);
        }
    }

    public void BackToPreviousScene()
    {
        // The last entry is popped too: a first start's history holds only "Menu" once the
        // tutorial is left (Viewer and Menu name one scene).
        if (_scenes.Count > 0)
        {
            var scene = _scenes.Pop();
            LoadScene(scene);
        }
    }

    /// <summary>
    /// When ads is true, _adsManager must be bound even though its injection is optional. Unlike
    /// the other overload, this one does not hide the banner.
    /// </summary>
    public void LoadViewer(string imageKey, bool ads, RawImage image, Vector2 sizeDelta, Vector2 position)
    {
        if (ads)
        {
            _adsManager.PlayAd(() =>
            {
                if (_sharingMenu != null)
                {
                    _sharingMenu.Close(true);
                }
                _splashScreen.Show(image, sizeDelta, position, () => LoadViewerScene(imageKey));
            });
        }
        else
        {
            if (_sharingMenu != null)
            {
                _sharingMenu.Close(true);
            }
            _splashScreen.Show(image, sizeDelta, position, () => LoadViewerScene(imageKey));
        }
    }

    public void LoadViewer(string imageKey, bool ads)
    {
        if (_adsManager != null)
        {
            _adsManager.HideBanner();
        }
        _splashScreen.Show(false);
        if (ads)
        {
            _adsManager.PlayAd(() => LoadViewerScene(imageKey));
        }
        else
        {
            LoadViewerScene(imageKey);
        }
    }

    private void LoadViewerScene(string imageKey)
    {
        // The key goes into a static field before the scene changes, so it survives the load.
        RuntimeGameConfig.ImageItemKey = imageKey;
        LoadViewerWithImage();
    }

    private void LoadScene(string sceneName)
    {
        if (!string.IsNullOrEmpty(sceneName))
            StartCoroutine(LoadAsyncScene(sceneName));
    }

    private IEnumerator LoadAsyncScene(string scene)
    {
        if (scene == _gameConfig.Scenes[GameEnums.Scenes.Compose])
            _splashScreen.Show(false);
        var asyncLoad = SceneManager.LoadSceneAsync(scene);

        yield return new WaitUntil(() => asyncLoad.isDone);
    }

    private void LoadViewerWithImage()
    {
        // Example: with an empty history the stack becomes [Menu, Viewer] and Compose loads; back
        // then goes to Viewer, and back again to Menu.
        if (_scenes.Count == 0)
        {
            _scenes.Push(_gameConfig.Scenes[GameEnums.Scenes.Menu]);
            _scenes.Push(_gameConfig.Scenes[GameEnums.Scenes.Viewer]);
            // The string overload is used so the active scene is not pushed on top of the seeded
            // history.
            LoadScene(_gameConfig.Scenes[GameEnums.Scenes.Compose]);
        }
        else
        {
            LoadScene(GameEnums.Scenes.Compose);
        }
    }
}

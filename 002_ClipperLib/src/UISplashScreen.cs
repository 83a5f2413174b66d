/*
 * Runs a persistent full-screen loading overlay that switches between three screen layouts and
 * hides itself after scenes load. The first instance to run Initialize becomes the static
 * instance, survives scene loads, starts on the initialize layout and listens for the scene-loaded
 * signal. Whenever the object is deactivated, OnDisable moves it to the default layout. Show
 * blocks hiding until the next scene load, which then hides the overlay after one second unless
 * auto-hide was turned off. The image overload of Show moves a caller's image into the viewer
 * layout, animates it, and calls back once all four viewer tweens have stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public class UISplashScreen : MonoBehaviour, IInitializable, IDisposable {
    public const string PrefabName = "UISplashScreen";

    /// <summary>
    /// Set only by the first Initialize call and never cleared here.
    /// </summary>
    private static UISplashScreen _instance;

    [SerializeField] private Screen _defaultSplashScreen;
    [SerializeField] private Screen _initializeSplashScreen;
    [SerializeField] private ViewerScreen _viewerSplashScreen;

    [Inject] private MonoBehaviourManager _monoBehaviourManager;

    /// <summary>
    /// False from Show until the next scene load, so plain Hide calls do nothing in that window;
    /// Hide(true) ignores it.
    /// </summary>
    private bool _canHide = true;
    /// <summary>
    /// Read on scene load to decide whether the overlay hides itself after one second.
    /// </summary>
    private bool _autoHide = true;

    private Screen _currentSplashScreen;

    public static UISplashScreen Instance {
        get { return _instance; }
    }

    public void Initialize() {
        if (_instance == null) {
            _instance = this;
            DontDestroyOnLoad(this.gameObject);
            _currentSplashScreen = _initializeSplashScreen;
            _defaultSplashScreen.Transform.gameObject.SetActive(false);
            _viewerSplashScreen.Transform.gameObject.SetActive(false);
        }

        // A second instance has no current screen and is left alone; the first one is initialized
        // again in every scene.
        if (_instance == this) {
            _monoBehaviourManager.OnSceneLoadedSignal.AddListener(OnSceneLoaded);
            _currentSplashScreen.Transform.gameObject.SetActive(true);
        }
    }

    public void Dispose() {
    }

    /// <summary>
    /// _canHide starts true, so the object begins deactivated, and that runs OnDisable.
    /// </summary>
    void Awake() {
        Hide();
    }

    void OnDisable() {
        // After a hide, the initialize or viewer layout gives way to the default one, so the next
        // Show uses the default layout unless the image overload switches again.
        if(_currentSplashScreen != null && _currentSplashScreen != _defaultSplashScreen) {
            _currentSplashScreen.Transform.gameObject.SetActive(false);
            _currentSplashScreen = _defaultSplashScreen;
            _defaultSplashScreen.Transform.gameObject.SetActive(true);
        }
    }

    public void Show(bool autoHide = true) {
        // Does nothing while already shown, so repeated calls neither restart the tweens nor
        // change the auto-hide choice.
        if (!gameObject.activeSelf) {
            _canHide = false;
            _autoHide = autoHide;
            gameObject.SetActive(true);
            
            if(_currentSplashScreen != null) {
                foreach(var tween in _currentSplashScreen.Tweeners) {
                    tween.Reset();
                    tween.Play(true);
                }
            }
        }
    }

    /// <summary>
    /// The callback must be non-null, because callback.Invoke is bound to a delegate before the
    /// coroutine starts.
    /// </summary>
    public void Show(RawImage image, Vector2 sizeDelta, Vector2 position, Action callback) {
        if (!gameObject.activeSelf) {
            image.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            image.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
           
            // Takes the root canvas, the one whose transform has no parent, and converts the given
            // point from world space into its local space. First throws if the image has no such
            // ancestor.
            Canvas canvas = image.GetComponentsInParent<Canvas>().First(c => c.transform.parent == null);
            _viewerSplashScreen._rawImage.rectTransform.anchoredPosition = canvas.transform.InverseTransformPoint(position);
            
            // With worldPositionStays false, the image keeps its local values and then takes the
            // placeholder's anchored position and the given size.
            image.transform.SetParent(_viewerSplashScreen._rawImage.transform.parent, false);
            image.rectTransform.anchoredPosition = _viewerSplashScreen._rawImage.rectTransform.anchoredPosition;
            image.rectTransform.sizeDelta = sizeDelta;
            
            // The image's own tweeners take over the end values set on the placeholder's tweeners
            // before the placeholder object is destroyed.
            var positionTweenerData = _viewerSplashScreen._imagePositionTweener;
            _viewerSplashScreen._imagePositionTweener = image.GetComponent<UIRectTransformTweenPositition>();
            _viewerSplashScreen._imagePositionTweener.SetFinishValue(positionTweenerData.GetFinishValue());
            
            var scaleTweenerData = _viewerSplashScreen._imageScaleTweener;
            _viewerSplashScreen._imageScaleTweener = image.GetComponent<UIRectTransformTweenScale>();
            _viewerSplashScreen._imageScaleTweener.SetFinishValue(scaleTweenerData.GetFinishValue());
            
            Destroy(_viewerSplashScreen._rawImage.gameObject);
            _viewerSplashScreen._rawImage = image;
            
            _viewerSplashScreen._loadingPositionTweener.Reset();
         
            if (_currentSplashScreen != _viewerSplashScreen) {
                _currentSplashScreen.Transform.gameObject.SetActive(false);
                _currentSplashScreen = _viewerSplashScreen;
                _currentSplashScreen.Transform.gameObject.SetActive(true);
            }

            // Passing false means a scene load alone will not hide the viewer layout; an explicit
            // Hide call has to do it.
            Show(false);
            
            _viewerSplashScreen._imagePositionTweener.Reset();
            _viewerSplashScreen._imageScaleTweener.Reset();
            
            _viewerSplashScreen._imagePositionTweener.Play(true);
            _viewerSplashScreen._imageScaleTweener.Play(true);
            _viewerSplashScreen._loadingPositionTweener.Play(true);

            // Calls back once the image position, image scale, loading background and loading
            // tweens have all stopped.
            StartCoroutine(WaitingTweensCoroutine(callback.Invoke));
        }
    }

    public void Hide(bool force = false) {
        if (_canHide || force) {
            if (_currentSplashScreen != null) {
                foreach(var tween in _currentSplashScreen.Tweeners) {
                    tween.Stop(false);
                }
            }
            
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A coroutine cannot start on an inactive object, so the delay is skipped when the overlay is
    /// not active in the hierarchy.
    /// </summary>
    public void Hide(float delay) {
        if(gameObject.activeInHierarchy) {
            StartCoroutine(HideCoroutine(delay));
        } else {
            Hide();
        }
    }

    /// <summary>
    /// The callback runs after the tweens stop even when _canHide is false and the Hide call has no
    /// effect.
    /// </summary>
    public void Hide(Action callback) {
        if (_viewerSplashScreen.Transform.gameObject.activeSelf) {
            _viewerSplashScreen._loadingPositionTweener.Play(false);
        }
        
        // Coroutines need an active object, so an inactive overlay is hidden and calls back at once.
        if (!gameObject.activeInHierarchy) {
            Hide();
            callback();
            return;
        }

        StartCoroutine(WaitingTweensCoroutine(() => {
            Hide();
            callback();
        }));
    }

    private IEnumerator HideCoroutine(float delay) {
        yield return new WaitForSeconds(delay);
        Hide();
    }

    /// <summary>
    /// WaitUntil checks the condition each frame until none of the four viewer tweens reports
    /// Active.
    /// </summary>
    private IEnumerator WaitingTweensCoroutine(Action callback) {
        yield return new WaitUntil(() => {
            return !_viewerSplashScreen._imageScaleTweener.Active && 
                   !_viewerSplashScreen._imagePositionTweener.Active &&
                   !_viewerSplashScreen._loadingBackgroundTweener.Active &&
                   !_viewerSplashScreen._loadingPositionTweener.Active;
        });
        
        callback();
    }

    void OnApplicationQuit() {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Subscribed in Initialize. It re-enables hiding and, unless the last Show passed autoHide
    /// false, hides after one second.
    /// </summary>
    void OnSceneLoaded() {
        _canHide = true;
        if(_autoHide) {
            Hide(1);
        }
    }
    
    
    [Serializable]
    public class Screen {
        /// <summary>
        /// Root object that is switched on and off to change the visible layout.
        /// </summary>
        [SerializeField] public Transform Transform;

        /// <summary>
        /// Tweens restarted by Show and stopped by Hide for whichever layout is current.
        /// </summary>
        [SerializeField] public List<UIRectTransformTweenRotate> Tweeners;
    }
    
    [Serializable]
    public class ViewerScreen : Screen {
        [SerializeField] public RawImage _rawImage;
        [SerializeField] public UIRectTransformTweenPositition _imagePositionTweener;
        [SerializeField] public UIRectTransformTweenScale _imageScaleTweener;
        [SerializeField] public UICanvasAlphaTween _loadingPositionTweener;
        [SerializeField] public UIImageColorTween _loadingBackgroundTweener;
    }
}

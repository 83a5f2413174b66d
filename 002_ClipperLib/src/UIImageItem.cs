/*
 * A list cell for one image that loads its screenshot bytes and, on click, opens the viewer or a
 * premium banner. For images the user has started, a click zooms the cell in as a selected preview
 * instead. The first instance to run Awake is kept in the static _instance, and the private
 * properties read every injected service through it, so all items use that instance's bindings.
 * Items talk to the list and to each other through signals: selecting one makes every other item
 * zoom out and hold back its enable signal until the sharing zoom-out finishes. Once started, each
 * item fires its enable signal so the list can append the next page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UIImageItem : UIImageLoadingItem<ImageModel> {
    [SerializeField]
    private Button _button;
    [SerializeField]
    private GameObject _premiumImage;
    [SerializeField]
    private UIRectTransformTweenScale _imageScaleTweener;
    [SerializeField]
    private UICanvasAlphaTween _premiumTweener;
    [SerializeField]
    private Text _idText;

    [Inject]
    private SceneLoader sceneLoader;
    [Inject]
    private RuntimeGameConfig runtimeGameConfig;
    [Inject]
    private IAPManager iapManager;
    [Inject]
    private UIPremiumImageBanner premiumImageBanner;
    [Inject]
    private OnUIImageEnableSignal imageEnableSignal;
    [Inject]
    private OnSharingZoomoutSignal onSharingZoomoutSignal;
    [Inject]
    private OnUIImageItemSelectSignal onUIImageItemSelectSignal;
    [Inject]
    private ContinueColoringImageSignal onContinueColoringImageSignal;
    [Inject]
    private OnUIImageLoadImageSignal onUIImageLoadImageSignal;
    [Inject]
    private OnSharingZoomoutFinishedSignal onSharingZoomoutFinishedSignal;

    /// <summary>
    /// Holder of the injected services for all items; the first item to run Awake sets it, and
    /// nothing here clears it.
    /// </summary>
    protected static UIImageItem _instance;
    private bool _userScreenshot;
    private bool _selected;
    private bool _otherItemSelected;

    private SceneLoader _sceneLoader {
        get {
            return _instance.sceneLoader;
        }
    }

    private RuntimeGameConfig _runtimeGameConfig {
        get {
            return _instance.runtimeGameConfig;
        }
    }

    private IAPManager _iapManager {
        get {
            return _instance.iapManager;
        }
    }

    private UIPremiumImageBanner _premiumImageBanner {
        get {
            return _instance.premiumImageBanner;
        }
    }

    private OnUIImageEnableSignal _imageEnableSignal {
        get {
            return _instance.imageEnableSignal;
        }
    }

    private OnSharingZoomoutSignal _onSharingZoomoutSignal {
        get {
            return _instance.onSharingZoomoutSignal;
        }
    }

    private OnUIImageItemSelectSignal _onUIImageItemSelectSignal {
        get {
            return _instance.onUIImageItemSelectSignal;
        }
    }

    private ContinueColoringImageSignal _onContinueColoringImageSignal {
        get {
            return _instance.onContinueColoringImageSignal;
        }
    }

    private OnUIImageLoadImageSignal _onUIImageLoadImageSignal {
        get {
            return _instance.onUIImageLoadImageSignal;
        }
    }

    private OnSharingZoomoutFinishedSignal _onSharingZoomoutFinishedSignal {
        get {
            return _instance.onSharingZoomoutFinishedSignal;
        }
    }

    public RectTransform GetImageRectTransform {
        get {
            return _image.rectTransform;
        }
    }

    protected override void Awake() {
        base.Awake();
        // Only items after the first get the click listener, hide the premium badge and show the
        // id text in debug builds; the first item becomes the service holder instead.
        if (_instance == null) {
            _instance = this;
        } else {
            _premiumImage.SetActive(false);
            _button.onClick.AddListener(OnClick);
            _idText.gameObject.SetActive(DebugModeManager.isDebugBuild);
        }
    }

    private IEnumerator Start() {
        // The premium badge shows only while the image is premium and the user has no
        // subscription.
        if (_imageItem.Value.Premium && !_iapManager.HasSubscription()) {
            _premiumImage.SetActive(true);
        }
        yield return null;
        var canvas = GetComponentInParent<CanvasScaler>();
        var scaledSize = canvas.GetComponent<RectTransform>().rect.width;
        RectTransform rect = GetComponent<RectTransform>();
        // The zoom target is the canvas width minus this item's width, times 0.98: a 1080-wide
        // canvas and a 300-wide item give (1080 - 300) * 0.98 = 764.4 on both axes.
        scaledSize -= rect.rect.width;
        scaledSize *= 0.98f;
        _imageScaleTweener.SetFinishValue(new Vector2(scaledSize, scaledSize));

        // While another item is selected, the enable signal is held back;
        // OnSharingZoomoutFinished, or a select signal for this item, releases it.
        yield return new WaitUntil(() => { return !_otherItemSelected; });

        if (!string.IsNullOrEmpty(_imageItem.Key)) {
            _imageEnableSignal.Fire(_imageItem.Key);
        }
    }

    /// <summary>
    /// Subscribes to the list and sharing signals; OnDestroy unsubscribes them for any item given a
    /// key, an empty one too.
    /// </summary>
    public override void SetItem(KeyValuePair<string, ImageModel> imageItem) {
        _onUIImageListEndDragSignal.Listen(OnUIImageListEndDrag);
        _onUIImageListStartDragSignal.Listen(OnUIImageListStartDrag);
        _onSharingZoomoutSignal.Listen(OnSharingZoomout);
        _onContinueColoringImageSignal.Listen(OnContinueColoringImage);
        _onUIImageItemSelectSignal.Listen(OnUIImageItemSelect);
        _onSharingZoomoutFinishedSignal.Listen(OnSharingZoomoutFinished);

        _imageItem = imageItem;
        // The id label is filled only when the model has an image path.
        if (_imageItem.Value != null && !string.IsNullOrEmpty(_imageItem.Value.Image)) {
           _idText.text = _imageItem.Key;
        }
    }

    protected override void SetImage(byte[] bytes) {
        // _userScreenshot comes from the load callback and picks the user-screenshot format and
        // resolution over the default ones.
        if (_userScreenshot) {
            SetImage(bytes, _gameConfig.ScreenshotsImageFormat, _gameConfig.UserScreenshotsResolution);
        } else {
            SetImage(bytes, _gameConfig.ScreenshotsDefaultImageFormat, _gameConfig.ScreenshotsResolution);
        }
    }

    protected override void LoadImage() {
        // Loads at most once at a time: skipped while a load is in flight, when there is no image
        // path, or when a texture is already shown.
        if (!_loadingTexture && _imageItem.Value != null && !string.IsNullOrEmpty(_imageItem.Value.Image) && _image.texture == null) {
            if (textureBytes == null || textureBytes.Length == 0) {
                _loadingTexture = true;
                // The second argument tells the file manager whether the user has progress on this
                // key; the callback clears the loading flag and keeps the bytes and the user flag
                // for SetImage.
                _fileManager.LoadScreenshotFile(_imageItem.Value.Image, _runtimeGameConfig.ProgressImages.Images != null && _runtimeGameConfig.ProgressImages.Images.ContainsKey(_imageItem.Key), (bytes, user) => {
                    _loadingTexture = false;
                    _userScreenshot = user;
                    textureBytes = bytes;
                });
            } else if (!_draging) {
                // With bytes already held but no texture, the end-drag handler runs for this list
                // type, unless a drag is in progress.
                OnUIImageListEndDrag(_listType);
            }
        }
    }

    private void OnClick() {
        // Images with progress zoom in as a preview on the first click; further clicks while
        // selected do nothing.
        if (_runtimeGameConfig.ProgressImages.Images != null && _runtimeGameConfig.ProgressImages.Images.ContainsKey(_imageItem.Key)) {
            if (!_selected) {
                AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
                RuntimeGameConfig.ImageItemKey = _imageItem.Key;
                _selected = true;
                // Stores the key globally and fires the select signal with the texture and the
                // completed flag; UIImageList answers by opening the sharing menu, and other items
                // zoom out.
                _onUIImageItemSelectSignal.Fire(this,_image.texture, _runtimeGameConfig.ProgressImages.Images[_imageItem.Key].Completed);
                _imageScaleTweener.Play(true);
                if (_imageItem.Value.Premium) {
                    _premiumTweener.Play(true);
                }
            }
        } else {
            // Images without progress save the list's scroll position first, which
            // UIImageList.Initialize restores later.
            GetComponentInParent<UIImageList>().SaveLoadPosition();
            AudioManager.Instance.PlayOneShot(GameEnums.Sounds.ButtonOpen);

            // Free images, or any image with a subscription, open the viewer, passing the shown
            // texture with its size and position when there is one. A premium image without a
            // subscription opens the banner instead, and the banner's callback opens the viewer.
            if (!_imageItem.Value.Premium || _iapManager.HasSubscription()) {
                if (_image.texture != null) {
                    _sceneLoader.LoadViewer(_imageItem.Key, !_iapManager.HasSubscription(), _image, _image.rectTransform.rect.size, _image.transform.position);
                } else {
                    _sceneLoader.LoadViewer(_imageItem.Key, !_iapManager.HasSubscription());
                }
                
            } else if (!_iapManager.HasSubscription()) {
                if (_image.texture != null) {
                    _premiumImageBanner.OpenBanner(_imageItem.Key, _image.texture, () => {
                        _sceneLoader.LoadViewer(_imageItem.Key, false);
                    });
                } else {
                    _premiumImageBanner.OpenBanner(_imageItem.Key, _imageItem.Value, () => {
                        _sceneLoader.LoadViewer(_imageItem.Key, false);
                    });
                }
            }
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        if (_imageItem.Key != null) {
            _onSharingZoomoutSignal.Unlisten(OnSharingZoomout);
            _onContinueColoringImageSignal.Unlisten(OnContinueColoringImage);
            _onUIImageItemSelectSignal.Unlisten(OnUIImageItemSelect);
            _onSharingZoomoutFinishedSignal.Unlisten(OnSharingZoomoutFinished);
        }
    }

    protected override void StopLoadingTween() {
        base.StopLoadingTween();
        // A texture that finishes loading while this item is selected and active is passed on
        // through the load-image signal.
        if (gameObject.activeSelf && _image.texture != null && _selected) {
            _onUIImageLoadImageSignal.Fire(_image.texture);
        }
    }

    protected virtual void OnUIImageItemSelect(UIImageItem item, Texture texture, bool completed) {
        // Selecting another item zooms this one out and holds back its pending enable signal in
        // Start.
        if (item != this) {
            _otherItemSelected = true;
            OnZoomOut();
        } else {
            _otherItemSelected = false;
        }
    }

    protected virtual void OnSharingZoomout() {
        OnZoomOut();
    }

    protected virtual void OnSharingZoomoutFinished() {
        _otherItemSelected = false;
    }

    protected virtual void OnZoomOut() {
        // The zoom and premium tweens reverse only if this item was selected.
        if (_selected) {
            if (_imageItem.Value.Premium) {
                _premiumTweener.Play(false);
            }
            _imageScaleTweener.Play(false);
            _selected = false;
        }
    }

    protected virtual void OnContinueColoringImage(bool isContinue) {
        if (_selected) {
            // Continue or restart is stored globally before the viewer opens; the second
            // LoadViewer argument is true only without a subscription, and only when the image is
            // free or being continued.
            RuntimeGameConfig.ImageColoringMode = isContinue ? GameEnums.ImageColoringMode.Continue : GameEnums.ImageColoringMode.Restart;
            if (_image.texture != null) {
                _sceneLoader.LoadViewer(_imageItem.Key, (!_imageItem.Value.Premium || isContinue) && !_iapManager.HasSubscription(), _image, _image.rectTransform.rect.size, _image.transform.position);
            } else {
                _sceneLoader.LoadViewer(_imageItem.Key,  (!_imageItem.Value.Premium || isContinue) && !_iapManager.HasSubscription());
            }
        }
        // Selection is cleared on every continue-or-restart signal, whether or not this item was
        // selected.
        _selected = false;
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UnityEngine.UI.Extensions;

public class UISharingMenu : MonoBehaviour, IInitializable, IDisposable
{
    [SerializeField] private ScrollSnapBase _scrollSnap;
    [SerializeField] private Text _titleText;
    [SerializeField] private Button _continueButton;
    [SerializeField] private Button _continueMiniButton;
    [SerializeField] private Button _restartButton;
    [SerializeField] private Button _restartColoredButton;
    [SerializeField] private Button _goToGalleryButton;
    [SerializeField] private Button _closeTutorialButton;
    [SerializeField] private Button _nextButton;
    [SerializeField] private Button _nextMiniButton;
    [SerializeField] private RectTransform _gridRect;
    [SerializeField] private RectTransform _gridContent;
    [SerializeField] private MaskableGraphic _blockImage;
    [SerializeField] private ScrollSnapBase _restartConfirmScrollSnap;
    [SerializeField] private Button _restartConfirmYesButton;
    [SerializeField] private Button _restartConfirmNoButton;

    [Header("Image panel")]
    [SerializeField] private Button _closeButton;
    [SerializeField] private GameObject _premiumImage;
    [SerializeField] private UICanvasAlphaTween[] _canvasTweeners;
    [SerializeField] private RectTransform _watermarkElement;
    [SerializeField] private Button _deleteWatermark;

    [Header("SharingButtons")]
    [SerializeField] private SharingButton _fbShareButton;
    [SerializeField] private SharingButton _nativeShareButton;
    [SerializeField] private SharingButton _saveImageButton;
    [SerializeField] private SharingButton _videoShareButton;
    [SerializeField] private UIRectTransformTweenRotate _videoSharingRotateTweener;
    [SerializeField] private UIRectTransformTweenScale _videoSharingScaleTweener;

    [Header("Done window")]
    [SerializeField] private ScrollSnapBase _okScrollSnap;
    [SerializeField] private UIImageFillAmountTween _okCheckImageTweener;

    [Header("Premium tweeners")]
    [SerializeField] private List<UIImageColorTween> _premiumColorTweeners;
    
    [Inject] private GameConfig _gameConfig;
    [Inject] private RuntimeGameConfig _runtimeGameConfig;
    [Inject] private CoroutineManager _coroutineManager;
    [Inject] private FileManager _fileManager;

    [Inject(Optional = true)] private ViewerCameraManager _pithZoom;
    [Inject(Optional = true)] private ScreenshotCamera _screenshotCamera;
    [Inject(Optional = true)] private ScreenCaptureManager _screenCaptureManager;
    [Inject(Optional = true)] private TutorialManager _tutorialManager;
    [Inject] private IAPManager _iapManager;
    [Inject] private LocalizationManager _localizationManager;
    
    [Inject] private ContinueColoringImageSignal _continueColoringImageSignal;
    [Inject(Optional = true)] private SaveDataSignal _saveDataSignal;
    [Inject(Optional = true)] private EndViewerSignal _endViewerSignal;
    [Inject(Optional = true)] private CameraZoomSignal _cameraZoomSignal;
    
    [Inject(Optional = true)] private ShowSharingMenuSignal _showSharingMenuSignal;
    [Inject(Optional = true)] private ShowSharingMenuWithImageSignal _showSharingMenuWithImageSignal;
    [Inject] private OnSharingZoominFinishedSignal _onSharingZoominFinishedSignal;
    [Inject] private OnSharingZoomoutFinishedSignal _onSharingZoomoutFinishedSignal;
    [Inject] private OnSharingZoominSignal _onSharingZoominSignal;
    [Inject] private OnSharingZoomoutSignal _onSharingZoomoutSignal;
    
    [Inject] protected SuperBlurFast _blur;
    [Inject] private UIPaidBanner _banner;
    [Inject] private AdsManager _adsManager;
    [Inject] private BackButtonManager _backButtonManager;
    [Inject] private SceneLoader _sceneLoader;
    [Inject] private UserPrefsManager _userPrefsManager;
    [Inject] private NativePopupManager _nativePopupManager;
    [Inject] private UIPremiumImageBanner _premiumImageBanner;
    [Inject(Optional = true)] private OnUIImageLoadImageSignal _onUIImageLoadImageSignal;
    [Inject(Optional = true)] private ColoringReplayPlaySignal _coloringReplayPlaySignal;
    [Inject(Optional = true)] private ColoringReplayStopSignal _coloringReplayStopSignal;
    [Inject(Optional = true)] private ColoringReplayFinishSignal _coloringReplayFinishSignal;

    [Inject(Optional = true)] private VideoRecorder _videoRecorder;
    [Inject(Optional = true)] private CameraManager _cameraManager;
    
    public bool HasClose => _scrollSnap.CurrentPage == 0;

    protected object _backObject = new object();

    private bool _hasClose;
    
    private Texture2D _texture;
    private Color32[] _watermarkPixels;
    private Color32[] _targetPixels;
    
    private Status _currentStatus;
    private bool _overwrite;

    private string _nextImageId;
    private string _nextCategoryId;
    private GameEnums.ImageListMode _nextViewMode;
    private bool _addedWatermark;
    private int watermarkWidth;
    private int watermarkHeight;

    private GameObject _imageObject;

    private void Awake()
    {
        _closeButton.onClick.AddListener(() =>
        {
            AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UiButton);
            _backButtonManager.OnClick(_backObject);
        });

        _continueButton.onClick.AddListener(OnContinueClick);
        _continueMiniButton.onClick.AddListener(OnContinueClick);

        _restartButton.onClick.AddListener(OnRestartClick);
        _restartColoredButton.onClick.AddListener(OnRestartAdvClick);

        _goToGalleryButton.onClick.AddListener(OnGoToGalleryClick);
        _closeTutorialButton.onClick.AddListener(OnCloseTutorialClick);

        _nextButton.onClick.AddListener(OnNextImageClick);
        _nextMiniButton.onClick.AddListener(OnNextImageClick);

        _fbShareButton.Button.onClick.AddListener(OnFacebookImageSharingClick);
        _fbShareButton.Active = true;
        
        _nativeShareButton.Button.onClick.AddListener(OnNativeImageSharingClick);
        _nativeShareButton.Active = true;
        
        _saveImageButton.Button.onClick.AddListener(OnSaveImageClick);
        _saveImageButton.Active = true;
        
        _deleteWatermark.onClick.AddListener(OnDeleteWatermarkClick);

        _restartConfirmYesButton.onClick.AddListener(OnRestartAdvConfirmClick);
        _restartConfirmNoButton.onClick.AddListener(()=>OnRestartAdvNonConfirmClick(true));

        if (_coloringReplayPlaySignal != null)
        {
            _videoShareButton.Button.gameObject.SetActive(true);
            _videoShareButton.Button.onClick.AddListener(OnVideoShareButtonClick);
            _videoShareButton.Active = true;
        }
        else
        {
            _videoShareButton.Button.gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        LayoutRebuilder.MarkLayoutForRebuild(_gridContent);
    }

    public void Initialize()
    {
        if (_showSharingMenuSignal != null)
        {
            _showSharingMenuSignal.Listen(Open);
        }

        if (_showSharingMenuWithImageSignal != null)
        {
            _showSharingMenuWithImageSignal.Listen(Open);
        }

        _onSharingZoominFinishedSignal.Listen(OnPreviewZoomingFinish);
        _onSharingZoomoutFinishedSignal.Listen(OnPreviewZoomoutFinish);

        if (_onUIImageLoadImageSignal != null)
        {
            _onUIImageLoadImageSignal.Listen(OnUIImageLoadImage);
        }

        if (_tutorialManager != null)
        {
            if (TutorialManager.Activate)
            {
                SetButtonStatus(_goToGalleryButton, false);
                SetButtonStatus(_restartButton, false);
                SetButtonStatus(_closeTutorialButton, true);
            }
            else
            {
                SetButtonStatus(_goToGalleryButton, true);
                SetButtonStatus(_restartButton, true);
                SetButtonStatus(_closeTutorialButton, false);
            }
        }
                
        if (_coloringReplayFinishSignal != null)
        {
            _coloringReplayFinishSignal.Listen(OnColoringReplayFinish);
        }

        InitializeFB();
    }

    private void InitializeFB()
    {

    }

    public void Dispose()
    {
        if (_showSharingMenuSignal != null)
        {
            _showSharingMenuSignal.Unlisten(Open);
        }

        if (_showSharingMenuWithImageSignal != null)
        {
            _showSharingMenuWithImageSignal.Unlisten(Open);
        }

        _onSharingZoominFinishedSignal.Unlisten(OnPreviewZoomingFinish);
        _onSharingZoomoutFinishedSignal.Unlisten(OnPreviewZoomoutFinish);
        if (_onUIImageLoadImageSignal != null)
        {
            _onUIImageLoadImageSignal.Unlisten(OnUIImageLoadImage);
        }

        if (_coloringReplayFinishSignal != null)
        {
            _coloringReplayFinishSignal.Unlisten(OnColoringReplayFinish);
        }
    }
    
    private byte[] GetPngBytes()
    {
        var bytes = GetPngTexture().EncodeToPNG();
        if (!_overwrite)
        {
            DeleteWatermark();
        }
        return bytes;
    }

    private Texture2D GetPngTexture()
    {
        if (_texture != null)
        {
            if (!_overwrite || !_addedWatermark)
            {
                if (_gameConfig.Watermark != null && !_iapManager.HasSubscription())
                {
                    _addedWatermark = true;
                    AddWatermark(_texture, _gameConfig.Watermark, _gameConfig.WatermarkSpace);
                }
            }
        }

        return _texture;
    }

    private void OnUIImageLoadImage(Texture texture)
    {
        if (_texture == null)
        {
            SetTexture(texture, false);
            _fbShareButton.StopTweener();
            _nativeShareButton.StopTweener();
            _saveImageButton.StopTweener();
        }
    }

    private void Open(Status status)
    {
        AnalyticsManager.LogSharingOpened(RuntimeGameConfig.ImageItemKey);

        _hasClose = true;
        _onSharingZoominSignal.Fire();

        CreateScreenCapture();

        SetStatus(status);
        _coroutineManager.StartCoroutine(OpenCoroutine());
    }

    private void Open(Status status, Texture2D texture, GameObject imageObject)
    {
        AnalyticsManager.LogImageOpened(RuntimeGameConfig.ImageItemKey);
        _imageObject = imageObject;
        _hasClose = true;
        _onSharingZoominSignal.Fire();

        if (texture != null)
        {
            SetTexture(texture, false);
        }
        else
        {
            _texture = null;
        }

        SetStatus(status);
        _coroutineManager.StartCoroutine(OpenCoroutine());

        if (texture == null)
        {
            _fbShareButton.PlayTween();
            _nativeShareButton.PlayTween();
            _saveImageButton.PlayTween();
        }
    }

    private IEnumerator OpenCoroutine()
    {
        yield return null;
        if (_runtimeGameConfig.Images.Images.ContainsKey(RuntimeGameConfig.ImageItemKey))
        {
            SetPremiumImage(_runtimeGameConfig.Images.Images[RuntimeGameConfig.ImageItemKey].Premium);
        }
        else
        {
            SetPremiumImage();
        }
        
        _blur.ActivateOnlyRaw();
        _backButtonManager.AddAction(OnCloseClick, _backObject, 1);

        yield return null;
        _scrollSnap.ChangePage(0);
    }

    public void Close(bool removeAction = false)
    {
        if (!HasClose) return;
        CancelVideoRecord(()=>OnClose(removeAction));
    }

    private void OnClose(bool removeAction = false)
    {
        _addedWatermark = false;
        _hasClose = false;
        foreach (var tweener in _canvasTweeners)
        {
            tweener.Stop(true);
        }
        
        _scrollSnap.ChangePage(1);

        _blur.DeactivateOnlyRaw();
        _onSharingZoomoutSignal.Fire();
        _targetPixels = null;

        if (removeAction)
        {
            _backButtonManager.RemoveAction(_backObject);
        }
    }

    private void SetPremiumImage(bool premium = false)
    {
        if (_iapManager.HasSubscription())
        {
            premium = false;
        }
        
        _premiumImage.SetActive(premium);
        if (premium)
        {
            foreach (var tween in _premiumColorTweeners)
            {
                tween.OnTween(1);
            }
        }
    }

    private void OnPreviewZoomingFinish()
    {
        if (_hasClose)
        {
            var offset = Mathf.Lerp(320f, -60f, Screen.width / (float)Screen.height);
            if (TutorialManager.Activate || _iapManager.HasSubscription())
            {
                offset -= (DisplayInfo.Check34Screen() ? 15f : 40f);
            }

            _watermarkElement.anchoredPosition = new Vector2(0, offset);

            foreach (var tweener in _canvasTweeners)
            {
                tweener.Play(true, _coroutineManager);
            }

            if (InternetManager.CheckInternetConnection() && !TutorialManager.Activate)
            {
                if (_showSharingMenuSignal != null && _runtimeGameConfig.CompletedImages != null && _runtimeGameConfig.CompletedImages.Count > 2 &&
                    !_userPrefsManager.GetBoolean(GameEnums.UserPrefsKeys.RateShow, false))
                {
                    _userPrefsManager.SetBoolean(GameEnums.UserPrefsKeys.RateShow, true, true);
                    _nativePopupManager.ShowRate();
                }
            }
            if (_videoShareButton.Active)
            {
                _videoSharingRotateTweener.Play(true, _coroutineManager);
                _videoSharingScaleTweener.Play(true, _coroutineManager);
            }
        }
    }

    private void OnPreviewZoomoutFinish()
    {
        _videoSharingRotateTweener.Stop(true);
        _videoSharingScaleTweener.Stop(true);
    }
    
    private void CreateScreenCapture()
    {
        if (_texture != null)
        {
            Destroy(_texture);
        }

        _cameraZoomSignal.Fire(1f);
        var tempTexture = _screenCaptureManager.OnScreenCaptureFromCamera(_gameConfig.UserScreenshotsResolution,
            _screenshotCamera.Camera);
        
        _cameraZoomSignal.Fire(_pithZoom.ZoomCoef);
        tempTexture.Apply();
        SetTexture(tempTexture);
    }

    private void SetTexture(Texture texture, bool overwrite = true)
    {
        SetTexture((Texture2D)texture, overwrite);
    }
    
    private void SetTexture(Texture2D texture, bool overwrite = true)
    {
        if (_gameConfig.Watermark != null && !_iapManager.HasSubscription())
        {
            _watermarkElement.gameObject.SetActive(true);
        }
        else
        {
            _watermarkElement.gameObject.SetActive(false);
        }
        _texture = texture;
        _overwrite = overwrite;
    }

    private void AddWatermark(Texture2D target, Texture2D watermark, Vector2 space)
    {
        if (_watermarkPixels == null)
        {
            var factor = Mathf.RoundToInt(watermark.width / (float) target.width);
            _watermarkPixels = watermark.GetPixels32(factor);
            
            watermarkWidth = watermark.width;
            watermarkHeight = watermark.height;
            
            // Mip level factor holds the watermark halved factor times.
            if (factor > 0)
            {
                watermarkWidth >>= factor;
                watermarkHeight >>= factor;
            }
        }
        
        _targetPixels = target.GetPixels32();
        var pixels = target.GetPixels32();
        
        // start drawing y coordinate
        var watermarkY = watermarkHeight - 1;
        var y = (int) ((target.height - 1) / 2.8f);

        while (watermarkY >= 0)
        {
            var watermarkX = watermarkWidth - 1;
            var x = (target.width / 2) + (watermarkWidth / 2);

            while (watermarkX >= 0)
            {
                var index = (y * target.width) + x;
                var pixelIndex = (watermarkY * watermarkWidth) + watermarkX;

                if (index < pixels.Length && index >= 0 && pixelIndex < _watermarkPixels.Length && pixelIndex >= 0)
                {
                    Color originPixel = pixels[index];
                    Color currentPixel = _watermarkPixels[pixelIndex];
                    
                    Color color = Color.Lerp(originPixel, currentPixel, currentPixel.a/1f);
                    pixels[y*target.width+x] = color;
                }
                
                watermarkX -= 1;
                x -= 1;
            }
            
            watermarkY -= 1;
            y -= 1;
        }
        
        target.SetPixels32(pixels);
    }

    private void DeleteWatermark()
    {
        if (_targetPixels != null && _targetPixels.Length > 0)
        {
            _texture.SetPixels32(_targetPixels);
        }        
    }
    
    private void OnDeleteWatermarkClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UiButton);
        ShowBanner();
    }
    
    private void SetTitleText()
    {
        switch (_currentStatus)
        {
            case Status.AlreadyStarted:
                _titleText.text = _localizationManager.GetValue(GameEnums.LocalizationKey.SharingCancel);
                break;
            
            case Status.FinishColoring:
                _titleText.text = _localizationManager.GetValue(GameEnums.LocalizationKey.SharingSucceed);
                break;
            
            case Status.CompleteImage:
                _titleText.text = _localizationManager.GetValue(GameEnums.LocalizationKey.SharingCompleteImage);
                break;
            
            case Status.ShareImage:
                _titleText.text = _localizationManager.GetValue(GameEnums.LocalizationKey.SharingResult);
                break;
        }
    }

    private void SetStatus(Status status)
    {
        _nextImageId = string.Empty;
        _currentStatus = status;
        
        switch (status)
        {
            
            case Status.AlreadyStarted:
                if (!DisplayInfo.Check34Screen())
                {
                    SetButtonStatus(_nextButton, false);
                    SetButtonStatus(_nextMiniButton, false);
                    SetButtonStatus(_restartConfirmScrollSnap.transform.parent, false);
                    SetButtonStatus(_restartButton, true);
                    SetButtonStatus(_continueButton, true);
                }
                else
                {
                    SetButtonStatus(_continueButton, false);
                    SetButtonStatus(_restartButton, false);
                    SetButtonStatus(_nextButton, false);
                    SetButtonStatus(_goToGalleryButton, false);
                
                    SetButtonStatus(_continueMiniButton, true);
                    SetButtonStatus(_nextMiniButton, CheckNextImage());
                    SetButtonStatus(_restartColoredButton, true);
                    EnableRestartScrollSnap();
                }
                break;
            
            case Status.FinishColoring:
                SetButtonStatus(_continueButton, false);
                SetButtonStatus(_restartButton, false);
                SetButtonStatus(_continueMiniButton, false);
                SetButtonStatus(_restartColoredButton, !TutorialManager.Activate);
                SetButtonStatus(_goToGalleryButton, !TutorialManager.Activate);
                EnableRestartScrollSnap();
                if (CheckNextImage())
                {
                    if (!DisplayInfo.Check34Screen())
                    {
                        SetButtonStatus(_nextButton, true);
                        SetButtonStatus(_nextMiniButton, false);
                    }
                    else
                    {
                        SetButtonStatus(_nextButton, false);
                        SetButtonStatus(_nextMiniButton, true);
                    }
                }
                else
                {
                    SetButtonStatus(_nextButton, false);
                    SetButtonStatus(_nextMiniButton, false);
                }
                break;
            
            case Status.CompleteImage:
                if (!DisplayInfo.Check34Screen())
                {
                    SetButtonStatus(_continueButton, false);
                    SetButtonStatus(_nextMiniButton, false);
                    SetButtonStatus(_restartConfirmScrollSnap.transform.parent, false);
                    SetButtonStatus(_restartButton, true);
                    SetButtonStatus(_nextButton, CheckNextImage());
                }
                else
                {
                    SetButtonStatus(_continueButton, false);
                    SetButtonStatus(_nextButton, false);
                    SetButtonStatus(_restartButton, false);
                    SetButtonStatus(_continueMiniButton, false);
                    SetButtonStatus(_goToGalleryButton, true);
                    SetButtonStatus(_restartColoredButton, true);
                    EnableRestartScrollSnap();
                    SetButtonStatus(_nextMiniButton, CheckNextImage());
                }
                break;
            
            case Status.ShareImage:
                SetButtonStatus(_restartButton, false);
                SetButtonStatus(_nextButton, false);
                SetButtonStatus(_nextMiniButton, false);
                SetButtonStatus(_restartConfirmScrollSnap.transform.parent, false);
                SetButtonStatus(_continueButton, true);
                break;
        }
        
        SetTitleText();
        LayoutRebuilder.MarkLayoutForRebuild(_gridRect);
        _fbShareButton.Button.interactable = CanFbShare();
    }

    private void EnableRestartScrollSnap()
    {
        SetButtonStatus(_restartConfirmScrollSnap.transform.parent, true);
        _coroutineManager.StartCoroutine(RebuildRestartScrollSnap());
    }
    
    private IEnumerator RebuildRestartScrollSnap()
    {
        yield return null;
        LayoutRebuilder.MarkLayoutForRebuild(_restartConfirmScrollSnap.GetComponent<RectTransform>());
    }

    private void SetButtonStatus(Button button, bool status)
    {
        SetButtonStatus(button.gameObject, status);
    }
    private void SetButtonStatus(Transform button, bool status)
    {
        SetButtonStatus(button.gameObject, status);
    }

    private void SetButtonStatus(GameObject button, bool status)
    {
        button.SetActive(status);
    }
    
    private bool CheckNextImage()
    {
        var hasPremium = false;

        // CheckNextCategorySubCategory
        List<string> items = null;
        Dictionary<string, CategoryModel> categories = null;
        _nextCategoryId = RuntimeGameConfig.CategoryItemKey;
        _nextViewMode = RuntimeGameConfig.ViewMode;
        var currentImageId = RuntimeGameConfig.ImageItemKey;
        var currentTimestamp = (long)System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;

        if (RuntimeGameConfig.ViewMode == GameEnums.ImageListMode.Tutorial) 
        { 
            hasPremium = !_iapManager.HasSubscription();
        }
        
        var category = _runtimeGameConfig.Categories.Categories.FirstOrDefault(c =>
            c.Value.Items.Contains(RuntimeGameConfig.ImageItemKey) && (_runtimeGameConfig.ProgressImages.Images == null || 
                                                                       c.Value.Items.Any(i => !_runtimeGameConfig.ProgressImages.Images.ContainsKey(i) && _runtimeGameConfig.Images.Images.ContainsKey(i))));

        if (category.Value != null)
        {
            categories = _runtimeGameConfig.Categories.Categories;
            _nextViewMode = GameEnums.ImageListMode.Categories;
        }
        else
        {
            category = _runtimeGameConfig.Collections.Collections.FirstOrDefault(c =>
                c.Value.Items.Contains(RuntimeGameConfig.ImageItemKey) && (_runtimeGameConfig.ProgressImages.Images == null ||
                                                                           c.Value.Items.Any(i => !_runtimeGameConfig.ProgressImages.Images.ContainsKey(i) && _runtimeGameConfig.Images.Images.ContainsKey(i))));
            if (category.Value != null)
            {
                categories = _runtimeGameConfig.Collections.Collections;
                _nextViewMode = GameEnums.ImageListMode.Collections;
            }
            else
            {
                category = _runtimeGameConfig.Categories.Categories.FirstOrDefault(c =>
                    c.Value.Items != null && c.Value.Items.Count > 0 && (_runtimeGameConfig.ProgressImages.Images == null ||
                                                                         c.Value.Items.Any(i => !_runtimeGameConfig.ProgressImages.Images.ContainsKey(i) && _runtimeGameConfig.Images.Images.ContainsKey(i))));
                if (category.Value != null)
                {
                    categories = _runtimeGameConfig.Categories.Categories;
                    currentImageId = category.Value.Items.FirstOrDefault();
                    _nextViewMode = GameEnums.ImageListMode.Categories;
                } 
                else
                {
                    category = _runtimeGameConfig.Collections.Collections.FirstOrDefault(c =>
                        c.Value.Items != null && c.Value.Items.Count > 0 && (_runtimeGameConfig.ProgressImages.Images == null ||
                                                                             c.Value.Items.Any(i => !_runtimeGameConfig.ProgressImages.Images.ContainsKey(i) && _runtimeGameConfig.Images.Images.ContainsKey(i))));
                    if (category.Value != null)
                    {
                        categories = _runtimeGameConfig.Collections.Collections;
                        currentImageId = category.Value.Items.FirstOrDefault();
                        _nextViewMode = GameEnums.ImageListMode.Collections;
                    }
                }
            }
        }

        if (category.Value != null)
        {
            items = category.Value.Items;
            _nextCategoryId = category.Key;
        }
        
        //Find next image in this category
        if (items != null)
        {
            items.Sort();
            items.Reverse();

            var currentCategoryIndex = categories.IndexOf(_nextCategoryId);
            var fromFirstCategory = currentCategoryIndex == 0;

            if (items != null)
            {
                var currentImageIndex = items.IndexOf(currentImageId);
                var fromFirstImage = currentImageIndex == 0;

                while (true)
                {
                    if (_runtimeGameConfig.ProgressImages.Images != null)
                    {
                        string currentItem;
                        while (true)
                        {
                            currentImageIndex++;
                            if (currentImageIndex >= items.Count)
                            {
                                if (fromFirstImage)
                                {
                                    currentCategoryIndex++;
                                    if (currentCategoryIndex >= categories.Count)
                                    {
                                        if (fromFirstCategory)
                                        {
                                            return false;
                                        }

                                        currentCategoryIndex = 0;
                                        fromFirstCategory = true;
                                        currentImageIndex = -1;
                                        fromFirstImage = true;
                                        var firstCategory = categories.ElementAt(currentCategoryIndex);
                                        if (firstCategory.Value != null)
                                        {
                                            _nextCategoryId = firstCategory.Key;
                                            items = firstCategory.Value.Items;
                                            items.Sort();
                                            items.Reverse();
                                        }
                                        else
                                        {
                                            return false;
                                        }

                                        continue;
                                    }

                                    currentImageIndex = -1;
                                    fromFirstImage = true;
                                    var followingCategory = categories.ElementAt(currentCategoryIndex);
                                    if (followingCategory.Value != null)
                                    {
                                        _nextCategoryId = followingCategory.Key;
                                        items = followingCategory.Value.Items;
                                        items.Sort();
                                        items.Reverse();
                                    }
                                    else
                                    {
                                        return false;
                                    }

                                    continue;
                                }

                                currentImageIndex = 0;
                                fromFirstImage = true;
                            }

                            currentItem = items[currentImageIndex];

                            if (currentImageIndex < items.Count &&
                                !_runtimeGameConfig.ProgressImages.Images.ContainsKey(currentItem) &&
                                _runtimeGameConfig.Images.GetImage(currentItem) != null)
                            {
                                if (!hasPremium || !_runtimeGameConfig.Images.GetImage(currentItem).Premium)
                                {
                                    if (_runtimeGameConfig.Images.GetImage(currentItem).Timestamp <= currentTimestamp)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (currentImageIndex < items.Count)
                    {
                        _nextImageId = items[currentImageIndex];
                        return true;
                    }
                }
            }
        }

        return false;
    }
    
    private void OnCloseClick()
    {
        switch (_currentStatus)
        {
            case Status.FinishColoring:
                if (_tutorialManager != null && TutorialManager.Activate)
                {
                    OnCloseTutorialClick();
                }
                else
                {
                    _hasClose = false;
                    Close();
                }
                break;
            
            case Status.CompleteImage:
                _hasClose = false;
                Close();
                break;
            
            case Status.ShareImage:
                Close();
                break;
            
            case Status.AlreadyStarted:
                if (_tutorialManager != null)
                {
                    OnContinueClick();
                }
                else
                {
                    _hasClose = false;
                    Close();
                }
                break;
        }
    }
    
    private void OnContinueClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UiButton);

        if (_currentStatus == Status.AlreadyStarted)
        {
            _continueColoringImageSignal.Fire(true);
        }

        if (_tutorialManager != null)
        {
            Close(true);
        }
    }
    
    private void OnRestartAdvClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UiButton);
        _restartConfirmScrollSnap.ChangePage(0);
        _okScrollSnap.ChangePage(0);
        _backButtonManager.AddAction(()=>OnRestartAdvNonConfirmClick(), _backObject, 1);
    }

    private void OnRestartAdvConfirmClick()
    {
        OnRestartAdvNonConfirmClick(true);
        
        if (_saveDataSignal != null)
        {
            CancelVideoRecord(SaveAndRestart);
        }
        else
        {
            OnRestartClick();
        }
    }

    private void SaveAndRestart()
    {
        _saveDataSignal.Fire(OnRestartClick);
    }
    
    private void OnRestartAdvNonConfirmClick(bool removeAction = false)
    {
        _restartConfirmScrollSnap.ChangePage(1);
        _okScrollSnap.ChangePage(1);
        if (removeAction)
        {
            _backButtonManager.RemoveAction(_backObject);
        }
        else
        {
            AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UiButton);
        }
    }

    private void OnRestartClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UiButton);
        if (_iapManager.HasSubscription() || !_runtimeGameConfig.Images.GetImage(RuntimeGameConfig.ImageItemKey).Premium)
        {
            _hasClose = false;
            _continueColoringImageSignal.Fire(false);
            
            if (_tutorialManager != null)
            {
                Close(true);
            }

            AnalyticsManager.LogRestart(RuntimeGameConfig.ImageItemKey);
            return;
        }
        
        _adsManager.HideBanner();
        _blockImage.enabled = true;
        
        _premiumImageBanner.OpenBanner(RuntimeGameConfig.ImageItemKey, _runtimeGameConfig.Images.GetImage(RuntimeGameConfig.ImageItemKey), () =>
        {
            _continueColoringImageSignal.Fire(false);
            
            if (_tutorialManager != null)
            {
                Close(true);
            }

            _blockImage.enabled = false;
            
            AnalyticsManager.LogRestart(RuntimeGameConfig.ImageItemKey);
        }, () =>
        {
            if (_tutorialManager != null && !TutorialManager.Activate && !_iapManager.HasSubscription())
            {
                _adsManager.ShowBanner();
            }

            _blockImage.enabled = false;
        });
    }

    private void ShowBanner()
    {
        _adsManager.HideBanner();
        _blockImage.enabled = true;
        _closeButton.gameObject.SetActive(false);

        _banner.OpenBanner(result =>
        {
            if (result)
            {
                if (_hasClose && _watermarkElement.gameObject.activeSelf)
                {
                    _watermarkElement.gameObject.SetActive(false);
                }
            }
            else
            {
                if (_tutorialManager != null && !TutorialManager.Activate && !_iapManager.HasSubscription())
                {
                    _adsManager.ShowBanner();
                }
            }

            _blockImage.enabled = false;
            _closeButton.gameObject.SetActive(true);
        });
    }

    private void OnNextImageClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UiButton);
        RuntimeGameConfig.ListPosition = Vector3.zero;
        CancelVideoRecord(LoadNextImage);
    }

    private void LoadNextImage()
    {
        
        if (_saveDataSignal != null)
        {
            _saveDataSignal.Fire(()=>LoadNextImage(_nextImageId, _nextCategoryId, _nextViewMode));
        }
        else
        {
            LoadNextImage(_nextImageId, _nextCategoryId, _nextViewMode);
        }
    }

    private void LoadNextImage(string nextImageId, string nextCategoryId, GameEnums.ImageListMode nextViewMode)
    {
        RuntimeGameConfig.CategoryItemKey = nextCategoryId;
        RuntimeGameConfig.ViewMode = nextViewMode;

        var loadImage = _runtimeGameConfig.Images.GetImage(nextImageId);
        if (loadImage.Premium && !_iapManager.HasSubscription())
        {
            _premiumImageBanner.OpenBanner(nextImageId, loadImage, () =>
            {
                _sceneLoader.LoadViewer(nextImageId, false);
            }, null);
        }
        else
        {
            _sceneLoader.LoadViewer(nextImageId, !_iapManager.HasSubscription() && _runtimeGameConfig.ProgressImages.Images != null && _runtimeGameConfig.ProgressImages.Images.Count>2);
        }
    }
    
    private void OnCloseTutorialClick()
    {
        if (_runtimeGameConfig.Images.Images == null ||
            _runtimeGameConfig.Images.Images.Count == 1)
        {
            if (InternetManager.CheckInternetConnection())
            {
                _sceneLoader.LoadScene(GameEnums.Scenes.Menu);
            }
            else
            {
                _nativePopupManager.ShowPopup(GameEnums.LocalizationKey.NoInternet,
                    GameEnums.LocalizationKey.NoInternet_Message, null, null);
            }
        }
        else
        {
            OnGoToGalleryClick();
        }
    }

    private void OnGoToGalleryClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UiButton);
        if (_saveDataSignal != null && _endViewerSignal!=null)
        {
            CancelVideoRecord(OnGoToGallery);
        }
        else
        {
            Close(true);
        }
    }
    
    private void OnGoToGallery()
    {
        _saveDataSignal.Fire(_endViewerSignal.Fire);
    }

    private void SaveImage(byte[] bytes, Action<string> callback = null)
    {
        _fileManager.SaveScreenshot(RuntimeGameConfig.ImageItemKey + ".png", ref bytes, callback);
    }

    private void CheckWritePermission(Action<Action> callback, Action finishCallback)
    {
        var permission = NativeGallery.CheckPermission();
        switch (permission)
        {
            case NativeGallery.Permission.Denied:
                DebugManager.Log(NativeGallery.Permission.Denied);
                finishCallback.Invoke();
                return;
            case NativeGallery.Permission.ShouldAsk:
            {
                if (NativeGallery.RequestPermission() != NativeGallery.Permission.Granted)
                {
                    DebugManager.Log(NativeGallery.Permission.Denied);
                    finishCallback.Invoke();
                    return;
                }

                break;
            }
        }

        callback.Invoke(finishCallback);
    }

    private void OnSaveImageClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UiButton);
        if (_saveImageButton.Active)
        {
            AnalyticsManager.LogSharingSaveClick(RuntimeGameConfig.ImageItemKey);
            _saveImageButton.PlayTween();

            CheckWritePermission(
                SaveToGallery,
                () =>
                {
                    _saveImageButton.Tweener.Stop(true);
                    _saveImageButton.Tweener.gameObject.SetActive(false);
                    _saveImageButton.Image.enabled = true;
                });
        }
    }
    
    private void SaveToGallery(Action callback)
    {
        _hasClose = false;

        var bytes = GetPngBytes();

        NativeGallery.SaveImageToGallery(bytes, Application.productName, RuntimeGameConfig.ImageItemKey + ".png");

        _coroutineManager.StartCoroutine(ShowOkPage());

        AnalyticsManager.LogSharing(RuntimeGameConfig.ImageItemKey, "gallery");
        AnalyticsManager.LogSharingSaveComplete(RuntimeGameConfig.ImageItemKey);
        callback.Invoke();
    }

    private IEnumerator ShowOkPage()
    {
        var page = _okScrollSnap.CurrentPage;
        yield return null;
        yield return null;
        _okScrollSnap.ChangePage(2);
        yield return new WaitForSeconds(0.8f);
        _okCheckImageTweener.Play(true, _coroutineManager);
        yield return new WaitForSeconds(1f);
        if (_okScrollSnap.CurrentPage == 2)
        {
            _okScrollSnap.ChangePage(page);
        }
        _okCheckImageTweener.Stop(true);
    }

    private void OnNativeImageSharingClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UiButton);
        if (_nativeShareButton.Active)
        {
            _nativeShareButton.PlayTween();

            var bytes = GetPngBytes();
            SaveImage(bytes, (fullPath =>
            {
                if (!string.IsNullOrEmpty(fullPath))
                {
                    var title = _localizationManager.GetValue(GameEnums.LocalizationKey.ShareImageTitle);
                    var link = fullPath;
                    var subject = _localizationManager.GetValue(GameEnums.LocalizationKey.ShareImageContent);
                    NativeShare.Share(title, link, null, subject, "image/png", true, "Select sharing app");
                }

                AnalyticsManager.LogSharing(RuntimeGameConfig.ImageItemKey, "native");
                _nativeShareButton.StopTweener();
            }));
        }
    }

    private void OnFacebookImageSharingClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UiButton);
        if (_fbShareButton.Active)
        {
            _fbShareButton.PlayTween();
            ShareImageFb(
                _localizationManager.GetValue(GameEnums.LocalizationKey.ShareImageTitle),
                string.Empty,
                GetPngBytes());
            _fbShareButton.StopTweener();
        }
    }

    private void ShareImageFb(string text, string subject, byte[] bytes)
    {
#if UNITY_EDITOR
        Debug.Log($"ShareImage fb");
#elif UNITY_ANDROID
        var cls = new AndroidJavaClass("com.myfb.myfb");
        cls.CallStatic("ShareImage", bytes);
#endif
        
        AnalyticsManager.LogSharing(RuntimeGameConfig.ImageItemKey, "imageFB");
    }

    private void ShareVideoFb(string filePath, string text, string subject, byte[] bytes)
    {
#if UNITY_EDITOR
        Debug.Log($"ShareVideo Fb");
#endif
        
        AnalyticsManager.LogSharing(RuntimeGameConfig.ImageItemKey, "videoFB");
    }

    private bool CanFbShare()
    {
#if UNITY_EDITOR
        return true;
#elif UNITY_ANDROID
        var cls = new AndroidJavaClass("com.myfb.myfb");
        return cls.CallStatic<bool>("CanSharePhoto");
#else
        return false;
#endif
    }

    #region Video Share

    private bool _currentVideoRecord;

    private bool currentVideoRecord
    {
        get { return _currentVideoRecord; }
        set
        {
            _currentVideoRecord = value;
            if (value)
            {
                _fbShareButton.Hide();
                _saveImageButton.Hide();
                _nativeShareButton.Hide();
                _videoShareButton.PlayTween();
                _watermarkElement.gameObject.SetActive(false);
            }
            else
            {
                _fbShareButton.Show();
                _saveImageButton.Show();
                _nativeShareButton.Show();
                _videoShareButton.StopTweener();
                _watermarkElement.gameObject.SetActive(!_iapManager.HasSubscription());
            }
        }
    }
    
    private void OnVideoShareButtonClick()
    {
        if (!currentVideoRecord)
        {
            AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UiButton);
            _videoSharingRotateTweener.Stop(true);
            _videoSharingScaleTweener.Stop(true);
            currentVideoRecord = true;
            _videoRecorder.StartRecording((_gameConfig.UserScreenshotsResolution), !_iapManager.HasSubscription(), ()=>
            {
                _coloringReplayPlaySignal.Fire();
            });
        }
    }

    private void StopVideoShare(Action callback)
    {
        currentVideoRecord = false;
        _coloringReplayStopSignal.Fire();
        _videoRecorder.StopRecording(_ => { callback.Invoke(); });
    }

    private void CancelVideoRecord(Action callback)
    {
        if (_currentVideoRecord)
        {
            StopVideoShare(callback);
        }
        else
        {
            callback.Invoke();
        }
    }

    private void OnColoringReplayFinish()
    {
        currentVideoRecord = false;
        _videoRecorder.StopRecording(path =>
        {
            var title = _localizationManager.GetValue(GameEnums.LocalizationKey.ShareImageTitle);
            var link = path;
            var subject = _localizationManager.GetValue(GameEnums.LocalizationKey.ShareImageContent);
            NativeShare.Share(title, link, null, subject, "video/mp4", true, "Select sharing app");
            AnalyticsManager.LogSharing(RuntimeGameConfig.ImageItemKey, "video");
        });
    }

    #endregion
    
    [Serializable]
    public class SharingButton
    {
        public Button Button;
        public Image BackgroundImage;
        public Image Image;
        public UIRectTransformTweenRotate Tweener;
        private bool _isActive;

        public bool Active
        {
            get { return Button.gameObject.activeSelf && _isActive; }
            set
            {
                _isActive = value;
                Image.enabled = value;
                if (value)
                {
                    Tweener.gameObject.SetActive(false);
                }
            }
        }

        public void PlayTween()
        {
            Image.enabled = false;
            Tweener.gameObject.SetActive(true);
            Tweener.Play(true, null);
        }

        public void StopTweener()
        {
            Tweener.Stop(true);
            Tweener.gameObject.SetActive(false);
            Image.enabled = true;
        }

        public void Show()
        {
            _isActive = true;
            var color = BackgroundImage.color;
            color.a = 1f;
            BackgroundImage.color = color;
        }

        public void Hide()
        {
            _isActive = false;
            var color = BackgroundImage.color;
            color.a = 0.3f;
            BackgroundImage.color = color;
        }
    }

    public enum Status : byte
    {
        AlreadyStarted = 1,
        FinishColoring = 2,
        CompleteImage = 3,
        ShareImage = 4,
        PremiumImage = 5,
    }
}

/*
 * Builds the image list screen for the mode stored in the static RuntimeGameConfig.ViewMode and
 * CategoryItemKey, which list items and see-all buttons set just before loading this scene.
 * Initialize wires both back buttons to one back action, sets the title, starts loading the icon,
 * fills the image list and logs the view. It then links the header and icon tweens to the first
 * list item, and the advanced back button to the first and third items. Last, it hides the splash
 * screen.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public class UIImagesMenu : MonoBehaviour, IInitializable
{
    [SerializeField]
    private Text _titleText = null;

    [SerializeField]
    private UITweenLinker _topTweener = null;

    [SerializeField]
    private ScrollRect _scrollRect = null;

    [SerializeField]
    private Button _backButton = null;

    [SerializeField]
    private UIAdvancedBackButton _advancedBackButton = null;

    [SerializeField]
    private RawImage _iconImage = null;

    [SerializeField]
    private UITweenLinker _iconTweenLinker = null;

    [SerializeField]
    private UIImageColorTween _iconTweener = null;

    [Inject]
    private UIImageList _imageList = null;

    [Inject]
    private RuntimeGameConfig _runtimeGameConfig = null;

    [Inject]
    private GameConfig _gameConfig = null;

    [Inject]
    private FileManager _fileManager = null;

    [Inject]
    private LocalizationManager _localizationManager = null;

    [Inject]
    private UISplashScreen _splashScreen = null;

    [Inject]
    private BackButtonManager _backButtonManager = null;

    [Inject]
    private SceneLoader _sceneLoader = null;

    /// <summary>
    /// Identity token under which this screen's back action is registered and later triggered.
    /// </summary>
    protected object _backObject = new object();

    public void Initialize()
    {
        // Registering the action first lets both buttons below trigger it through the manager by
        // passing _backObject.
        _backButtonManager.AddAction(_sceneLoader.BackToPreviousScene, _backObject, 1);

        _backButton.onClick.AddListener(()=>
            {
                AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UI_Click2);
                _backButtonManager.OnClick(_backObject);
            });

        _advancedBackButton.onClick.AddListener(()=>
            {
                AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UI_Click2);
                _backButtonManager.OnClick(_backObject);
            });

        // ViewMode must be one of the four handled modes; any other value leaves the title, icon
        // and list untouched.
        switch(RuntimeGameConfig.ViewMode)
        {
            case GameEnums.ImageListMode.Categories:
                _titleText.text = _localizationManager.GetValue(_runtimeGameConfig.Categories.GetItem(RuntimeGameConfig.CategoryItemKey).Localization);

                // The icon arrives asynchronously, and a null texture leaves both the icon image
                // and its tween untouched.
                _fileManager.LoadCategoryTexture(
                    _runtimeGameConfig.Categories.GetItem(RuntimeGameConfig.CategoryItemKey).Icon,
                    _gameConfig.CategoryIconSize,
                    _gameConfig.CategoryIconFormat,
                    texture =>
                    {
                        if(texture != null)
                        {
                            _iconImage.texture = texture;

                            _iconTweener.Play(true);
                        }
                    });
                
                // Item keys are sorted by numeric value, largest first, so keys "9" and "10" give
                // 10 then 9, where string order would put 9 first; every key must parse as a long.
                _imageList.Initialize(
                    _runtimeGameConfig.Categories.GetItem(RuntimeGameConfig.CategoryItemKey).Items
                        .OrderByDescending(long.Parse));
                
                AnalyticsManager.LogShowCategory(RuntimeGameConfig.CategoryItemKey);

                break;
            case GameEnums.ImageListMode.Collections:
                _titleText.text = _localizationManager.GetValue(_runtimeGameConfig.Collections.GetItem(RuntimeGameConfig.CategoryItemKey).Localization);

                _fileManager.LoadCollectionTexture(
                    _runtimeGameConfig.Collections.GetItem(RuntimeGameConfig.CategoryItemKey).Icon,
                    _gameConfig.CollectionIconSize,
                    _gameConfig.CollectionIconFormat,
                    texture =>
                    {
                        if(texture != null)
                        {
                            _iconImage.texture = texture;

                            _iconTweener.Play(true);
                        }
                    });
                
                // Uses the same descending numeric order as categories, so each collection key
                // must also parse as a long.
                _imageList.Initialize(
                    _runtimeGameConfig.Collections.GetItem(RuntimeGameConfig.CategoryItemKey).Items
                        .OrderByDescending(long.Parse));
                
                AnalyticsManager.LogShowCollection(RuntimeGameConfig.CategoryItemKey);

                break;
            case GameEnums.ImageListMode.WorkHistory:
                _titleText.text = _localizationManager.GetValue(GameEnums.LocalizationKey.MAIN_MYWORKS);
                
                // Without saved progress the list is never initialized, but the title and the
                // analytics log still run.
                if(_runtimeGameConfig.ProgressImages.Images != null)
                {
                    _imageList.Initialize(
                    _runtimeGameConfig.ProgressImages.Images
                        .OrderByDescending(i => i.Value.Timestamp)
                        .Select(i => i.Key));
                }
                
                AnalyticsManager.LogShowMyWorks();

                break;
            case GameEnums.ImageListMode.NewImages:
                _titleText.text = _localizationManager.GetValue(GameEnums.LocalizationKey.MAIN_NEW_PREVIEW);
                
                // Keeps at most the 20 images with the greatest keys, largest first.
                _imageList.Initialize(
                    _runtimeGameConfig.Images.Images
                        .OrderByDescending(i => i.Key)
                        .Take(20)
                        .Select(i => i.Key));
                
                AnalyticsManager.LogShowNewImages();

                break;
        }
        
        // The tween linkers attach to the first item, and GetItem may still return null, so each
        // item is checked.
        if(_imageList.Count > 0)
        {
            var firstItem = _imageList.GetItem(0);

            if(firstItem != null)
            {
                _topTweener.Initialize(firstItem);
                _iconTweenLinker.Initialize(firstItem);

                // The advanced back button needs a third item, so a list of fewer than three items
                // leaves it uninitialized.
                if(_imageList.Count > 2)
                {
                    var thirdItem = _imageList.GetItem(2);

                    if(thirdItem != null)
                    {
                        _advancedBackButton.Initialize(firstItem, thirdItem);
                    }
                }
            }
        }

        // The splash screen is hidden whatever the mode or list size, once all the setup above has
        // run.
        _splashScreen.Hide(true);
    }
}

/*
 * Sets up the main menu. It wires the settings and back buttons, registers quitting the app as a
 * back action, and on Zenject initialisation fills four list panels from the runtime config. A
 * counter tracks the lists still loading; each list's callback lowers it, and the splash screen
 * hides only at zero. Afterwards a free-trial banner may open, guarded by a stored flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using static GameEnums;

public class UIMainMenu : MonoBehaviour, IInitializable
{
    [SerializeField]
    private ScrollRect _scrollView;
    [SerializeField]
    private LayoutGroup _layoutGroup;
    [SerializeField]
    private Button _settingsButton;
    [SerializeField]
    private Button _backButton;

    [Header("Panels")]
    [SerializeField]
    private UIWorkHistoryList _imageList;
    [SerializeField]
    private UINewImagesList _newImageList;
    [SerializeField]
    private UICategoryList _categoryList;
    [SerializeField]
    private UICollectionList _collectionList;
    [SerializeField]
    private UISettingsMenu _settingsMenu;

    #region Injections
    [Inject]
    private RuntimeGameConfig _runtimeGameConfig;
    [Inject]
    private SceneLoader _sceneLoader;
    [Inject]
    private CoroutineManager _coroutineManager;
    [Inject]
    private UISplashScreen _splashScreen;
    [Inject]
    private BackButtonManager _backButtonManager;
    [Inject]
    protected UserPrefsManager _userPrefsManager;
    [Inject]
    protected UITopFreeTrialBanner _topFreeTrialBanner;    
    #endregion

    /// <summary>
    /// Identifies this menu's entry with BackButtonManager, both for the registered action and for
    /// back-button clicks.
    /// </summary>
    protected object _backObject = new object();

    private void Awake()
    {
        _settingsButton.onClick.AddListener(() => 
        {
            AudioManager.Instance.PlayOneShot(Sounds.Interface_Tap_Soft_Med_In_With_Soft_Swell);
            _settingsMenu.Open();
        });

        _backButton.onClick.AddListener(() =>
        {
            _backButtonManager.OnClick(_backObject);
        });

        _backButtonManager.AddAction(CloseApplication, _backObject, 2);
    }

    public void Initialize()
    {
        _coroutineManager.StartCoroutine(InitializeCoroutine());
        // ViewMode is a static setting and is set at once, without waiting for the lists.
        RuntimeGameConfig.ViewMode = ImageListMode.WorkHistory;
    }

    IEnumerator InitializeCoroutine()
    {
        // The lambdas capture this local, so their decrements are seen by the WaitUntil below. The
        // history panel counts only when it has entries; with no progress images, three callbacks
        // end the wait.
        byte coroutines = 0;
        if (_runtimeGameConfig.ProgressImages.Images != null && _runtimeGameConfig.ProgressImages.Images.Count > 0)
        {
            coroutines++;
            // Passes the keys of saved progress, most recent Timestamp first.
            _imageList.Initialize(_runtimeGameConfig.ProgressImages.Images.OrderByDescending(i => i.Value.Timestamp).Select(i => i.Key), () => coroutines--);
        }
        else
            _imageList.gameObject.SetActive(false);

        coroutines++;
        // Only the 20 entries with the highest keys are shown, in descending key order.
        _newImageList.Initialize(_runtimeGameConfig.Images.Images.OrderByDescending(i => i.Key).Take(20).Select(i => i.Key), () => coroutines--);
        
        coroutines++;
        _categoryList.Initialize(_runtimeGameConfig.Categories.Categories, () => coroutines--);
        
        coroutines++;
        _collectionList.Initialize(_runtimeGameConfig.Collections.Collections, () => coroutines--);

        // Stays here until every started list has called back; a list that never calls back keeps
        // the splash up.
        yield return new WaitUntil(() => coroutines <= 0);

        _splashScreen.Hide(true);

        // The flag is stored only after the banner opens, so an inactive banner leaves it unset
        // and the offer can come on a later run.
        if (!_userPrefsManager.GetBoolean(UserPrefsKeys.AskedFreeTrial, false) && _topFreeTrialBanner.gameObject.activeInHierarchy)
        {
            yield return new WaitForSeconds(1f);
            _topFreeTrialBanner.OpenBanner();
            _userPrefsManager.SetBoolean(UserPrefsKeys.AskedFreeTrial, true, true);
        }
    }

    private void CloseApplication()
    {
        Application.Quit();
    }
}

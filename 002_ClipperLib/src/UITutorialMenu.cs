/*
 * Tutorial overlay that stays active only in the tutorial view mode and walks a snap-scroll of
 * hint pages. Its back button reuses the viewer menu's SaveBeforeBack, and NextAction plays the
 * finger animation, moves to the next page when one exists and hides the back button on the last
 * page.
 */
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class UITutorialMenu : MonoBehaviour, IInitializable
{
    #region Constants
    public const string PrefabName = "UITutorialMenu";
    #endregion

    #region Fields
    [SerializeField] private Button _backButton;
    [SerializeField] private ScrollSnapBase _scrollSnap;
    [SerializeField] private Animator _fingersAnimator;
    [SerializeField] private string _triggerName;

    // DI
    [Inject] private UIViewerMenu _viewerMenu;
    // DI
    #endregion

    #region Functions

    public void Initialize()
    {
        if(RuntimeGameConfig.ViewMode != GameEnums.ImageListMode.Tutorial)
        {
            gameObject.SetActive(false);
        }
        else
        {
            _backButton.gameObject.SetActive(true);
        }
    }

    private void Awake()
    {
        _backButton.onClick.AddListener(_viewerMenu.SaveBeforeBack);
    }

    public void NextAction()
    {
        _fingersAnimator.SetTrigger(_triggerName);
        // Example: with 4 pages and page 2 shown, the next page is 3, which is also the last, so
        // it is shown and the back button is hidden.
        int page = _scrollSnap.CurrentPage + 1;
        if(page < _scrollSnap.ChildObjects.Length)
        {
            _scrollSnap.ChangePage(page);
        }
        if(page == _scrollSnap.ChildObjects.Length - 1)
        {
            _backButton.gameObject.SetActive(false);
        }
    }

    #endregion
}

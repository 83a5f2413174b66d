/*
 * Work history strip whose see-all button opens the images menu in its own list type. It also
 * fades its canvas group during sharing zoom. It subscribes in Initialize and unsubscribes in
 * Dispose, alongside the base list's own signal handling.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UIWorkHistoryList : UIImageList
{
    [SerializeField]
    private Button _seeAllButton = null;

    [SerializeField]
    private UICanvasAlphaTween _canvasGroupTweener = null;

    [Inject]
    private SceneLoader _sceneLoader = null;

    [Inject]
    private OnSharingZoominSignal _onSharingZoominSignal = null;

    protected virtual void Awake()
    {
        _seeAllButton.onClick.AddListener(OnClick);
    }

    public override void Initialize()
    {
        base.Initialize();

        _onSharingZoominSignal.Listen(OnSharingZoomin);
    }

    public override void Dispose()
    {
        base.Dispose();

        _onSharingZoominSignal.Unlisten(OnSharingZoomin);
    }

    protected virtual void OnSharingZoomin()
    {
        // While a preview is open, the fade is skipped in both zoom directions.
        if(!_previewActive)
        {
            _canvasGroupTweener.Play(true);
        }
    }

    protected override void OnSharingZoomout()
    {
        base.OnSharingZoomout();

        if(!_previewActive)
        {
            _canvasGroupTweener.Play(false);
        }
    }

    protected virtual void OnClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UI_Click2);
        
        RuntimeGameConfig.ViewMode = _listType;

        AnalyticsManager.LogShowMyWorksClick();
        
        _sceneLoader.LoadScene(GameEnums.Scenes.ImagesMenu);
    }
}

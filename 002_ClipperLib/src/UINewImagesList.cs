/*
 * New images strip whose see-all button stores its list type as the view mode, logs the click and
 * loads the images menu, which then reads that mode.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UINewImagesList : UIImageList
{
    [SerializeField]
    private Button _seeAllButton = null;

    [Inject]
    private SceneLoader _sceneLoader = null;

    protected virtual void Awake()
    {
        _seeAllButton.onClick.AddListener(OnClick);
    }

    protected virtual void OnClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UI_Click2);
        
        RuntimeGameConfig.ViewMode = _listType;

        AnalyticsManager.LogShowNewImagesClick();
        
        _sceneLoader.LoadScene(GameEnums.Scenes.ImagesMenu);
    }
}

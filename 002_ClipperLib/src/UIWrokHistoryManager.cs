/*
 * Manages a work-history scroll view. Zenject initialisation re-initialises the optional occlusion
 * and infinite-scroll helpers for the current content, and CreateImage builds one image cell from
 * the base item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

public class UIWrokHistoryManager : MonoBehaviour, IInitializable
{
    [SerializeField]
    private ScrollRect _scrollView;
    [SerializeField]
    private UI_ScrollRectOcclusion _scrollViewOcclusion;
    [SerializeField]
    private UI_InfiniteScroll _scrollViewInfinite;
    [SerializeField]
    private UIImageItem _baseItem;

    #region Injections
    [Inject]
    private GameConfig _gameConfig;
    [Inject]
    private StorageManager _downloadManager;
    [Inject]
    private CoroutineManager _coroutineManager;
    [Inject]
    private FileManager _fileManager;
    #endregion

    public void Initialize()
    {
        if (_scrollViewOcclusion != null)
            _scrollViewOcclusion.ReInit();

        if (_scrollViewInfinite != null)
            _scrollViewInfinite.ReInit();
    }

    private UIImageItem CreateImage(KeyValuePair<string, ImageModel> image, Context context)
    {
        var item = Instantiate<UIImageItem>(_baseItem, _scrollView.content);
        item.SetItem(image);
        // Injection goes through the given context's container before the item is activated, so
        // its injected fields are set by the time it becomes active.
        context.Container.Inject(item);
        item.gameObject.SetActive(true);
        return item;
    }
}

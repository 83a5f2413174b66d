/*
 * Fills a scroll view with one item per dictionary entry, copying the base item under the content.
 * It then re-initialises the optional occlusion and infinite-scroll helpers. It also tells items
 * when scrolling starts and stops: the first drag event fires the start signal for this list's
 * mode, and a coroutine fires the end signal once the scroll speed has dropped.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;
using static GameEnums;
using System;
using System.Collections.Generic;

public class UIImageLoadingList<T, U> : MonoBehaviour, IDragHandler where T : UIImageLoadingItem<U>
{
    [SerializeField]
    protected ScrollRect _scrollView;
    [SerializeField]
    protected UI_ScrollRectOcclusion _scrollViewOcclusion;
    [SerializeField]
    protected UI_InfiniteScroll _scrollViewInfinite;

    [SerializeField]
    protected ImageListMode _listType;

    [SerializeField]
    protected T _baseItem;

    #region Injections
    [Inject]
    protected GameConfig _gameConfig;
    [Inject]
    protected StorageManager _downloadManager;
    [Inject]
    protected CoroutineManager _coroutineManager;
    [Inject]
    protected FileManager _fileManager;
    [Inject]
    protected OnUIImageListEndDragSignal _onUIImageListEndDragSignal;
    [Inject]
    protected OnUIImageListStartDragSignal _onUIImageListStartDragSignal;
    #endregion

    protected bool _draging = false;
    protected Coroutine _scrollingCoroutine;

    protected Dictionary<string, T> _items = new Dictionary<string, T>();

    public virtual void Initialize(Dictionary<string, U> items, Action callback = null)
    {
        // Runs on CoroutineManager rather than on this component, so the work is not tied to this
        // object's coroutines.
        _coroutineManager.StartCoroutine(InitializeCoroutine(items, callback));
    }

    public virtual IEnumerator InitializeCoroutine(Dictionary<string, U> items, Action callback = null)
    {
        foreach (var image in items)
        {
            var item = CreateItem(image);
            // Add throws on a key already in _items, so a second Initialize with an overlapping
            // key stops partway.
            if (item != null)
                _items.Add(image.Key, item);
        }

        if (_items.Count > 0)
        {
            if (_scrollViewOcclusion != null)
            {
                // Lets one frame pass after the new items were added, before the occlusion helper
                // is re-initialised.
                yield return null;
                _scrollViewOcclusion.SetStatusGridComponents(false);
                _scrollViewOcclusion.ReInit();
            }

            if (_scrollViewInfinite != null)
                _scrollViewInfinite.ReInit();
        }

        // The callback runs even when no items were created, so a caller waiting on it still
        // finishes.
        if (callback != null)
            callback();

        yield break;
    }

    protected virtual T CreateItem(KeyValuePair<string, U> item)
    {
        var i = Instantiate<T>(_baseItem, _scrollView.content);
        i.SetItem(item);
        i.gameObject.SetActive(true);
        return i;
    }

    public void OnDrag(PointerEventData data)
    {
        // While a wait is running, further drag events are ignored, so the start signal fires once
        // per scroll.
        if (_scrollingCoroutine == null)
        {
            if (!_draging)
            {
                _draging = true;
                _onUIImageListStartDragSignal.Fire(_listType);
            }
            _scrollingCoroutine = _coroutineManager.StartCoroutine(WaitStoppedScrollRect());
        }
    }

    protected IEnumerator WaitStoppedScrollRect()
    {
        // The threshold scales with screen height: on a 1920-pixel-tall screen it is 19.2. It is
        // compared with the absolute velocity on the scroll axis, so a held but motionless drag
        // also counts as stopped.
        float velocityRange = Screen.height / 100f;
        yield return new WaitUntil(() => Mathf.Abs(_scrollView.vertical ? _scrollView.velocity.y : _scrollView.velocity.x) <= velocityRange);
        _draging = false;
        _onUIImageListEndDragSignal.Fire(_listType);
        _scrollingCoroutine = null;
    }
}

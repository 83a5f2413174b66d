/*
 * Builds the scrolling list of UIImageItem cells from a key list, one page at a time, and appends
 * the next page when an item near the end fires its enable signal. Initialize(keys) filters the
 * keys and destroys earlier items. When a saved list position exists, it recreates as many items
 * as were shown before and restores the scroll a frame later. When an item is selected, the list
 * brings that cell to the front, centers it, fades in a white background behind it and opens the
 * sharing menu; the sharing zoom-out signals undo this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

public class UIImageList : UIImageLoadingList<UIImageItem, ImageModel>, IInitializable, IDisposable {
    [SerializeField]
    private int _countItemsPerPage = 1;
    [SerializeField]
    private ScrollRectEnsureVisible[] _scrollRectEnsureVisible;
    [SerializeField]
    private UIImageColorTween _whiteBackgroundTweener;
    [SerializeField]
    private bool _savePosition;
    [Inject]
    protected OnUIImageEnableSignal _imageEnableSignal;
    [Inject]
    protected RuntimeGameConfig _runtimeGameConfig;
    [Inject]
    private OnUIImageItemSelectSignal _onUIImageItemSelectSignal;
    [Inject]
    private OnSharingZoomoutSignal _onSharingZoomoutSignal;
    [Inject]
    private ShowSharingMenuWithImageSignal _showSharingMenuSignal;
    [Inject]
    private OnSharingZoominFinishedSignal _onSharingZoominFinishedSignal;
    [Inject]
    private OnSharingZoomoutFinishedSignal _onSharingZoomoutFinishedSignal;

    /// <summary>
    /// Filtered keys in display order; the i-th key belongs to the i-th created item.
    /// </summary>
    protected List<string> _keys;
    protected bool _previewActive;

    public int Count {
        get {
            return _items.Count;
        }
    }

    /// <summary>
    /// Returns null when id is past either the created items or the keys.
    /// </summary>
    public RectTransform GetItem(int id) {
        if(id > _items.Count - 1 || id > _keys.Count - 1) {
            return null;
        }
        return _items[_keys[id]].GetComponent<RectTransform>();
    }

    public virtual void Initialize() {
        _imageEnableSignal.Listen(OnImageEnable);
        _onUIImageItemSelectSignal.Listen(OnImageItemSelect);
        _onSharingZoomoutSignal.Listen(OnSharingZoomout);
        _onSharingZoominFinishedSignal.Listen(OnSharingZoominFinished);
        _onSharingZoomoutFinishedSignal.Listen(OnSharingZoomoutFinished);
    }

    public virtual void Dispose() {
        _imageEnableSignal.Unlisten(OnImageEnable);
        _onUIImageItemSelectSignal.Unlisten(OnImageItemSelect);
        _onSharingZoomoutSignal.Unlisten(OnSharingZoomout);
        _onSharingZoominFinishedSignal.Unlisten(OnSharingZoominFinished);
        _onSharingZoomoutFinishedSignal.Unlisten(OnSharingZoomoutFinished);
    }

    protected virtual void OnImageEnable(string itemKey) {
        if (_items.ContainsKey(itemKey)) {
            var next = _keys.IndexOf(itemKey) + 1;
            // Appends the next page when the enabled item is among the last two created: with 10
            // items, the item at index 7 gives next = 8, and 8 >= 8, so keys from index 10 on are
            // taken, up to _countItemsPerPage of them.
            if (next >= _items.Count - 2) {
                CreateItems(_keys.Skip(_items.Count).Take(_countItemsPerPage), false);
            }
        }
    }

    public virtual void Initialize(IEnumerable<string> keys, Action callback = null) {       
        if (_items.Count > 0) {
            foreach (var item in _items) {
                Destroy(item.Value.gameObject);
            }
            _items.Clear();
        }
        _scrollViewOcclusion.SetStatusGridComponents(true);
        if (keys != null && keys.Any()) {
            _keys = keys.ToList();
            // Keys absent from the image config, and pictures not yet published that the user has not
            // started (CreateItems skips those), are dropped, so indexes match the created items.
            var now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            _keys = _keys.Where(i => _runtimeGameConfig.Images.Images.ContainsKey(i) && (_runtimeGameConfig.ProgressImages.Images != null && _runtimeGameConfig.ProgressImages.Images.ContainsKey(i) || _runtimeGameConfig.Images.Images[i].Timestamp <= now)).ToList();
            // A non-zero ListPosition means SaveLoadPosition ran earlier; its z holds how many
            // items existed, so that many are recreated at once.
            if (RuntimeGameConfig.ListPosition != Vector3.zero) {
                CreateItems(_keys.Take((int)RuntimeGameConfig.ListPosition.z), true);
                // The work-history and new-images modes skip the scroll restore and only clear the
                // saved position.
                if (_savePosition && RuntimeGameConfig.ViewMode != GameEnums.ImageListMode.WorkHistory && RuntimeGameConfig.ViewMode != GameEnums.ImageListMode.NewImages) {
                    _coroutineManager.StartCoroutine(LoadListPosition());
                } else {
                    RuntimeGameConfig.ListPosition = Vector3.zero;
                }
            } else {
                CreateItems(_keys.Take(_countItemsPerPage), true);
            }
        }
        // The callback runs even when keys is null or empty.
        if (callback != null) {
            callback();
        }      
    }

    public virtual void SaveLoadPosition() {
        if (_savePosition) {
            // Packs the normalized scroll position into x and y and the number of created items
            // into z, for example (0, 0.4, 30).
            RuntimeGameConfig.ListPosition = new Vector3(_scrollView.normalizedPosition.x, _scrollView.normalizedPosition.y, _items.Count);
        }
    }

    protected virtual System.Collections.IEnumerator LoadListPosition() {
        // Applies the saved normalized position one frame later, then clears it so it is used only
        // once.
        yield return null;
        _scrollView.normalizedPosition = RuntimeGameConfig.ListPosition;
        RuntimeGameConfig.ListPosition = Vector3.zero;
    }

    protected virtual void OnImageItemSelect(UIImageItem target, Texture texture, bool finished) {
        // Only the list whose type matches the selected item responds.
        if (target.GetListType == _listType) {
            _previewActive = true;
            if (_scrollRectEnsureVisible.Any()) {
                // As the last sibling, the cell draws over the others; the white background
                // becomes its first child, so it draws behind the cell's content.
                target.transform.SetSiblingIndex(_scrollView.content.childCount - 1);
                _whiteBackgroundTweener.transform.SetParent(target.transform, false);
                _whiteBackgroundTweener.transform.SetSiblingIndex(0);
                _whiteBackgroundTweener.Play(true, _coroutineManager);
                foreach (var scrollRect in _scrollRectEnsureVisible) {
                    scrollRect.CenterOnItem(target.GetComponent<RectTransform>());
                }
                // Saves the centered scroll position.
                SaveLoadPosition();
            }
            // Fires for every matching selection, even without scroll rects; a texture that is not
            // a Texture2D reaches the menu as null.
            _showSharingMenuSignal.Fire(finished ? UISharingMenu.Status.CompleteImage : UISharingMenu.Status.AlreadyStarted, texture as Texture2D, target.GetImageRectTransform.gameObject);
        }
    }

    protected virtual void OnSharingZoomout() {
        // Undoes the preview only if this list opened one.
        if (_previewActive && _scrollRectEnsureVisible.Any()) {
            _whiteBackgroundTweener.Play(false, _coroutineManager);
            foreach (var scrollRect in _scrollRectEnsureVisible) {
                scrollRect.ResetPosition();
            }
        }
    }

    protected virtual void OnSharingZoominFinished() {

    }

    protected virtual void OnSharingZoomoutFinished() {
        if (_previewActive) {
            // When the zoom-out finishes, the background is detached to the scene root.
            _whiteBackgroundTweener.transform.SetParent(null, false);
            _whiteBackgroundTweener.transform.SetSiblingIndex(0);
        }
        _previewActive = false;
    }

    protected virtual void CreateItems(IEnumerable<string> keys, bool first = false) {
        // Seconds since the Unix epoch in UTC: images with progress always show, and others only
        // once their Timestamp has passed.
        var now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        foreach (var imageKey in keys) {
            // A key missing from Images yields a default pair whose Value is null, so that key is
            // skipped.
            var imageItem = _runtimeGameConfig.Images.Images.FirstOrDefault(i => i.Key == imageKey);
            if (imageItem.Value != null) {
                if (_runtimeGameConfig.ProgressImages.Images != null && _runtimeGameConfig.ProgressImages.Images.ContainsKey(imageKey) || imageItem.Value.Timestamp <= now) {
                    var item = CreateItem(imageItem);
                    // If the key is already in _items, the earlier entry is kept.
                    if (!_items.ContainsKey(imageKey)) {
                        _items.Add(imageKey, item);
                    }
                    // In the first batch, each item is activated and the end-drag signal is fired
                    // for this list type.
                    if (first) {
                        item.gameObject.SetActive(true);
                        _onUIImageListEndDragSignal.Fire(_listType);
                    }

                    if (_scrollViewOcclusion != null) {
                        _scrollViewOcclusion.AddItem(item.GetComponent<RectTransform>());
                    }
                }
            }
        }
        if (_scrollViewOcclusion != null) {
            // The occlusion layout is rebuilt only after a first batch that produced items; the
            // content size is updated after every batch.
            if (first && _items.Count>0) {
                _scrollViewOcclusion.ReInit();
            }
            _scrollViewOcclusion.UpdateContentSize();
        }
    }

    protected override UIImageItem CreateItem(KeyValuePair<string, ImageModel> item) {
        UIImageItem instance = Instantiate(_baseItem, _scrollView.content);
        // Items after the first take their position from the occlusion helper; the first keeps the
        // prefab's anchored position.
        if (_scrollViewOcclusion != null && _items.Count>0) {
            instance.GetComponent<RectTransform>().anchoredPosition = _scrollViewOcclusion.GetPosition();
        }
        instance.SetItem(item);
        return instance;
    }
}

/*
 * Drives one list cell whose image is loaded lazily. When the cell is enabled without a texture,
 * it starts a loading tween and asks the subclass to fetch bytes. FileManager then decodes those
 * bytes, and the texture is shown only if the cell is still visible, not dragging and empty. While
 * the cell's list is being dragged, fetching and showing wait for the end-drag signal. On disable,
 * a shown texture is freed after a configured delay through CoroutineManager, and re-enabling in
 * time cancels that.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;
using static GameEnums;
using System.Collections.Generic;

public abstract class UIImageLoadingItem<T> : MonoBehaviour
{
    [SerializeField]
    protected RawImage _image;
    [SerializeField]
    protected UIRectTransformTweenRotate _loadingTweeen;

    [SerializeField]
    protected ImageListMode _listType;

    #region Injections
    [Inject]
    private FileManager fileManager;
    [Inject]
    private GameConfig gameConfig;
    [Inject]
    private OnUIImageListEndDragSignal onUIImageListEndDragSignal;
    [Inject]
    private OnUIImageListStartDragSignal onUIImageListStartDragSignal;
    [Inject]
    private CoroutineManager coroutineManager;
    #endregion

    /// <summary>
    /// Static fields of a generic class exist once per closed type, so all items of one T share
    /// this _instance, and the first to run Awake claims it.
    /// </summary>
    protected static UIImageLoadingItem<T> _instance;
    protected KeyValuePair<string, T> _imageItem;
    protected bool _loadingTexture = false;
    protected bool _draging = false;
    Coroutine _unloadTextureCoroutine = null;

    /// <summary>
    /// Every copy reads its services through _instance, so copies that were never injected still
    /// reach the injected FileManager and signals; these throw if no instance of the type has run
    /// Awake yet.
    /// </summary>
    protected FileManager _fileManager { get { return _instance.fileManager; } }
    protected GameConfig _gameConfig { get { return _instance.gameConfig; } }
    protected OnUIImageListEndDragSignal _onUIImageListEndDragSignal { get { return _instance.onUIImageListEndDragSignal; } }
    protected OnUIImageListStartDragSignal _onUIImageListStartDragSignal { get { return _instance.onUIImageListStartDragSignal; } }
    protected CoroutineManager _coroutineManager { get { return _instance.coroutineManager; } }

    protected byte[] _textureBytes;
    protected byte[] textureBytes
    {
        get { return _textureBytes; }
        // Null always clears. Bytes arriving while the object is inactive are dropped, so a later
        // enable fetches again. Otherwise the bytes are kept and decoded at once, unless a drag is
        // running or a texture is already shown.
        set
        {
            if (value == null)
                _textureBytes = value;
            else if (gameObject.activeSelf)
            {
                _textureBytes = value;
                if (!_draging && _image.texture == null)
                    SetImage(_textureBytes);
            }
        }
    }

    public ImageListMode GetListType { get { return _listType; } }

    protected virtual void Awake()
    {
        if (_instance == null)
        {
            // The first instance becomes the shared service holder and hides itself, so it is
            // never shown as a cell.
            _instance = this;
            gameObject.SetActive(false);
        }
    }

    public virtual void SetItem(KeyValuePair<string, T> imageItem)
    {
        _imageItem = imageItem;
        // Registering here rather than in Awake keeps the holder, which never gets SetItem, off
        // the drag signals.
        _onUIImageListEndDragSignal.Listen(OnUIImageListEndDrag);
        _onUIImageListStartDragSignal.Listen(OnUIImageListStartDrag);
    }

    protected virtual void SetImage(Texture2D texture)
    {
        // A texture arriving during a drag, while the item is hidden (its panel too), or after
        // another texture was set is not shown and is destroyed here.
        if (_image != null && !_draging && _image.texture == null && gameObject.activeInHierarchy)
        {
            _image.texture = texture;
            _image.color = Color.white;
            // The bytes are dropped once decoded, so after an unload the next enable fetches them
            // again through LoadImage.
            textureBytes = null;
            StopLoadingTween();
        }
        else
        {
            Destroy(texture);
        }
    }

    protected virtual void SetImage(byte[] bytes, TextureFormat format, int[] size)
    {
        // FileManager hands the texture back to SetImage(Texture2D), which rechecks drag,
        // visibility and existing texture at that moment.
        _fileManager.LoadTextureFromBytes(bytes, format, size, SetImage);
    }

    protected virtual void OnUIImageListStartDrag(ImageListMode listType)
    {
        if (_listType == listType)
            _draging = true;
    }

    protected virtual void OnUIImageListEndDrag(ImageListMode listType)
    {
        if (_listType == listType)
        {
            _draging = false;
            // Resumes a load that was held back during the drag, for cells that are active and
            // still empty.
            if (gameObject.activeSelf && _image.texture == null)
                GetTextureImage();
        }
    }

    protected virtual void OnEnable()
    {
        if (_image.texture == null)
        {
            StartLoadingTween();
            GetTextureImage();
        }
        else if (_unloadTextureCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_unloadTextureCoroutine);
            _unloadTextureCoroutine = null;
        }
    }

    protected virtual void OnDisable()
    {
        // A cell that never got its texture just stops spinning. One with a texture schedules
        // UnloadTexture on CoroutineManager, because this object is now inactive, and only one
        // unload is pending at a time.
        if (_image.texture == null)
            StopLoadingTween();
        else if (_coroutineManager != null /*prevent destroyed by application quit*/ && _unloadTextureCoroutine == null)
            _unloadTextureCoroutine = _coroutineManager.StartCoroutine(UnloadTexture());
    }

    protected virtual void StartLoadingTween()
    {
        if (!_loadingTweeen.gameObject.activeSelf)
            _loadingTweeen.gameObject.SetActive(true);
        _loadingTweeen.Play(true);
    }

    protected virtual void StopLoadingTween()
    {
        _loadingTweeen.gameObject.SetActive(false);
        _loadingTweeen.Stop(true);
    }

    protected virtual void OnDestroy()
    {
        // Only items that got SetItem registered listeners, so the template without a key skips
        // the Unlisten; an empty key still counts.
        if (_imageItem.Key != null)
        {
            _onUIImageListEndDragSignal.Unlisten(OnUIImageListEndDrag);
            _onUIImageListStartDragSignal.Unlisten(OnUIImageListStartDrag);
        }
    }

    protected virtual void GetTextureImage()
    {
        // Cached bytes, such as ones that arrived during a drag, are decoded directly; otherwise
        // the subclass fetches them.
        if (textureBytes == null || textureBytes.Length == 0)
            LoadImage();
        else
            SetImage(textureBytes);
    }

    protected abstract void SetImage(byte[] bytes);
    
    protected abstract void LoadImage();

    protected IEnumerator UnloadTexture()
    {
        // Held here, as the image may be destroyed with its list before the wait ends.
        var texture = _image.texture;
        yield return new WaitForSeconds(_gameConfig.WaitBeforeUnloadingTexture);
        // Clearing the flag lets LoadImage issue a new request on the next enable.
        _loadingTexture = false;
        if (_image != null && _image.texture != null)
        {
            Destroy(_image.texture);
            _image.texture = null;
            // The transparent color hides the empty RawImage until SetImage(Texture2D) turns it
            // white again.
            _image.color = _gameConfig.TrasparentColor;
        }
        else if (_image == null)
        {
            Destroy(texture);
        }
        _unloadTextureCoroutine = null;
    }
}

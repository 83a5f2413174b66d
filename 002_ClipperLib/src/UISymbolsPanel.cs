/*
 * Fills the symbols scroll panel from a symbol list and slides it with a position tween, which
 * plays back (true) when CompleteImageSignal arrives. SetSymbols runs SetSymbolsCoroutine on the
 * shared coroutine manager, clearing the occlusion helper before pages are built and
 * reinitialising it a frame later, once the new items exist. In the tutorial Start waits two
 * frames, resets the scroll to its start and enables the blocking scroll rect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class UISymbolsPanel : MonoBehaviour
{
    #region Fields
    [SerializeField] private ScrollRect _scrollRect;
    [SerializeField] private UISymbolPage _symbolPage;
    [SerializeField] private UIRectTransformTweenPositition _positionTweener;
    [SerializeField] private ScrollRect _blockScrollRect;
    [SerializeField] private UI_ScrollRectOcclusion _scrollRectOcclusion;

    // DI
    [Inject] private CoroutineManager _coroutineManager = null;
    [Inject] private CompleteImageSignal _completeImageSignal = null;
    // DI
    #endregion

    #region Functions
    private void Awake()
    {
        _completeImageSignal.Listen(OnCompleteImage);
    }

    private IEnumerator Start()
    {
        if (TutorialManager.Activate)
        {
            yield return null;
            yield return null;
            _scrollRect.normalizedPosition = Vector2.zero;
            _blockScrollRect.enabled = true;
        }
    }

    private void OnDestroy()
    {
        _completeImageSignal.Unlisten(OnCompleteImage);
    }

    public void SetSymbols(List<LayerSymbolItem> symbols)
    {
        _coroutineManager.StartCoroutine(SetSymbolsCoroutine(symbols));
    }

    public IEnumerator SetSymbolsCoroutine(List<LayerSymbolItem> symbols)
    {
        if(_scrollRectOcclusion != null)
        {
            _scrollRectOcclusion.ClearItems();
            _scrollRectOcclusion.SetStatusGridComponents(true);
        }

        // perPage starts at the full count, so a non-empty list builds one page holding every
        // symbol (for 12 symbols, GetRange(0, 12)) and an empty list builds none.
        int perPage = symbols.Count;
        for (int i = 0; i < symbols.Count; i += perPage)
        {
            if (i + perPage > symbols.Count)
            {
                perPage = symbols.Count - i;
            }

            CreatePage(symbols.GetRange(i, perPage));
        }

        _positionTweener.Play(false, _coroutineManager);

        if (_scrollRectOcclusion != null)
        {
            yield return null;
            _scrollRectOcclusion.ReInit();
        }
    }

    public void CreatePage(List<LayerSymbolItem> symbols)
    {
        // Each call reuses the single serialized page, so every later call replaces the symbols
        // shown on it.
        UISymbolPage page = _symbolPage;
        page.SetSymbols(symbols);
        page.gameObject.SetActive(true);
    }

    #region HUD
    private void OnCompleteImage()
    {
        _positionTweener.Play(true, _coroutineManager);
    }
    #endregion
    #endregion
}

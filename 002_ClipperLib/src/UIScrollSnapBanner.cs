/*
 * Base for banners that open and close by scrolling a ScrollSnapBase between _openedPage and
 * _closedPage. Page changes raise the opened or closed event once per transition, tracked by
 * _currentStatus. Settling on the closed page deactivates the object when _disableIfClose is set.
 */
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;
using Zenject;

public abstract class UIScrollSnapBanner :UIBannerManager
{
    [SerializeField]
    protected ScrollSnapBase _scrollSnap;
    [SerializeField]
    protected int _closedPage = 1;
    [SerializeField]
    protected int _openedPage;

    [SerializeField]
    protected bool _disableIfClose = true;

    [Inject]
    protected CoroutineManager _coroutineManager;

    protected bool _currentStatus;

    protected override void Awake()
    {
        base.Awake();
        if (_scrollSnap != null)
        {
            _scrollSnap.OnSelectionPageChangedEvent.AddListener(OnSelectionPageChanged);
            _scrollSnap.OnSelectionChangeEndEvent.AddListener(OnSelectionChangeEnd);
        }
        if (_disableIfClose)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Pages other than the two named ones change nothing.
    /// </summary>
    protected virtual void OnSelectionPageChanged(int page)
    {
        if (page == _openedPage)
        {
            if (!_currentStatus)
            {
                _currentStatus = true;
                _onOpenedBanner.Invoke();
            }
        }
        else if (page == _closedPage)
        {
            if (_currentStatus)
            {
                _currentStatus = false;
                _onClosedBanner.Invoke();
            }
        }
    }

    protected virtual void OnSelectionChangeEnd(int page)
    {
        if (page == _closedPage)
        {
            if (!_currentStatus && _disableIfClose)
            {
                gameObject.SetActive(false);
            }
        }
    }

    public override void OpenBanner()
    {
        _coroutineManager.StartCoroutine(OpenBannerCoroutine());
    }

    protected virtual IEnumerator OpenBannerCoroutine()
    {
        // On first activation Awake runs and, with _disableIfClose, deactivates the object again,
        // so it is reactivated after one frame before the page change.
        if (_disableIfClose)
        {
            gameObject.SetActive(true);
            yield return null;
        }
        gameObject.SetActive(true);
        _scrollSnap.ChangePage(_openedPage);
    }

    public override void CloseBanner()
    {
        _scrollSnap.ChangePage(_closedPage);
    }
}

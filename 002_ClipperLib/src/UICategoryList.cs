/*
 * Fades the category list's canvas group in while sharing zooms in and back out when sharing zooms
 * out. Initialize subscribes to both signals and Dispose removes them, so the two must stay paired
 * to keep the handlers from outliving the list.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UICategoryList : UICollectionList, IInitializable, IDisposable
{
	[SerializeField]
	private UICanvasAlphaTween _canvasGroupTweener = null;

	[Inject]
	private OnSharingZoominSignal _onSharingZoominSignal = null;

	[Inject]
	private OnSharingZoomoutSignal _onSharingZoomoutSignal = null;

	public virtual void Initialize()
	{
		_onSharingZoominSignal.Listen(OnSharingZoomin);
		_onSharingZoomoutSignal.Listen(OnSharingZoomout);
	}

	public virtual void Dispose()
	{
		_onSharingZoominSignal.Unlisten(OnSharingZoomin);
		_onSharingZoomoutSignal.Unlisten(OnSharingZoomout);
	}

	protected virtual void OnSharingZoomin()
	{
		_canvasGroupTweener.Play(true);
	}

	protected virtual void OnSharingZoomout()
	{
		_canvasGroupTweener.Play(false);
	}
}

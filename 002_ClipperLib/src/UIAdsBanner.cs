/*
 * Sizes a space reserved for an ad banner and removes it when no banner should show. Awake
 * subscribes to the subscription-purchase signal and, if injected, the paid-banner-view signal;
 * OnDestroy unsubscribes both. Start first checks whether to hide, waits one frame, then sets a
 * height from density-scaled units converted into canvas units. That height goes on the layout
 * element if one is set, otherwise on the rect transform.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UIAdsBanner : MonoBehaviour
{
	[SerializeField]
	private LayoutElement _layoutElement = null;

	[SerializeField]
	private RectTransform _rectTransform = null;

	[SerializeField]
	private Image _backgroundImage = null;

	[SerializeField]
	private bool _hideImageIfPaidBannerView;

	[Inject]
	private IAPManager _iapManager = null;

	[Inject]
	private OnBuySubscriptionSignal _onBuySubscriptionSignal = null;

	[InjectOptional]
	private TutorialManager _tutorialManager = null;

	[InjectOptional]
	private PaidBannerViewSignal _paidBannerViewSignal;

	private void Awake()
	{
		_onBuySubscriptionSignal.Listen(OnBuySubscription);

		if (_paidBannerViewSignal != null)
			_paidBannerViewSignal.Listen(OnPaidBannerView);
	}

	IEnumerator Start()
	{
		CheckSubsrition();
		yield return null;
		if (gameObject.activeSelf)
		{
			var height = CalculateBannerHeight();
			if (_layoutElement != null)
			{
				_layoutElement.preferredHeight = height;
				_layoutElement.minHeight = height;
			}
			else if (_rectTransform != null)
			{
				_rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, height);
			}
		}
	}

	private void CheckSubsrition()
	{
		// Hides the object and removes this component when a subscription is owned, when no
		// tutorial manager was injected, or while TutorialManager.Activate is set.
		if (_iapManager.HasSubscription() || _tutorialManager == null || TutorialManager.Activate)
		{
			gameObject.SetActive(false);
			Destroy(this);
		}
	}

	private void OnBuySubscription(GameEnums.PaymentKeys key)
	{
		CheckSubsrition();
	}

	private void OnPaidBannerView(bool show)
	{
		if (_hideImageIfPaidBannerView && _backgroundImage != null)
			_backgroundImage.enabled = !show;
	}

	void OnDestroy()
	{
		_onBuySubscriptionSignal.Unlisten(OnBuySubscription);
		if (_paidBannerViewSignal != null)
			_paidBannerViewSignal.Unlisten(OnPaidBannerView);
	}

	private float CalculateBannerHeight()
	{
		var height = 0f;
		if (DisplayInfo.IsTablet)
		{
			height = 93f;
		}
		else
		{
			height = 53f;
		}

		var density = DisplayInfo.Density;
		var parentScaler = GetComponentInParent<CanvasScaler>();
		// With Expand matching this uses canvas width per screen pixel, otherwise canvas height
		// per pixel; for example, a 1080-wide canvas on a 2160-pixel screen gives 0.5, so 53 ×
		// density 2 × 0.5 = 53.
		var multiply = parentScaler.screenMatchMode == CanvasScaler.ScreenMatchMode.Expand ?
			parentScaler.GetComponent<RectTransform>().rect.width / Screen.width
			: parentScaler.GetComponent<RectTransform>().rect.height / Screen.height;
		height *= density * multiply;

		return height;
	}
}

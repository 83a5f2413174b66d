/*
 * Mirrors a RectTransform horizontally for inverted locales, with one flag each deciding whether
 * the anchors, anchored position, x scale and pivot are flipped.
 */
using UnityEngine;
using Zenject;

[RequireComponent(typeof(RectTransform))]
public class UILocalizationPivot : UILocalizationAbstract
{
	[SerializeField]
	private RectTransform _rect = null;

	[SerializeField]
	private bool _rectAnchor = true;
	
	[SerializeField]
	private bool _position = true;
	
	[SerializeField]
	private bool _scale = true;
	
	[SerializeField]
	private bool _pivot = true;

	protected override void Localize()
	{
		if(_rectAnchor)
		{
			_rect.anchorMin = _localizationManager.GetRectAnchor(_rect.anchorMin);
			_rect.anchorMax = _localizationManager.GetRectAnchor(_rect.anchorMax);
		}

		if(_position)
		{
			_rect.anchoredPosition = _localizationManager.GetRectAnchoredPosition(_rect.anchoredPosition);
		}

		if(_scale)
		{
			var scale = _localizationManager.GetRectScale(_rect.localScale);
			// The manager returns only x and y, so z is taken from the current scale.
			_rect.localScale = new Vector3(scale.x, scale.y, _rect.localScale.z);
		}

		if(_pivot)
		{
			// The pivot uses the same 1 - x mirror as the anchors, so a pivot x of 0 becomes 1.
			_rect.pivot = _localizationManager.GetRectAnchor(_rect.pivot);
		}
	}
}

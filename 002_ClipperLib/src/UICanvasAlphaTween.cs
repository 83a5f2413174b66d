/*
 * Tweens a CanvasGroup's alpha from its starting alpha to a finish alpha, and can make the group
 * interactable and raycast-blocking only when fully visible.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class UICanvasAlphaTween : UITweener<CanvasGroup, float>
{
	[SerializeField]
	bool _controlRaycasts;

	public override void OnTween(float time)
	{
		_obj.alpha = GetValue(time);
		CheckRaycasts();
	}

	protected override float GetTimeValue()
	{
		// Equal start and finish leave no distance to divide by; the target is then at its finish.
		if (_currentStartValue == _currentFinishValue)
			return 1;
		// Progress is recovered from the current alpha: start 0, finish 1 and alpha 0.25 give 1 -
		// 0.75/1 = 0.25.
		return 1 - Mathf.Abs(GetCurrentValue() - _currentFinishValue) / Mathf.Abs(_currentStartValue - _currentFinishValue);
	}

	protected override float GetValue(float time)
	{
		return Mathf.Lerp(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
	}

	protected override float GetCurrentValue()
	{
		return _obj.alpha;
	}

	public override void Reset()
	{
		base.Reset();
		CheckRaycasts();
	}

	protected virtual void CheckRaycasts()
	{
		// Between 0 and 1 the flags keep their last state, so they switch only at the two ends.
		if (_controlRaycasts)
		{
			if (_obj.alpha <= 0)
				_obj.interactable = _obj.blocksRaycasts = false;
			else if (_obj.alpha >= 1)
				_obj.interactable = _obj.blocksRaycasts = true;
		}
	}
}

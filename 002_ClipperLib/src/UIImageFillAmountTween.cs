using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UIImageFillAmountTween : UITweener<Image, float>
{
	public override void OnTween(float time)
	{
		_obj.fillAmount = GetValue(time);
	}

	protected override float GetTimeValue()
	{
		// Equal start and finish leave no distance to divide by; the target is then at its finish.
		if (_currentStartValue == _currentFinishValue)
			return 1;
		// Progress comes from the current fill. For example, start 0, finish 1 and fill 0.4 give
		// 0.4, so a replay continues mid-tween.
		return 1 - Mathf.Abs(GetCurrentValue() - _currentFinishValue) / Mathf.Abs(_currentStartValue - _currentFinishValue);
	}

	protected override float GetValue(float time)
	{
		return Mathf.Lerp(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
	}

	protected override float GetCurrentValue()
	{
		return _obj.fillAmount;
	}
}

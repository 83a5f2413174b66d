using UnityEngine;

public class UIRectTransformTweenScale : UIRectTransformTween<Vector2>
{
	public override void OnTween(float time)
	{
		// Animates sizeDelta, the size relative to the anchors, not localScale.
		_obj.sizeDelta = GetValue(time);
	}

	protected override float GetTimeValue()
	{
		// Equal start and finish leave no distance to divide by; the target is then at its finish.
		if (_currentStartValue == _currentFinishValue)
			return 1;
		return 1 - Vector2.Distance(GetCurrentValue(), _currentFinishValue) / Vector2.Distance(_currentStartValue, _currentFinishValue);
	}

	protected override Vector2 GetValue(float time)
	{
		if (_unclamped)
		{
			// Unclamped lets overshooting curves push past the finish size.
			return Vector2.LerpUnclamped(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
		}
		return Vector2.Lerp(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
	}

	protected override Vector2 GetCurrentValue()
	{
		return _obj.sizeDelta;
	}
}

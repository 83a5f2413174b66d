using UnityEngine;

public class UIRectTransformTweenPositition : UIRectTransformTween<Vector2>
{
	public override void OnTween(float time)
	{
		_obj.anchoredPosition = GetValue(time);
	}

	protected override float GetTimeValue()
	{
		// Equal start and finish leave no distance to divide by; the target is then at its finish.
		if (_currentStartValue == _currentFinishValue)
			return 1;
		// A value of 1 means the anchored position has reached the finish.
		return 1 - Vector2.Distance(GetCurrentValue(), _currentFinishValue) / Vector2.Distance(_currentStartValue, _currentFinishValue);
	}

	protected override Vector2 GetValue(float time)
	{
		// Unclamped lets curve values outside 0–1 overshoot, so a curve value of 1.1 goes 10% past
		// the finish.
		if (_unclamped)
		{
			return Vector2.LerpUnclamped(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
		}

		return Vector2.Lerp(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
	}

	protected override Vector2 GetCurrentValue()
	{
		return _obj.anchoredPosition;
	}
}

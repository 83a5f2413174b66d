using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(MaskableGraphic))]
public class UIImageColorTween : UITweener<MaskableGraphic, Color>
{
	public override void OnTween(float time)
	{
		_obj.color = GetValue(time);
	}

	protected override float GetTimeValue()
	{
		// Equal start and finish leave no distance to divide by; the target is then at its finish.
		if (_currentStartValue == _currentFinishValue)
			return 1;
		// Treats the color as a 4D vector: the distance left to the finish over the total
		// distance, so 1 means arrived.
		return 1 - Vector4.Distance(GetCurrentValue(), _currentFinishValue) / Vector4.Distance(_currentStartValue, _currentFinishValue);
	}

	protected override Color GetValue(float time)
	{
		return Color.Lerp(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
	}

	protected override Color GetCurrentValue()
	{
		return _obj.color;
	}
}

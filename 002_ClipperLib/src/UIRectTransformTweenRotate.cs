/// <summary>
/// Tweens the object's Euler angles from their starting value to a finish value by spherical
/// interpolation of the angle vectors, unclamped if set. It recovers progress from the distance
/// left to the finish as a share of the full distance.
/// </summary>
public class UIRectTransformTweenRotate : UIRectTransformTween<UnityEngine.Vector3>
{
	public override void OnTween(float time)
	{
		_obj.transform.eulerAngles = GetValue(time);
	}

	protected override float GetTimeValue()
	{
		if (_currentStartValue == _currentFinishValue)
			return _time;

		return 1 - UnityEngine.Vector3.Distance(GetCurrentValue(), _currentFinishValue) / UnityEngine.Vector3.Distance(_currentStartValue, _currentFinishValue);
	}

	protected override UnityEngine.Vector3 GetValue(float time)
	{
		if (_unclamped)
		{
			return UnityEngine.Vector3.SlerpUnclamped(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
		}
		return UnityEngine.Vector3.Slerp(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
	}

	protected override UnityEngine.Vector3 GetCurrentValue()
	{
		return _obj.transform.eulerAngles;
	}
}

/*
 * Base for component tweens, in which a subclass maps a time, normally 0 to 1, to a value of type
 * U and applies it to the target component T. Awake records the target's current value as the
 * start, or disables the tweener if no target is set, and Start plays forward when _startOnAwake
 * is set. A coroutine runs on this component or on a given CoroutineManager. It moves the time
 * toward a finish time at 1/_time per second, then loops or stops there, and disabling the
 * component stops the tween and resets it.
 */
using System.Collections;
using UnityEngine;

public abstract class UITweener<T, U> : MonoBehaviour, IUITweener where T : Component
{
	public float Value { get { return _currentTimeValue; } }
	public bool Active { get { return _currentCoroutine != null; } }

	[SerializeField]
	protected bool _startOnAwake = true;

	[SerializeField]
	protected T _obj = default(T);

	[SerializeField]
	protected AnimationCurve _speedCurve = new AnimationCurve();

	[SerializeField]
	protected float _time = 1f;

	[SerializeField]
	protected bool _loop = false;

	[SerializeField]
	protected bool _unclamped = false;

	[SerializeField]
	protected U _finishValue = default(U);

	[SerializeField]
	protected float _delay = 0;

	/// <summary>
	/// Tween progress, 0 at the start value and 1 at the finish, which is exposed through Value.
	/// </summary>
	protected float _currentTimeValue;
	protected Coroutine _currentCoroutine;
	protected U _startValue;
	protected U _currentStartValue;
	protected U _currentFinishValue;
	protected CoroutineManager _coroutineManager;

	protected virtual void Awake()
	{
		if (_obj == null)
		{
			enabled = false;
			return;
		}
		InitializeValues();
	}

	protected virtual void Start()
	{
		if (_startOnAwake)
			Play(true);
	}

	protected virtual void OnDisable()
	{
		if (Active)
			Stop(true);
	}

	public virtual void Play(bool forward = true, CoroutineManager coroutineManager = null)
	{
		// Kept so that Stop and StartTween stop the coroutine on the same runner that started it.
		// Null means this component. A running tween is stopped on its runner before it changes.
		Stop();
		_coroutineManager = coroutineManager;

		_currentTimeValue = GetTimeValue();
		StartTween(forward, forward ? 1 : 0);
	}

	public virtual void Play(float time)
	{
		_currentTimeValue = GetTimeValue();
		// Direction follows the target time: with current progress 0.3, a time of 0.8 plays
		// forward and a time of 0.1 plays backward.
		bool forward = time > _currentTimeValue;

		StartTween(forward, time);
	}

	public virtual void Stop(bool reset = false)
	{
		if (Active)
		{
			if (_coroutineManager != null)
				_coroutineManager.StopCoroutine(_currentCoroutine);
			else
				StopCoroutine(_currentCoroutine);

			_currentCoroutine = null;
		}

		if (reset)
		{
			Reset();
		}
	}

	/// <summary>
	/// Returns the target to its start value by applying time 0.
	/// </summary>
	public virtual void Reset()
	{
		_currentTimeValue = 0;
		OnTween(_currentTimeValue);
	}

	protected virtual void StartTween(bool forward, float finishTime)
	{
		if (Active)
		{
			if (_coroutineManager != null)
				_coroutineManager.StopCoroutine(_currentCoroutine);
			else
				StopCoroutine(_currentCoroutine);
		}

		// Coroutines cannot start on an inactive object, so nothing runs then; this component runs
		// its own only while its parents are active too.
		if (_coroutineManager != null ? gameObject.activeSelf : gameObject.activeInHierarchy)
		{
			if (_coroutineManager != null)
				_currentCoroutine = _coroutineManager.StartCoroutine(TweenCoroutine(forward, finishTime));
			else
				_currentCoroutine = StartCoroutine(TweenCoroutine(forward, finishTime));

			// With no delay, a tween that starts at its finish ends inside StartCoroutine, before
			// its handle is stored, so the handle is dropped.
			if (_delay <= 0.001f && !_loop && (forward ? _currentTimeValue > finishTime : _currentTimeValue < finishTime))
				_currentCoroutine = null;
		}
	}

	protected virtual IEnumerator TweenCoroutine(bool forward, float finishTime)
	{
		if (_delay > 0.001f)
			yield return new WaitForSeconds(_delay);

		while (true)
		{
			if (forward)
				_currentTimeValue += Time.deltaTime / _time;
			else
				_currentTimeValue -= Time.deltaTime / _time;

			OnTween(_currentTimeValue);

			if (forward && _currentTimeValue > finishTime || !forward && _currentTimeValue < finishTime)
			{
				if (_loop)
				{
					// A loop restarts one frame's step into the next pass, from 0 going forward or
					// from 1 going backward, rather than at the finish time.
					_currentTimeValue = forward ? Time.deltaTime / _time : 1 - Time.deltaTime / _time;

					if (_delay > 0.001f)
						yield return new WaitForSeconds(_delay);
				}
				else
					break;
			}

			yield return null;
		}

		// Cleared on a normal end so that Active reports false.
		_currentCoroutine = null;
	}

	public virtual void InitializeValues()
	{
		_startValue = _currentStartValue = GetCurrentValue();
		_currentFinishValue = _finishValue;
	}

	/// <summary>
	/// Stops any run and makes the target's present value the new start, so later plays go from
	/// here to the new finish.
	/// </summary>
	public virtual void SetFinishValue(U value)
	{
		Stop();
		_finishValue = value;
		InitializeValues();
	}

	public virtual U GetFinishValue()
	{
		return _finishValue;
	}

	public abstract void OnTween(float time);
	protected abstract U GetValue(float time);
	protected abstract float GetTimeValue();
	protected abstract U GetCurrentValue();
}

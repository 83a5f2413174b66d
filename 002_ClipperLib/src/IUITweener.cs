/// <summary>
/// What every UITweener offers whatever its target and value types: playing, stopping and the
/// 0–1 progress.
/// </summary>
public interface IUITweener
{
    float Value { get; }
    bool Active { get; }

    void Play(bool forward = true, CoroutineManager coroutineManager = null);
    void Play(float time);
    void Stop(bool reset = false);
    void Reset();
    void OnTween(float time);
}

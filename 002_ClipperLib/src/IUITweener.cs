/// <summary>
/// What every UITweener is, whatever its target and value types.
/// </summary>
public interface IUITweener
{
}

using Zenject;

/// <summary>
/// Carries the count of unread support replies.
/// </summary>
public class OnZendeskMessageCountUpdateSignal : Signal<OnZendeskMessageCountUpdateSignal, int> { }

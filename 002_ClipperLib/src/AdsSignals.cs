/*
 * Declares two Zenject signals that carry no data, one for a rewarded video loading and one for it
 * being shown.
 */
using Zenject;

public class OnRewardedVideoLoadedSignal : Signal<OnRewardedVideoLoadedSignal> { }
public class OnRewardedVideoShowSignal : Signal<OnRewardedVideoShowSignal> { }

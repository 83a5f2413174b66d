/*
 * Declares a Zenject signal whose Fire passes one bool to listeners.
 */
using Zenject;

public class PaidBannerViewSignal : Signal<PaidBannerViewSignal, bool> { }

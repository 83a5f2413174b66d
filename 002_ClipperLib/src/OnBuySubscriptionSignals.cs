/*
 * Declares the subscription purchase signals: buy requests and successes carry a
 * GameEnums.PaymentKeys value, errors carry nothing, and IAP initialization carries a bool.
 */
using Zenject;

public class OnBuySubscriptionSignal : Signal<OnBuySubscriptionSignal, GameEnums.PaymentKeys> { }
public class OnBuySubscriptionSuccessfulSignal : Signal<OnBuySubscriptionSuccessfulSignal, GameEnums.PaymentKeys> { }
public class OnBuySubscriptionErrorSignal : Signal<OnBuySubscriptionErrorSignal> { }
public class IAPInitializeSignal : Signal<IAPInitializeSignal, bool> { }

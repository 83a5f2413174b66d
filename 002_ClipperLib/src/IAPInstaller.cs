/*
 * Binds the in-app purchase manager and the subscription result banner, reusing each one's
 * existing static Instance with queued injection or else creating it eagerly. The manager is then
 * a container-built object and the banner comes from its prefab resource. Also declares the
 * subscription buy, success and error signals and the IAP initialize signal, whose payloads are
 * set in OnBuySubscriptionSignals.
 */
using Zenject;

public class IAPInstaller : MonoInstaller<AdsInstaller>
{
    public override void InstallBindings()
    {
        if (IAPManager.Instance != null)
        {
            Container.BindInterfacesAndSelfTo<IAPManager>().FromInstance(IAPManager.Instance).AsSingle();
            Container.QueueForInject(IAPManager.Instance);
        }
        else
        {
            Container.BindInterfacesAndSelfTo<IAPManager>().AsSingle().NonLazy();
        }

        if (UISubscriptionResultBanner.Instance != null)
        {
            Container.BindInterfacesAndSelfTo<UISubscriptionResultBanner>().FromInstance(UISubscriptionResultBanner.Instance).AsSingle();
            Container.QueueForInject(UISubscriptionResultBanner.Instance);
        }
        else
        {
            Container.BindInterfacesAndSelfTo<UISubscriptionResultBanner>().FromComponentInNewPrefabResource("UISubscriptionResultBanner").AsSingle().NonLazy();
        }

        Container.DeclareSignal<OnBuySubscriptionSuccessfulSignal>();
        Container.DeclareSignal<OnBuySubscriptionSignal>();
        Container.DeclareSignal<OnBuySubscriptionErrorSignal>();
        Container.DeclareSignal<IAPInitializeSignal>();
    }
}

/*
 * Binds the paid banner UI, reusing an existing static Instance with queued injection or else
 * instantiating its prefab resource eagerly. Also declares the banner-view signal, which carries a
 * bool.
 */
using Zenject;

public class BannersInstaller : MonoInstaller<GlobalInstaller>
{
    public override void InstallBindings()
    {
        if (UIPaidBanner.Instance != null)
        {
            Container.BindInterfacesAndSelfTo<UIPaidBanner>().FromInstance(UIPaidBanner.Instance).AsSingle();
            Container.QueueForInject(UIPaidBanner.Instance);
        }
        else
        {
            Container.BindInterfacesAndSelfTo<UIPaidBanner>().FromComponentInNewPrefabResource(UIPaidBanner.PrefabName).AsSingle().NonLazy();
        }

        Container.DeclareSignal<PaidBannerViewSignal>();
    }
}

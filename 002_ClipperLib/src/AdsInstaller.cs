/*
 * Registers the ads manager with the container. An existing static Instance is bound and queued
 * for field injection; otherwise the manager is built from its prefab resource when first
 * requested. Also declares the rewarded-video signals.
 */
using Zenject;

public class AdsInstaller : MonoInstaller<AdsInstaller>
{
    public override void InstallBindings()
    {
        if (AdsManager.Instance != null)
        {
            Container.BindInterfacesAndSelfTo<AdsManager>().FromInstance(AdsManager.Instance).AsSingle();
            Container.QueueForInject(AdsManager.Instance);
        }
        else
        {
            Container.BindInterfacesAndSelfTo<AdsManager>().FromComponentInNewPrefabResource(AdsManager.PrefabName).AsSingle();
        }

        Container.DeclareSignal<OnRewardedVideoLoadedSignal>();
        Container.DeclareSignal<OnRewardedVideoShowSignal>();
    }
}

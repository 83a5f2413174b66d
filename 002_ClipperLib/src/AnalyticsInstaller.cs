/*
 * Binds the analytics and Zendesk managers as container singletons. Each one either reuses its
 * existing static Instance, which is then queued so its [Inject] members get filled, or is created
 * eagerly through NonLazy as a component on a new GameObject. Also declares the Zendesk
 * message-count signal.
 */
using Zenject;

public class AnalyticsInstaller : MonoInstaller<AnalyticsInstaller>
{
    public override void InstallBindings()
    {
        if (AnalyticsManager.Instance != null)
        {
            Container.BindInterfacesAndSelfTo<AnalyticsManager>().FromInstance(AnalyticsManager.Instance).AsSingle();
            Container.QueueForInject(AnalyticsManager.Instance);
        }
        else
        {
            Container.BindInterfacesAndSelfTo<AnalyticsManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
        }

        if (ZendeskManager.Instance != null)
        {
            Container.BindInterfacesAndSelfTo<ZendeskManager>().FromInstance(ZendeskManager.Instance).AsSingle();
            Container.QueueForInject(ZendeskManager.Instance);
        }
        else
        {
            Container.BindInterfacesAndSelfTo<ZendeskManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
        }

        Container.DeclareSignal<OnZendeskMessageCountUpdateSignal>();
    }
}

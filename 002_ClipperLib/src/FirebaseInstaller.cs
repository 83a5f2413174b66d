using Zenject;

/// <summary>
/// The managers are created at install time because of NonLazy.
/// </summary>
public class FirebaseInstaller : MonoInstaller<GlobalInstaller>
{
    public override void InstallBindings()
    {
        // Bound before FirebaseManager so it listens before a later scene's FirebaseManager fires.
        Container.BindInterfacesAndSelfTo<RemoteConfigManager>().AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<FirebaseManager>().AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<DatabaseManager>().AsSingle().NonLazy();

        // Fired with a bool.
        Container.DeclareSignal<FirebaseInitializeSignal>();
    }
}

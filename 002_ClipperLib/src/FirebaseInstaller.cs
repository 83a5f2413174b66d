using Zenject;

/// <summary>
/// Both managers are created at install time because of NonLazy.
/// </summary>
public class FirebaseInstaller : MonoInstaller<GlobalInstaller>
{
    public override void InstallBindings()
    {
        Container.BindInterfacesAndSelfTo<FirebaseManager>().AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<DatabaseManager>().AsSingle().NonLazy();

        // Fired with a bool.
        Container.DeclareSignal<FirebaseInitializeSignal>();
    }
}

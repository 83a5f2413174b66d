/*
 * Registers app-wide services: MonoBehaviour and coroutine hosts, the scene loader, localization,
 * user prefs, native popups, the back button, runtime config and the splash screen. A type with a
 * static Instance is bound to that object when it exists and queued for injection, so its [Inject]
 * members are filled without creating a duplicate. Otherwise a fresh instance is made, either by
 * the container or from a new GameObject or prefab. NonLazy entries are built at install time and
 * the rest on first resolve.
 */
using Zenject;

public class GlobalInstaller : MonoInstaller<GlobalInstaller>
{
    public override void InstallBindings()
    {
        // MonoBehaviourManager.Instance creates and initializes the one instance on its first read.
        Container.BindInterfacesAndSelfTo<MonoBehaviourManager>().FromInstance(MonoBehaviourManager.Instance).AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<CoroutineManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

        Container.BindInterfacesAndSelfTo<SceneLoader>().FromNewComponentOnNewGameObject().AsSingle();

        if (LocalizationManager.Instance != null)
        {
            Container.BindInterfacesAndSelfTo<LocalizationManager>().FromInstance(LocalizationManager.Instance).AsSingle();
            Container.QueueForInject(LocalizationManager.Instance);
        }
        else
        {
            Container.BindInterfacesAndSelfTo<LocalizationManager>().AsSingle().NonLazy();
        }

        Container.BindInterfacesAndSelfTo<UserPrefsManager>().AsSingle();
        Container.BindInterfacesAndSelfTo<NativePopupManager>().AsSingle();
        Container.BindInterfacesAndSelfTo<BackButtonManager>().AsSingle();

        Container.BindInterfacesAndSelfTo<RuntimeGameConfig>().FromInstance(RuntimeGameConfig.Instance).AsSingle().NonLazy();
        Container.QueueForInject(RuntimeGameConfig.Instance);

        if (UISplashScreen.Instance != null)
        {
            Container.BindInterfacesAndSelfTo<UISplashScreen>().FromInstance(UISplashScreen.Instance).AsSingle();
            Container.QueueForInject(UISplashScreen.Instance);
        }
        else
        {
            Container.BindInterfacesAndSelfTo<UISplashScreen>().FromComponentInNewPrefabResource("UISplashScreen").AsSingle().NonLazy();
        }
    }
}

/*
 * Eagerly creates the InitializeManager and IAPManager singletons at install time and declares the
 * IAP initialize signal.
 */
using Zenject;

public class InitializeInstaller : MonoInstaller<InitializeInstaller>
{
    public override void InstallBindings()
    {
        Container.BindInterfacesAndSelfTo<InitializeManager>().AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<IAPManager>().AsSingle().NonLazy();

        Container.DeclareSignal<IAPInitializeSignal>();
    }
}

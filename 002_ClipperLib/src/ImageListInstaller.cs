/*
 * Sets up the image list container. ScreenManager is bound lazily and the premium image banner is
 * instantiated from its prefab resource at install time. It also declares the signals for image
 * enabling, list drags, item selection, image loading, sharing zoom in and out with their finish
 * events, the sharing menu and continuing coloring.
 */
using Zenject;

public class ImageListInstaller : MonoInstaller<GlobalInstaller>
{
    public override void InstallBindings()
    {
        Container.BindInterfacesAndSelfTo<ScreenManager>().AsSingle();
        Container.BindInterfacesAndSelfTo<UIPremiumImageBanner>().FromComponentInNewPrefabResource("UIPremiumImageBanner").AsSingle().NonLazy();

        Container.DeclareSignal<OnUIImageEnableSignal>();

        Container.DeclareSignal<OnUIImageListEndDragSignal>();
        Container.DeclareSignal<OnUIImageListStartDragSignal>();

        Container.DeclareSignal<OnUIImageItemSelectSignal>();

        Container.DeclareSignal<OnSharingZoominFinishedSignal>();
        Container.DeclareSignal<OnSharingZoomoutFinishedSignal>();
        Container.DeclareSignal<OnSharingZoominSignal>();
        Container.DeclareSignal<OnSharingZoomoutSignal>();
        Container.DeclareSignal<ShowSharingMenuWithImageSignal>();
        Container.DeclareSignal<ContinueColoringImageSignal>();
        Container.DeclareSignal<OnUIImageLoadImageSignal>();
    }
}

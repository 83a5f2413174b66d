/*
 * Zenject installer for the colouring scene that registers six services as single shared instances
 * and then declares the signals that services and views use to talk to each other. Each service
 * can be resolved by its own type and by every interface it implements. The signals must be
 * declared in this container before anything can subscribe to them or fire them.
 */
using Zenject;

/// <summary>
/// Binds the colouring scene's services and declares its signals.
/// </summary>
public class ViewerInstaller : MonoInstaller<ViewerInstaller>
{
    public override void InstallBindings()
    {
        // AsSingle gives one instance per container, shared across all of its bindings;
        // BindInterfacesAndSelfTo also exposes Zenject's lifecycle interfaces (IInitializable,
        // IDisposable and the like) on classes that implement them, so Zenject calls those hooks.
        Container.BindInterfacesAndSelfTo<ViewerCameraManager>().AsSingle();
        Container.BindInterfacesAndSelfTo<TutorialManager>().AsSingle();
        Container.BindInterfacesAndSelfTo<VibroManager>().AsSingle();
        Container.BindInterfacesAndSelfTo<ScreenCaptureManager>().AsSingle();
        Container.BindInterfacesAndSelfTo<VideoRecorder>().AsSingle();
        Container.BindInterfacesAndSelfTo<ViewerManager>().AsSingle();

        Container.DeclareSignal<SaveDataSignal>();
        Container.DeclareSignal<EndViewerSignal>();
        Container.DeclareSignal<ProgressImageSignal>();
        Container.DeclareSignal<CompleteImageSignal>();
        Container.DeclareSignal<UnlockMusicSignal>();
        Container.DeclareSignal<AddMagicItemSignal>();
        Container.DeclareSignal<PlayViewerTweenSignal>();
        Container.DeclareSignal<PlayResultSignal>();
        Container.DeclareSignal<FindLayerImageBySymbolSignal>();
        Container.DeclareSignal<ColoringReplayPlaySignal>();
        Container.DeclareSignal<ColoringReplayStopSignal>();
        Container.DeclareSignal<ColoringReplayFinishSignal>();
        Container.DeclareSignal<SetSymbolSignal>();
        Container.DeclareSignal<ActionLayerImageSignal>();
        Container.DeclareSignal<UseSymbolSignal>();
        Container.DeclareSignal<ProgressSymbolSignal>();
        Container.DeclareSignal<CameraZoomSignal>();
        Container.DeclareSignal<ShowSharingMenuSignal>();
        Container.DeclareSignal<PlayClickAudioClipSignal>();
    }
}

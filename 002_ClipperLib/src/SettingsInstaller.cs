/*
 * Declares only the image list start-drag and end-drag signals in this container.
 */
using Zenject;

public class SettingsInstaller : MonoInstaller<SettingsInstaller>
{
    public override void InstallBindings()
    {
        Container.DeclareSignal<OnUIImageListEndDragSignal>();
        Container.DeclareSignal<OnUIImageListStartDragSignal>();
    }
}

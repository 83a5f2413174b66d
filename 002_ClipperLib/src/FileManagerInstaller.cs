/*
 * Binds FileManager and StorageManager as lazily created singletons, each also under all its
 * interfaces.
 */
using Zenject;

public class FileManagerInstaller : MonoInstaller
{
    public override void InstallBindings()
    {
        Container.BindInterfacesAndSelfTo<FileManager>().AsSingle();
        Container.BindInterfacesAndSelfTo<StorageManager>().AsSingle();
    }
}

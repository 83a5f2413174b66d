/*
 * Binds the audio manager, reusing an existing static Instance with queued injection or else
 * instantiating its prefab resource eagerly at install time. Also declares the play and stop audio
 * clip signals.
 */
using Zenject;

public class AudioInstaller : MonoInstaller<AudioInstaller>
{
    public override void InstallBindings()
    {
        if (AudioManager.Instance != null)
        {
            Container.BindInterfacesAndSelfTo<AudioManager>().FromInstance(AudioManager.Instance).AsSingle();
            Container.QueueForInject(AudioManager.Instance);
        }
        else
        {
            Container.BindInterfacesAndSelfTo<AudioManager>().FromComponentInNewPrefabResource(AudioManager.PrefabName).AsSingle().NonLazy();
        }

        Container.DeclareSignal<OnPlayAudioClipSignal>();
        Container.DeclareSignal<OnStopAudioClipSignal>();
    }
}

/*
 * Plays sound effects as one-shots and a single music clip, both through one AudioSource, and
 * follows the sound and music settings. Each named sound is throttled, so it cannot restart until
 * its previous play has finished. Music start and stop are broadcast as signals, and the singleton
 * instance is kept across scene loads.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

[RequireComponent(typeof(AudioListener))]
[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoBehaviour, IInitializable, System.IDisposable
{
    public const string PrefabName = "AudioManager";

    private static AudioManager _instance;
    public static AudioManager Instance
    {
        get { return _instance; }
    }

    [SerializeField]
    private AudioListener _audioListener;
    [SerializeField]
    private AudioSource _audioSource;

    [Inject]
    private GameConfig _gameConfig;
    [Inject]
    private RuntimeGameConfig _runtimeGameConfig;

    [Inject]
    private OnPlayAudioClipSignal _onPlayAudioClipSignal;
    [Inject]
    private OnStopAudioClipSignal _onStopAudioClipSignal;

    /// <summary>
    /// Maps each sound to the unscaled time until which new plays of it are ignored.
    /// </summary>
    private Dictionary<GameEnums.Sounds, float> _currentSounds = new Dictionary<GameEnums.Sounds, float>();

    public void Initialize()
    {
        // Only the first instance to initialize becomes the singleton and survives scene loads.
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public void Dispose()
    {
        StopAudio();
    }

    public void PlayOneShot(GameEnums.Sounds sound)
    {
        if (_gameConfig.Sounds.ContainsKey(sound))
        {
            if (_currentSounds.ContainsKey(sound))
            {
                // For example, a 0.5-second clip played at unscaled time 10 blocks replays until
                // after 10.5. The check is inclusive, so a null clip, stamped with the current
                // time, blocks repeats within the same frame.
                if (_currentSounds[sound] >= Time.unscaledTime)
                {
                    return;
                }
            }
            else
            {
                _currentSounds.Add(sound, 0);
            }

            var clip = _gameConfig.Sounds[sound];
            // The stamp is set even when sound is off, because the settings check happens in the
            // clip overload.
            _currentSounds[sound] = Time.unscaledTime + (clip != null ? clip.length : 0f);
            if (clip != null)
            {
                PlayOneShot(clip);
            }
        }
    }

    private void PlayOneShot(AudioClip clip)
    {
        if (_runtimeGameConfig.Settings.Sounds && clip != null)
        {
            _audioSource.PlayOneShot(clip);
        }
    }

    public void PlayAudio(AudioClip clip)
    {
        if (clip != null)
        {
            // When music is off, the clip does not play but the play signal still fires.
            if (_runtimeGameConfig.Settings.Musics)
            {
                if (_audioSource.clip != null)
                {
                    _audioSource.Stop();
                }
                _audioSource.clip = clip;
                _audioSource.Play();
            }
            _onPlayAudioClipSignal.Fire(clip);
        }
    }

    public bool StopAudio(AudioClip clip)
    {
        // Matches only the clip currently assigned; the signal fires and true is returned even
        // when a disabled listener means the source was not stopped.
        if (_audioSource != null && _audioSource.clip == clip)
        {
            if (_audioListener != null && _audioListener.enabled)
            {
                _audioSource.Stop();
            }
            if (_onStopAudioClipSignal != null)
            {
                _onStopAudioClipSignal.Fire(clip);
            }
            return true;
        }
        return false;
    }

    private void StopAudio()
    {
        if (_audioListener.enabled && _audioSource.clip != null)
        {
            _audioSource.Stop();
            // With the clip cleared, Pause and UnPause do nothing afterwards.
            _audioSource.clip = null;
        }
    }

    public void Pause()
    {
        if (_audioListener.enabled && _audioSource.clip != null)
        {
            _audioSource.Pause();
        }
    }

    public void UnPause()
    {
        if (_audioListener.enabled && _audioSource.clip != null)
        {
            _audioSource.UnPause();
        }
    }
}

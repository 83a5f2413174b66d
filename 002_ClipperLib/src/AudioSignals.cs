using Zenject;
using UnityEngine;

public class OnPlayAudioClipSignal : Signal<OnPlayAudioClipSignal, AudioClip> { }
public class OnStopAudioClipSignal : Signal<OnStopAudioClipSignal, AudioClip> { }
/// <summary>
/// Carries the key of the music track clicked.
/// </summary>
public class PlayClickAudioClipSignal : Signal<PlayClickAudioClipSignal, string> { }

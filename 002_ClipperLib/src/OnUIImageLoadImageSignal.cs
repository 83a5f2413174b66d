/*
 * Declares a Zenject signal whose Fire passes one Texture to listeners.
 */
using Zenject;
using UnityEngine;

public class OnUIImageLoadImageSignal : Signal<OnUIImageLoadImageSignal, Texture> { }

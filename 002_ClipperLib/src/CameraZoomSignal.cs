/*
 * Declares a Zenject signal whose Fire passes one float to listeners.
 */
using Zenject;

public class CameraZoomSignal : Signal<CameraZoomSignal, float> { }

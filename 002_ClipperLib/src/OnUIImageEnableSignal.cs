/*
 * Declares a Zenject signal whose Fire passes one string to listeners.
 */
using Zenject;

public class OnUIImageEnableSignal : Signal<OnUIImageEnableSignal, string> { }

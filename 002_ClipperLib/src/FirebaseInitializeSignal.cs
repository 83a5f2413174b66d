/*
 * Declares a Zenject signal whose Fire passes one bool to listeners.
 */
using Zenject;

public class FirebaseInitializeSignal : Signal<FirebaseInitializeSignal, bool> { }

/*
 * Declares a Zenject signal passing a UIImageItem, a Texture and a bool to listeners.
 */
using Zenject;
using UnityEngine;

public class OnUIImageItemSelectSignal : Signal<OnUIImageItemSelectSignal, UIImageItem, Texture, bool> { }

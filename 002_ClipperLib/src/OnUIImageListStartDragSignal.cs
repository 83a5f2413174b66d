/*
 * Declares a Zenject signal whose Fire passes a GameEnums.ImageListMode to listeners.
 */
using Zenject;

public class OnUIImageListStartDragSignal : Signal<OnUIImageListStartDragSignal, GameEnums.ImageListMode> { }

/*
 * Declares a Zenject signal whose Fire passes a GameEnums.ImageListMode to listeners.
 */
using Zenject;

public class OnUIImageListEndDragSignal : Signal<OnUIImageListEndDragSignal, GameEnums.ImageListMode> { }

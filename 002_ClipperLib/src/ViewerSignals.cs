/*
 * Declares the viewer's signal types, each fixing what Fire passes to listeners: nothing, a float,
 * a callback, or a symbol type with a uint. ViewerManager fires EndViewerSignal when the
 * load-error popup is confirmed, and fires PlayViewerTweenSignal once the splash screen hides.
 */
using Zenject;

public class SaveDataSignal : Signal<SaveDataSignal, System.Action> { }
public class EndViewerSignal : Signal<EndViewerSignal> { }
public class ProgressImageSignal : Signal<ProgressImageSignal, float> { }
public class CompleteImageSignal : Signal<CompleteImageSignal> { }
public class UnlockMusicSignal : Signal<UnlockMusicSignal, System.Action> { }
public class AddMagicItemSignal : Signal<AddMagicItemSignal, GameEnums.Symboltems, uint> { }
public class PlayViewerTweenSignal : Signal<PlayViewerTweenSignal> { }
public class PlayResultSignal : Signal<PlayResultSignal> { }
public class FindLayerImageBySymbolSignal : Signal<FindLayerImageBySymbolSignal, LayerSymbolItem, System.Action<LayerImageItem>> { }
public class ColoringReplayPlaySignal : Signal<ColoringReplayPlaySignal> { }
public class ColoringReplayStopSignal : Signal<ColoringReplayStopSignal> { }
public class ColoringReplayFinishSignal : Signal<ColoringReplayFinishSignal> { }

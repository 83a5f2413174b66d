/*
 * ViewerManager listens to SetSymbolSignal and fires UseSymbolSignal, plus ActionLayerImageSignal
 * with an image and its local tap point.
 */
using Zenject;
using UnityEngine;

public class SetSymbolSignal : Signal<SetSymbolSignal, LayerSymbolItem> { }
public class ActionLayerImageSignal : Signal<ActionLayerImageSignal, LayerImageItem, Vector3> { }
public class UseSymbolSignal : Signal<UseSymbolSignal, LayerSymbolItem> { }
public class ProgressSymbolSignal : Signal<ProgressSymbolSignal, LayerSymbolItem, float> { }

using Zenject;
using UnityEngine;

/// <summary>
/// Carries true to continue the saved picture, false to restart it.
/// </summary>
public class ContinueColoringImageSignal : Signal<ContinueColoringImageSignal, bool> { }
public class ShowSharingMenuSignal : Signal<ShowSharingMenuSignal, UISharingMenu.Status> { }
/// <summary>
/// Carries the status, the picture's texture and the list item's image object.
/// </summary>
public class ShowSharingMenuWithImageSignal : Signal<ShowSharingMenuWithImageSignal, UISharingMenu.Status, Texture2D, GameObject> { }
public class OnSharingZoominSignal : Signal<OnSharingZoominSignal> { }
public class OnSharingZoomoutSignal : Signal<OnSharingZoomoutSignal> { }
public class OnSharingZoominFinishedSignal : Signal<OnSharingZoominFinishedSignal> { }
public class OnSharingZoomoutFinishedSignal : Signal<OnSharingZoomoutFinishedSignal> { }

/*
 * Controls screen orientation and provides screen-scale helpers. SupportAllOrientation enables
 * every autorotation direction and calls back three frames later. ResetAutorotate forces Portrait
 * and waits until it applies. It then allows only upright portrait autorotation, sets AutoRotation
 * and calls its handler. GetScaleCoef is HorizontalResolution over aspect over ScaleCoef. Example:
 * 1080x1920 gives aspect 0.5625, then 3413.33, then a coefficient of about 1.00001.
 */
using System;
using System.Collections;
using UnityEngine;
using Zenject;

public class ScreenManager
{
    [Inject] private CoroutineManager _coroutineManager;

    private const float HorizontalResolution = 1920f;
    private const float ScaleCoef = 3413.299f;

    #region Orientation
    public void SupportAllOrientation(Action callback)
    {
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;
        
        _coroutineManager.StartCoroutine(SupportAllOrientationCoroutine(callback));
    }

    private IEnumerator SupportAllOrientationCoroutine(Action callback)
    {
        // Three null yields delay the callback by three frames after the flags change.
        yield return null;
        yield return null;
        yield return null; 
        callback();
    }

    public void ResetAutorotate(Action completeHandler = null)
    {
        _coroutineManager.StartCoroutine(ResetAutorotateCoroutine(completeHandler));
    }

    private IEnumerator ResetAutorotateCoroutine(Action completeHandler = null)
    {
        yield return null;
        // Forcing Portrait and waiting for it before enabling AutoRotation means the screen starts
        // upright, and with only portrait allowed it stays that way.
        Screen.orientation = ScreenOrientation.Portrait;
        yield return new WaitUntil(() => Screen.orientation == ScreenOrientation.Portrait);
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.orientation = ScreenOrientation.AutoRotation;

        if (completeHandler != null)
            completeHandler();
    }

    #endregion

    #region Scale

    public static float GetScreenAspect()
    {
        // Both values are cast to float first so the result keeps its fraction; values above 1
        // mean landscape.
        return (float)Screen.width/(float)Screen.height;
    }

    public static float GetScaleCoef()
    {
        return HorizontalResolution / GetScreenAspect() / ScaleCoef;
    }

    public static Rect GetSafeArea()
    {
        float x = 0f;
        float y = 0f;
        float width = Screen.width;
        float height = Screen.height;

        // The initial Screen size values are overwritten, so the result equals Screen.safeArea in
        // pixels.
        var rect = Screen.safeArea;
        x = rect.x;
        y = rect.y;
        width = rect.width;
        height = rect.height;
        return new Rect(x,y,width,height);
    }

    #endregion
}

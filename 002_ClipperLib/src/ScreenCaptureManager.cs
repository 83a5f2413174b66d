/*
 * Renders a camera into an enlarged render texture and copies a region of the requested size into
 * a new Texture2D. GetSize scales the request by 1/SizeKoef, and the copy starts at ZoneCoef of
 * that enlarged size. Example: 700x700 gives a 1000x1000 render texture, read from (142.857,
 * 142.857) for 700x700 pixels.
 */
using UnityEngine;
using Zenject;

public class ScreenCaptureManager
{
    [Inject] private CoroutineManager _coroutineManager;

    public const float SizeKoef = 0.7f;
    public const float ZoneCoef = 0.14285715f;
    private RenderTexture _renderTexture;

    /// <summary>
    /// resolution needs at least two elements: width, then height.
    /// </summary>
    public Texture2D OnScreenCaptureFromCamera(int[] resolution, Camera camera = null)
    {
        return OnScreenCaptureFromCamera(resolution[0], resolution[1], camera);
    }

    public Texture2D OnScreenCaptureFromCamera(int width, int height, Camera camera = null)
    {
        if (camera == null)
            camera = Camera.main;

        // A disabled camera is enabled just for the render and disabled again before returning.
        bool disabledWhenInvoking = !camera.enabled;
        if (disabledWhenInvoking)
        {
            camera.enabled = true;
        }

        int[] windowSize = GetSize(width, height);

        if (_renderTexture == null || _renderTexture.width != windowSize[0] || _renderTexture.height != windowSize[1])
        {
            _renderTexture = new RenderTexture(windowSize[0], windowSize[1], 24);
        }
        float[] startPoint = new float[] { windowSize[0] * ZoneCoef, windowSize[1] * ZoneCoef};

        camera.targetTexture = _renderTexture;
        // RGB24 with no alpha channel and no mipmaps.
        Texture2D textureResult = new Texture2D(width, height, TextureFormat.RGB24, false);
        camera.Render();
        // ReadPixels copies from RenderTexture.active, so it must be set first; both targets are
        // cleared afterwards so later rendering goes back to the screen.
        RenderTexture.active = _renderTexture;

        textureResult.ReadPixels(new Rect(startPoint[0], startPoint[1], textureResult.width, textureResult.height), 0, 0);
        camera.targetTexture = null;
        RenderTexture.active = null;
        Object.DestroyImmediate(_renderTexture);

        if (disabledWhenInvoking)
        {
            camera.enabled = false;
        }

        return textureResult;
    }

    public static int[] GetSize(int width, int height)
    {
        // The int casts truncate; 700/0.7f comes out at 1000.
        int[] result = new int[]
        {
            (int)(width / SizeKoef),
            (int)(height / SizeKoef)
        };
        return result;
    }
}

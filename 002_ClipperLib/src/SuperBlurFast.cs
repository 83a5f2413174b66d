/*
 * Blurs the camera image while fading the interpolation value, then keeps showing the last blurred
 * frame. Activate and Deactivate count nested requests, and the first and last of them call
 * SetStatus. SetStatus stops any running fade and starts a new one through the injected
 * CoroutineManager. While a fade runs, OnPreCull points the camera at a fresh downsampled texture
 * and OnPostRender blurs it according to renderMode. After the fade ends, OnPostRender only
 * redraws the kept texture.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

[RequireComponent(typeof(Camera))]
[AddComponentMenu("Effects/Super Blur Fast", -1)]
public class SuperBlurFast : SuperBlurBase
{
    [SerializeField] private Camera m_Camera;
    [SerializeField] private float _time = 1f;
    [SerializeField] private float _maxValue = 1f;
    [SerializeField] private MaskableGraphic _rawImage;
    [SerializeField] private float _minValue;

    [Inject] private CoroutineManager _coroutineManager;
    
    private RenderTexture rt;
    private Coroutine _currentCoroutine;
    private float _currentValue;
    private float _currentTime;

    /// <summary>
    /// Only the first Activate, and the Deactivate that brings this back to zero, start a fade.
    /// </summary>
    private int _countActivates;

    void Awake()
    {
        // Stays off until SetStatus turns it on, so no camera callbacks run before the first
        // Activate.
        enabled = false;
    }
    
    /// <summary>
    /// The last blurred frame is kept for reuse while the component lives, so it goes back to the
    /// pool only here.
    /// </summary>
    void OnDestroy()
    {
        if (rt != null)
        {
            RenderTexture.ReleaseTemporary(rt);
        }
    }

    void OnPreCull()
    {
        if (blurMaterial == null || UIMaterial == null)
        {
            return;
        }
        
        // Frames are rendered again only while a fade runs, otherwise the kept rt is reused.
        if(_currentCoroutine == null)
            return;

        // For example, a 1920-wide screen with downsample 1 gives a 960-wide texture.
        int rtW = Screen.width >> downsample;
        int rtH = Screen.height >> downsample;

        if (rt != null)
        {
            RenderTexture.ReleaseTemporary(rt);
        }

        rt = RenderTexture.GetTemporary(rtW, rtH, 24, RenderTextureFormat.ARGB32);
        m_Camera.targetTexture = rt;
    }

    void OnPostRender()
    {
        if (blurMaterial == null || UIMaterial == null)
        {
            return;
        }

        // With no fade running, the last blurred texture is drawn again instead of a fresh frame.
        if (_currentCoroutine == null)
        {
            if (rt != null)
            {
                Graphics.Blit(rt, null, blurMaterial, 0);
                switch (renderMode)
                {
                    case RenderMode.UI:
                        Graphics.Blit(rt, null, blurMaterial, 0);
                        break;
                }
            }
            
            return;
        }
        
        m_Camera.targetTexture = null;
        
        switch (renderMode)
        {
            case RenderMode.Screen:
                Blur(rt, null);
                break;
            case RenderMode.UI:
                Blur(rt, rt);
                Graphics.Blit(rt, null, blurMaterial, 0);
                break;
            case RenderMode.OnlyUI:
                Blur(rt, rt);
                UIMaterial.SetTexture(Uniforms._BackgroundTexture, rt);
                break;
        }
    }
    
    public void Activate()
    {
        if (_countActivates++ == 0)
        {
            SetStatus(true);
        }
    }

    public void Deactivate()
    {
        // Calls made while disabled or with a zero count are ignored, so the count cannot go
        // negative.
        if (_countActivates > 0 && enabled)
        {
            if (--_countActivates == 0)
            {
                SetStatus(false);
            }
        }
    }
    
    public void ActivateOnlyRaw()
    {
        _rawImage.enabled = true;
    }

    public void DeactivateOnlyRaw()
    {
        if (_rawImage.enabled && _countActivates == 0)
            _rawImage.enabled = false;
    }

    private void SetStatus(bool activate)
    {
        if(_currentCoroutine != null)
            _coroutineManager.StopCoroutine(_currentCoroutine);
        
        // When deactivating, the component stays on so rendering continues through the fade-out,
        // and the callback turns it off at the end.
        enabled |= activate;
        _rawImage.enabled = activate;
        _currentCoroutine = _coroutineManager.StartCoroutine(
            SetStatusCoroutine(activate ? _maxValue : _minValue, () => { enabled = activate; }));
    }

    private IEnumerator SetStatusCoroutine(float value, System.Action callback = null)
    {
        _currentValue = interpolation;
        _currentTime = 0;
        // With _time 1, each frame adds deltaTime until the total passes 1. Lerp clamps a final
        // fraction above 1 to the target.
        while (_currentTime <= _time)
        {
            _currentTime += Time.deltaTime;
            interpolation = Mathf.Lerp(_currentValue, value, _currentTime / _time);
            yield return null;
        }
        yield return null;
        callback?.Invoke();
        _currentCoroutine = null;
    }
}

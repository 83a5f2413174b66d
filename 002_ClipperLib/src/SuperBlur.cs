using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[RequireComponent(typeof(Camera))]
[AddComponentMenu("Effects/Super Blur", -1)]
public class SuperBlur : SuperBlurBase
{
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (blurMaterial == null || UIMaterial == null)
        {
            return;
        }

        int rtW = source.width >> downsample;
        int rtH = source.height >> downsample;
        RenderTexture bufferrt = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);

        Graphics.Blit(source, bufferrt);

        if (renderMode == RenderMode.Screen)
        {
            Blur(bufferrt, destination);
        }
        else if (renderMode == RenderMode.UI)
        {
            Blur(bufferrt, bufferrt);
            UIMaterial.SetTexture(Uniforms._BackgroundTexture, bufferrt);
            Graphics.Blit(source, destination);
        }
        else if (renderMode == RenderMode.OnlyUI)
        {
            Blur(bufferrt, bufferrt);
            UIMaterial.SetTexture(Uniforms._BackgroundTexture, bufferrt);
        }

        RenderTexture.ReleaseTemporary(bufferrt);
    }
}

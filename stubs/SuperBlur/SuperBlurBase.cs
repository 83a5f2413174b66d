// Stand-in for the base class of the "Super Blur" asset (a camera image effect): holds the settings
// that SuperBlur and SuperBlurFast read; Blur draws nothing.
using UnityEngine;

public class SuperBlurBase : MonoBehaviour
{
    public enum RenderMode
    {
        Screen,
        UI,
        OnlyUI
    }

    protected static class Uniforms
    {
        /// <summary>
        /// The id under which the UI material takes the blurred background texture.
        /// </summary>
        public static readonly int _BackgroundTexture = Shader.PropertyToID("_SuperBlurTexture");
    }

    public RenderMode renderMode = RenderMode.Screen;
    [Range(0f, 1f)]
    public float interpolation = 1f;
    [Range(0, 4)]
    public int downsample = 1;
    public Material blurMaterial;
    public Material UIMaterial;

    protected void Blur(RenderTexture source, RenderTexture destination)
    {
    }
}

/*
 * Holds a symbol's key, color and texture index, and lazily builds one material for it.
 * GetMaterial hands that material out, and the setter methods change it. HideTexture and
 * ResetTexture work as a pair: one blanks the symbol, and the other later restores its saved color
 * and opacity.
 */
using UnityEngine;
using Zenject;

[System.Serializable]
public class LayerSymbolItem : MonoBehaviour
{
    public string Key;
    public Color Color;
    public int TextureId;
    public GameEnums.Symboltems ItemType;

    [Inject]
    private GameConfig _gameConfig;

    public bool IsComplete { get; set; }
    /// <summary>
    /// Wraps the id around the texture array; for example, id 7 with 5 textures picks index 2.
    /// </summary>
    public Texture Texture { get { return _gameConfig.SymbolsTexture[TextureId % _gameConfig.SymbolsTexture.Length]; } }

    private Material _material;
    private Color _currentColor;
    private float _currentOpacity;

    public void Initialize()
    {
        IsComplete = false;
        if (_material != null)
        {
            SetColor(_gameConfig.SymbolDisabledColor);
        }
    }

    public bool HasMaterial()
    {
        return _material != null;
    }

    public Material GetMaterial()
    {
        // Later calls reset the color to the disabled color; the first call leaves the shader's
        // default color.
        if (_material != null)
        {
            SetColor(_gameConfig.SymbolDisabledColor);
            return _material;
        }
        _material = new Material(_gameConfig.ImageDefaultShader);
        _material.SetTexture("_MainTex", Texture);
        _material.mainTextureScale = new Vector2(_gameConfig.MinMaxMaterialZoom.x, _gameConfig.MinMaxMaterialZoom.x);
        return _material;
    }

    /// <summary>
    /// These setters need GetMaterial to have run first.
    /// </summary>
    public void SetZoom(float zoom)
    {
        SetZoom(new Vector2(zoom, zoom));
    }

    public void SetZoom(Vector2 zoom)
    {
        _material.mainTextureScale = zoom;
    }

    public void SetColor(Color color)
    {
        _material.SetColor("_Color", color);
    }

    public void SetOpacity(float opacity)
    {
        _material.SetFloat("_Opacity", opacity);
    }

    public void HideTexture()
    {
        // Calling this twice saves the values that are already blanked, so ResetTexture then
        // restores the blank state.
        _currentColor = _material.GetColor("_Color");
        _currentOpacity = _material.GetFloat("_Opacity");
        _material.SetColor("_Color", _gameConfig.SymbolDisabledColor);
        _material.SetFloat("_Opacity", 0f);
    }

    public void ResetTexture()
    {
        _material.SetColor("_Color", _currentColor);
        _material.SetFloat("_Opacity", _currentOpacity);
    }
}

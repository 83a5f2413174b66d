/*
 * One piece of a layered picture: a mesh with a renderer and collider that draws the material of
 * its linked LayerSymbolItem. Swapping materials carries over texture, color, opacity and tiling,
 * so the look survives a shader change. HideImageItemCoroutine plays a dissolve from a click point
 * and then deactivates the piece.
 */
using System.Collections;
using UnityEngine;
using Zenject;

public class LayerImageItem : MonoBehaviour
{
    [SerializeField]
    private MeshFilter _meshFilter;
    [SerializeField]
    private MeshCollider _colliderMeshFilter;
    [SerializeField]
    private MeshRenderer _meshRenderer;
    [SerializeField]
    private LayerSymbolItem _symbolItem;

    [Inject]
    private GameConfig _gameConfig;

    public bool IsUsed { get; set; }
    public string Key { get { return _symbolItem.Key; } }

    private bool _isActive;
    private float _currentZoom;
    private Vector3 _zoomSize = new Vector3(1.3f, 1.3f, 1f);

    public void SetMesh(Mesh mesh)
    {
        _meshFilter.mesh = mesh;
    }

    public void SetSymbolItem(LayerSymbolItem symbol)
    {
        _symbolItem = symbol;
    }

    public Vector3 GetSize()
    {
        // Falls back to a unit size when no mesh is assigned.
        if (_meshFilter != null && _meshFilter.sharedMesh != null)
        {
            return _meshFilter.sharedMesh.bounds.size;
        }
        return Vector3.one;
    }

    public Vector3 GetCenter()
    {
        return transform.position;
    }

    public void Initialize()
    {
        _meshRenderer.material = null;
        SetMaterial(_symbolItem.GetMaterial());
    }

    public void SetMaterial(Material material)
    {
        var currentMaterial = _meshRenderer.material;
        _meshRenderer.material = material;

        // Properties are copied only in play mode, and only when the old material had a texture.
        if (Application.isPlaying && currentMaterial != null && currentMaterial.mainTexture != null)
        {
            material.SetTexture("_MainTex", currentMaterial.mainTexture);
            material.SetColor("_Color", currentMaterial.GetColor("_Color"));
            material.SetFloat("_Opacity", currentMaterial.GetFloat("_Opacity"));
            material.mainTextureScale = currentMaterial.mainTextureScale;
        }
    }

    public void CreateCollider(Mesh mesh)
    {
        // Reuses a MeshCollider already on the object before adding a new one.
        if (_colliderMeshFilter == null)
        {
            _colliderMeshFilter = gameObject.GetComponent<MeshCollider>();
            
            if (_colliderMeshFilter == null)
            {
                _colliderMeshFilter = gameObject.AddComponent<MeshCollider>();
            }
        }
        _colliderMeshFilter.sharedMesh = mesh;
    }

    public void SetLayer(GameEnums.Layers layer)
    {
        gameObject.layer = _gameConfig.GetLayer(layer);
    }

    public IEnumerator HideImageItemCoroutine(Vector2 position, bool changeLayer = false)
    {
        // The piece moves to the Meshes layer during the dissolve and back to Default once hidden;
        // otherwise it stays on Default throughout.
        if (changeLayer)
        {
            SetLayer(GameEnums.Layers.Meshes);
        }
        else
        {
            SetLayer(GameEnums.Layers.Default);
        }

        // Marked as used before the animation, so it already counts as used during the dissolve.
        IsUsed = true;

        if (_meshFilter != null && _meshFilter.sharedMesh != null)
        {
            var size = _meshFilter.sharedMesh.bounds.size;
            var sizeExtents = _meshFilter.sharedMesh.bounds.extents;
            // Extents are half the size, so the first ratio is 0.5 and dMin is 0.5 /
            // size.sqrMagnitude; for example, a 2×2 mesh gives 0.5 / 8 = 0.0625, so larger pieces
            // get a smaller radius and a slower base speed.
            var dMin = Mathf.Min(sizeExtents.x, sizeExtents.y) / Mathf.Min(size.x, size.y) / size.sqrMagnitude;

            var value = 0f;

            var material = new Material(_gameConfig.HiddingEffectShader);
            material.SetVector("_ClickPos", position);
            material.SetFloat("_Intensity", 1f);
            material.SetFloat("_Radius", dMin);
            SetMaterial(material);

            while (value < 1f)
            {
                material.SetFloat("_Cutoff", value);

                // The cutoff rises each second by dMin plus the configured speed; with 0.0625 and
                // 0.9375 it reaches 1 in about one second.
                value += Time.deltaTime * (dMin + _gameConfig.AddvanceHiddingSpeed);
                yield return null;
            }
        }

        // Without a mesh the piece is hidden at once, with no animation.
        gameObject.SetActive(false);

        if (changeLayer)
        {
            SetLayer(GameEnums.Layers.Default);
        }
    }
}

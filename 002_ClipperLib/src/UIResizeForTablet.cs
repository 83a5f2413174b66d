/*
 * On tablets, sets the rect's height to the serialized value and keeps its width. In every case
 * the component then destroys itself in Awake.
 */
using UnityEngine;

public class UIResizeForTablet : MonoBehaviour
{
    [SerializeField] private float _sizeY;
    [SerializeField] private RectTransform _rectTransform;

    private void Awake()
    {
        if (DisplayInfo.IsTablet)
        {
            _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, _sizeY);
        }
        
        Destroy(this);
    }
}

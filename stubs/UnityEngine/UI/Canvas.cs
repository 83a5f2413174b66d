// Stand-in for Unity's Canvas and CanvasGroup (UnityEngine): a canvas marks a UI root and can be
// switched on and off; a group holds alpha and the interaction flags that Selectable honours.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;

        public float alpha
        {
            get => _alpha;
            set => _alpha = Mathf.Clamp01(value);
        }
    }
}

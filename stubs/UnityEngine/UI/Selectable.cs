// Stand-in for Unity's UI controls (UnityEngine.UI Selectable, Button, Slider): they hold their state and
// raise their events when clicked or changed; no transitions are drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private bool _interactable = true;
        [NonSerialized] private bool _isPointerDown;

        public bool interactable
        {
            get => _interactable;
            // Unity's setter also refreshes the visual transition and deselects the control when
            // it turns off; here the flag is only stored.
            set => _interactable = value;
        }

        protected bool isPointerDown => _isPointerDown;

        // Interactable only if no enabled CanvasGroup above (or on) this object turns interaction off.
        public virtual bool IsInteractable()
        {
            if (!_interactable)
            {
                return false;
            }
            // Unity stops climbing at a CanvasGroup whose ignoreParentGroups is set; this loop
            // checks every ancestor regardless of that flag.
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                _isPointerDown = true;
            }
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                _isPointerDown = false;
            }
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => _onClick;
            set => _onClick = value;
        }

        // A left click on an active, interactable button raises onClick.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
            {
                return;
            }
            _onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private bool _wholeNumbers;
        [SerializeField] private float _value;
        private SliderEvent _onValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public float value
        {
            get => _wholeNumbers ? Mathf.Round(_value) : _value;
            set => Set(value);
        }

        // Clamps into _minValue.._maxValue (rounded for whole numbers) and raises onValueChanged on change.
        private void Set(float input)
        {
            float next = Mathf.Clamp(input, Mathf.Min(_minValue, _maxValue), Mathf.Max(_minValue, _maxValue));
            if (_wholeNumbers)
            {
                next = Mathf.Round(next);
            }
            if (_value == next)
            {
                return;
            }
            _value = next;
            _onValueChanged.Invoke(next);
        }
    }
}

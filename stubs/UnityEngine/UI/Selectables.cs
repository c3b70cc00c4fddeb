// Stand-in for Unity's UI controls (UnityEngine.UI): values are stored, and the controls fire their
// events as Unity's do. No pointer events reach them here; a test clicks a button with Press().
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        /// <summary>The graphic that shows the control's state (Unity's targetGraphic, as an Image).</summary>
        public Image image { get; set; }

        public bool interactable { get; set; } = true;

        /// <summary>Active, enabled and interactable, as Unity asks before acting on a click.</summary>
        internal bool IsInteractable()
        {
            return interactable && enabled && gameObject.activeInHierarchy;
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        /// <summary>A click: onClick fires when the button is active and interactable.</summary>
        internal void Press()
        {
            if (IsInteractable())
                onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>Setting a new state fires onValueChanged; setting the same state does not.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private const float MinValue = 0f;
        private const float MaxValue = 1f;

        private float m_Value;
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        /// <summary>Kept within Unity's default range, 0..1; a new value fires onValueChanged, the same value does not.</summary>
        public virtual float value
        {
            get { return m_Value; }
            set
            {
                float newValue = Math.Clamp(value, MinValue, MaxValue);
                if (m_Value == newValue)
                    return;
                m_Value = newValue;
                onValueChanged.Invoke(newValue);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }

        public float horizontalNormalizedPosition { get; set; }

        public float verticalNormalizedPosition { get; set; }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                horizontalNormalizedPosition = value.x;
                verticalNormalizedPosition = value.y;
            }
        }

        public Vector2 velocity { get; set; }

        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            velocity = Vector2.zero;
        }

        /// <summary>Moves the content by the drag along the axes that scroll; no inertia here.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (content != null)
                content.anchoredPosition += new Vector2(horizontal ? eventData.delta.x : 0f, vertical ? eventData.delta.y : 0f);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }
    }
}

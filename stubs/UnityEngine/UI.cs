// Stand-in for the Unity engine: UI components, pointer events and UnityEvents; they keep their state and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners added at run time, called in order by Invoke.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only listeners added at run time are held and called. There are no serialized persistent
        /// listeners as in Unity.
        /// </summary>
        private List<Delegate> listeners = new List<Delegate>();

        internal void Add(Delegate call)
        {
            if (listeners == null)
                listeners = new List<Delegate>();
            listeners.Add(call);
        }

        internal Delegate[] Calls
        {
            get { return listeners == null ? new Delegate[0] : listeners.ToArray(); }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Add(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in Calls)
                ((UnityAction)call)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Calls)
                ((UnityAction<T0>)call)(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components, with Unity's protected virtual messages.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    /// <summary>A touch or click as the host reports it, in screen pixels.</summary>
    public class PointerEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        /// <summary>
        /// Takes no arguments, unlike Unity, whose constructor takes the EventSystem.
        /// </summary>
        public PointerEventData()
        {
        }

        public Vector2 position { get; set; }

        public InputButton button { get; set; }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Something drawn on a canvas: a colour and a material.</summary>
    public abstract class Graphic : UIBehaviour
    {
        private Color colorValue = new Color(1f, 1f, 1f, 1f);
        private Material materialValue;

        public virtual Color color
        {
            get { return colorValue; }
            set { colorValue = value; }
        }

        public virtual Material material
        {
            get
            {
                if (materialValue == null)
                    materialValue = new Material(Shader.Find("UI/Default"));
                return materialValue;
            }
            set { materialValue = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    /// <summary>A label; preferredWidth is a plain estimate from the widest line.</summary>
    public class Text : Graphic
    {
        private string textValue = string.Empty;

        public FontStyle fontStyle { get; set; }

        public int fontSize { get; set; } = 14;

        public virtual string text
        {
            get { return textValue; }
            set { textValue = value ?? string.Empty; }
        }

        public virtual float preferredWidth
        {
            get
            {
                int widest = 0;
                foreach (string line in textValue.Split('\n'))
                    widest = Math.Max(widest, line.Length);
                // Allows half the font size per character of the longest line, so 10 characters at
                // size 14 give 70, where Unity measures the font's glyphs.
                return widest * fontSize * 0.5f;
            }
        }
    }

    public class Image : Graphic
    {
        private float fillAmountValue = 1f;

        public float fillAmount
        {
            get { return fillAmountValue; }
            set { fillAmountValue = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : Graphic
    {
    }

    /// <summary>A control that can be made non-interactable and pressed by the pointer.</summary>
    public class Selectable : UIBehaviour
    {
        private bool interactableValue = true;
        [NonSerialized] private bool isPointerDown;

        public bool interactable
        {
            get { return interactableValue; }
            set { interactableValue = value; }
        }

        public virtual bool IsInteractable()
        {
            return interactableValue;
        }

        protected bool IsPressed()
        {
            return IsActive() && IsInteractable() && isPointerDown;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
                return;
            isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            isPointerDown = false;
        }

        protected override void OnDisable()
        {
            isPointerDown = false;
            base.OnDisable();
        }
    }

    /// <summary>A button; OnPointerClick invokes onClick when it is active and interactable.</summary>
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
                return;
            onClick.Invoke();
        }
    }

    /// <summary>A value between 0 and 1 (Unity's default minValue and maxValue).</summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float valueField;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public virtual float value
        {
            get { return valueField; }
            set { Set(value); }
        }

        private void Set(float input)
        {
            float clamped = Mathf.Clamp01(input);
            if (clamped == valueField)
                return;
            valueField = clamped;
            onValueChanged.Invoke(clamped);
        }
    }

    /// <summary>A text field; the host types by ActivateInputField, setting text, then DeactivateInputField (onEndEdit).</summary>
    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string textValue = string.Empty;
        [NonSerialized] private bool focused;

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public string text
        {
            get { return textValue; }
            set
            {
                // No character limit or content-type check is applied here, unlike Unity's
                // InputField text setter.
                string v = value ?? string.Empty;
                if (v == textValue)
                    return;
                textValue = v;
                onValueChanged.Invoke(textValue);
            }
        }

        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable())
                focused = true;
        }

        public void DeactivateInputField()
        {
            if (!focused)
                return;
            focused = false;
            onEndEdit.Invoke(textValue);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }

    /// <summary>A choice among options; setting value invokes onValueChanged.</summary>
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private List<OptionData> optionList = new List<OptionData>();
        private int valueField;

        public Text captionText { get; set; }

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public List<OptionData> options
        {
            get { return optionList; }
            set
            {
                optionList = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        public int value
        {
            get { return valueField; }
            set { Set(value); }
        }

        private void Set(int input)
        {
            if (input == valueField || optionList.Count == 0)
                return;
            valueField = Mathf.Clamp(input, 0, optionList.Count - 1);
            RefreshShownValue();
            onValueChanged.Invoke(valueField);
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = optionList.Count > 0 && valueField >= 0 && valueField < optionList.Count ? optionList[valueField].text ?? string.Empty : string.Empty;
        }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options)
                optionList.Add(new OptionData(s));
            RefreshShownValue();
        }
    }

    /// <summary>Moves its content with the pointer while dragged; springs back to zero afterwards (elastic).</summary>
    public class ScrollRect : UIBehaviour
    {
        [NonSerialized] private bool dragging;
        [NonSerialized] private Vector2 pointerStart;
        [NonSerialized] private Vector2 contentStart;
        [NonSerialized] private Vector2 velocity;

        public RectTransform content { get; set; }

        public float elasticity { get; set; } = 0.1f;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null)
                return;
            pointerStart = eventData.position;
            contentStart = content.anchoredPosition;
            velocity = Vector2.zero;
            dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null)
                return;
            SetContentAnchoredPosition(contentStart + (eventData.position - pointerStart));
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            dragging = false;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (content != null)
                content.anchoredPosition = position;
        }

        /// <summary>
        /// The content always springs back to the origin rather than to the viewport bounds Unity
        /// computes. After release it moves only by this spring, since there is no inertia as in
        /// Unity.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (dragging || content == null)
                return;
            Vector2 pos = content.anchoredPosition;
            if (pos.x == 0f && pos.y == 0f)
                return;
            pos = Vector2.SmoothDamp(pos, Vector2.zero, ref velocity, elasticity, float.PositiveInfinity, Time.deltaTime);
            if (pos.sqrMagnitude < 0.0001f)
            {
                pos = Vector2.zero;
                velocity = Vector2.zero;
            }
            SetContentAnchoredPosition(pos);
        }

        protected override void OnDisable()
        {
            dragging = false;
            base.OnDisable();
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public virtual float preferredWidth { get; set; } = -1f;
    }
}

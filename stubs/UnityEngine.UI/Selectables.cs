// Stand-in for UnityEngine.UI's controls: Selectable, ColorBlock, Button, Toggle, ToggleGroup, Slider, Scrollbar,
// Dropdown, InputField and ScrollRect. They keep their values (Slider.value clamped to its range, Scrollbar.value to 0..1,
// Dropdown.value to its options) and raise their events as Unity does: setting value/isOn/text invokes
// onValueChanged when the value changes, the *WithoutNotify setters don't. The pointer events the host sends (a tap,
// a drag) reach them as Unity's: a press selects a selectable, a click clicks a Button or turns a Toggle over, a drag
// moves a ScrollRect's content.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }

        internal static ColorBlock Default => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f), selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f)
        };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        Graphic target;

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Any pointer button selects here; Unity reacts only to the left button, and not when
            // navigation is None or a parent CanvasGroup blocks interaction.
            if (IsActive() && interactable && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
        public virtual void OnPointerUp(PointerEventData eventData) { }

        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.Default;
        public Graphic targetGraphic { get => target != null ? target : target = GetComponent<Graphic>(); set => target = value; }
        // A scene's button always has its image; a placeholder gets a blank one.
        public Image image
        {
            get
            {
                if (targetGraphic is Image img) return img;
                // Unity's getter never adds a component; it returns null when the target graphic
                // is not an Image.
                if (targetGraphic == null && gameObject != null) target = gameObject.AddComponent<Image>();
                return target as Image;
            }
            set => target = value;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent clicked = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => clicked; set => clicked = value; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && interactable) clicked.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        ToggleEvent changed = new ToggleEvent();

        ToggleGroup toggles;

        public ToggleEvent onValueChanged { get => changed; set => changed = value; }
        // A toggle turned on in a group turns the group's other toggles off first, then raises its own event.
        public ToggleGroup group { get => toggles; set { toggles = value; value?.Add(this); } }
        public bool isOn
        {
            get => on;
            set
            {
                // Whether the group is active is not checked, and setting false on the last toggle
                // that is on is allowed; Unity forces that toggle back on when its active group
                // disallows switch-off.
                if (on == value) return;
                on = value;
                if (on && toggles != null) toggles.NotifyToggleOn(this);
                changed.Invoke(on);
            }
        }

        // A click turns it over; in a group (which allows no switch-off) the one toggle on stays on.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && interactable && !(on && toggles != null && toggles.isActiveAndEnabled && !toggles.AnyOtherOn(this))) isOn = !on;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> members = new List<Toggle>();

        internal void Add(Toggle toggle) { if (!members.Contains(toggle)) members.Add(toggle); }
        internal bool AnyOtherOn(Toggle toggle) => members.Exists(t => t != toggle && t.isOn);

        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle other in members.ToArray()) if (other != toggle) other.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float min, max = 1f, current;
        SliderEvent changed = new SliderEvent();

        public SliderEvent onValueChanged { get => changed; set => changed = value; }
        public float minValue { get => min; set { min = value; Set(current, true); } }
        public float maxValue { get => max; set { max = value; Set(current, true); } }
        public float value { get => current; set => Set(value, true); }

        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Math.Min(min, max), Math.Max(min, max));
            if (current == v) return;
            current = v;
            if (notify) changed.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        float current;
        ScrollEvent changed = new ScrollEvent();

        public ScrollEvent onValueChanged { get => changed; set => changed = value; }
        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp01(value);
                if (current == v) return;
                current = v;
                changed.Invoke(v);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        List<OptionData> list = new List<OptionData>();
        int current;
        DropdownEvent changed = new DropdownEvent();

        public DropdownEvent onValueChanged { get => changed; set => changed = value; }
        public List<OptionData> options { get => list; set => list = value ?? new List<OptionData>(); }
        public int value { get => current; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int input, bool notify)
        {
            int v = Mathf.Clamp(input, 0, Mathf.Max(0, list.Count - 1));
            if (current == v) return;
            current = v;
            if (notify) changed.Invoke(v);
        }

        public void ClearOptions() { list.Clear(); current = 0; }
        // The caption would show the chosen option; nothing is drawn.
        public void RefreshShownValue() { }
    }

    public class InputField : Selectable, IDeselectHandler
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        string value = "";
        int limit, caret;
        OnChangeEvent changed = new OnChangeEvent();
        SubmitEvent ended = new SubmitEvent(), submitted = new SubmitEvent();

        public OnChangeEvent onValueChanged { get => changed; set => changed = value; }
        public SubmitEvent onEndEdit { get => ended; set => ended = value; }
        public SubmitEvent onSubmit { get => submitted; set => submitted = value; }
        public LineType lineType { get; set; }
        public bool isFocused { get; private set; }
        public int characterLimit { get => limit; set { limit = Math.Max(0, value); Set(this.value, true); } }
        public int caretPosition { get => caret; set => caret = Mathf.Clamp(value, 0, this.value.Length); }
        public string text { get => value; set => Set(value, true); }

        void Set(string input, bool notify)
        {
            input ??= "";
            if (limit > 0 && input.Length > limit) input = input.Substring(0, limit);
            if (input == value) return;
            value = input;
            caret = Math.Min(caret, value.Length);
            if (notify) changed.Invoke(value);
        }

        // Focus starts editing; losing it (deselect or deactivate) ends the edit with onEndEdit.
        public void ActivateInputField()
        {
            if (!interactable || !isActiveAndEnabled) return;
            // Focus takes effect at once here; Unity's ActivateInputField only schedules it, so
            // isFocused turns true on a later frame.
            isFocused = true;
            caret = value.Length;
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            ended.Invoke(value);
        }

        public virtual void OnDeselect(BaseEventData eventData) => DeactivateInputField();
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        Vector2 position = new Vector2(0f, 1f), dragFrom, positionFrom;
        ScrollRectEvent changed = new ScrollRectEvent();

        public ScrollRectEvent onValueChanged { get => changed; set => changed = value; }
        public RectTransform content { get; set; }
        public Vector2 velocity { get; set; }
        public void StopMovement() => velocity = Vector2.zero;

        // 0 shows the content's left/bottom end, 1 its right/top end; the content moves with it.
        public Vector2 normalizedPosition
        {
            get => position;
            set
            {
                Vector2 v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (v == position) return;
                position = v;
                PlaceContent();
                // The event fires inside the setter here; Unity raises onValueChanged from
                // LateUpdate once the content has moved.
                changed.Invoke(v);
            }
        }
        public float verticalNormalizedPosition { get => position.y; set => normalizedPosition = new Vector2(position.x, value); }

        void PlaceContent()
        {
            if (Hidden() is Vector2 hidden) content.anchoredPosition = new Vector2(-position.x * hidden.x, (1f - position.y) * hidden.y);
        }

        // How far the content reaches past the view (null without either).
        Vector2? Hidden()
        {
            RectTransform view = transform as RectTransform;
            if (content == null || view == null) return null;
            return new Vector2(Mathf.Max(0f, content.rect.width - view.rect.width), Mathf.Max(0f, content.rect.height - view.rect.height));
        }

        // A drag moves the content with the pointer, within its ends.
        public virtual void OnBeginDrag(PointerEventData eventData) { dragFrom = eventData.position; positionFrom = position; }
        public virtual void OnDrag(PointerEventData eventData)
        {
            // Screen movement maps directly onto content units, with no inertia, elasticity or
            // left-button check; Unity converts the pointer into the view's local space and keeps
            // a velocity for inertia after the drag.
            if (!(Hidden() is Vector2 hidden)) return;
            Vector2 moved = eventData.position - dragFrom;
            normalizedPosition = new Vector2(hidden.x > 0f ? positionFrom.x - moved.x / hidden.x : position.x, hidden.y > 0f ? positionFrom.y - moved.y / hidden.y : position.y);
        }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}

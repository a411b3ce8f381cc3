// Stand-in for Unity UI's selectables (Selectable, Button, Toggle, Slider) with ColorBlock and Navigation; the host sends the pointer events.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f
        };
    }

    public struct Navigation
    {
        public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }

        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
    }

    /// <summary>
    /// Its state is Disabled, Pressed, Selected, Highlighted or Normal, in that priority; each
    /// pointer event, selection or interactable change calls DoStateTransition with it.
    /// </summary>
    public class Selectable : MonoBehaviour
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        /// <summary>Host side: the selectable chosen last (an EventSystem's current selection).</summary>
        public static Selectable currentSelected { get; private set; }

        static Selectable() => Engine.Resetting += () => currentSelected = null;

        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };

        bool canInteract = true;
        bool pointerInside, pointerDown;

        public bool interactable
        {
            get => canInteract;
            set
            {
                if (canInteract == value) return;
                canInteract = value;
                if (!value && currentSelected == this) currentSelected = null;
                Transition();
            }
        }

        protected SelectionState currentSelectionState =>
            !canInteract ? SelectionState.Disabled
            : pointerDown ? SelectionState.Pressed
            : currentSelected == this ? SelectionState.Selected
            : pointerInside ? SelectionState.Highlighted
            : SelectionState.Normal;

        protected virtual void Start()
        {
        }

        protected virtual void OnEnable()
        {
            DoStateTransition(currentSelectionState, true);
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
        }

        void Transition()
        {
            if (isActiveAndEnabled) DoStateTransition(currentSelectionState, false);
        }

        public virtual void Select()
        {
            var previous = currentSelected;
            if (previous == this) return;
            currentSelected = this;
            if (previous) previous.Transition();
            Transition();
        }

        public void OnPointerEnter()
        {
            pointerInside = true;
            Transition();
        }

        public void OnPointerExit()
        {
            pointerInside = false;
            Transition();
        }

        /// <summary>Pressing also selects it, unless it has no navigation.</summary>
        public void OnPointerDown()
        {
            if (canInteract && navigation.mode != Navigation.Mode.None) Select();
            pointerDown = true;
            Transition();
        }

        public void OnPointerUp()
        {
            pointerDown = false;
            Transition();
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>Host side: a click invokes onClick when the button is active and interactable.</summary>
        public void OnPointerClick()
        {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool on;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            on = value;
        }

        /// <summary>Host side: a click flips isOn when the toggle is active and interactable.</summary>
        public void OnPointerClick()
        {
            if (isActiveAndEnabled && interactable) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        float current;

        public float minValue;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();

        /// <summary>Clamped to minValue..maxValue; a change invokes onValueChanged.</summary>
        public float value
        {
            get => current;
            set
            {
                value = Mathf.Clamp(value, minValue, maxValue);
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetValueWithoutNotify(float input)
        {
            current = Mathf.Clamp(input, minValue, maxValue);
        }
    }
}

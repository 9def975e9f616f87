// Stand-in for Unity's UnityEngine.UI package (and the UI module's Canvas and CanvasGroup): nothing is drawn or
// laid out; the components keep the values they are given, Button raises onClick when clicked (see
// UnityEngine.InputSystem.InputStandIn.Click), Slider clamps its value and raises onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float fill = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public bool preserveAspect { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class HorizontalLayoutGroup : MonoBehaviour
    {
        public float spacing { get; set; }
        public TextAnchor childAlignment { get; set; }
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
    }

    public class GraphicRaycaster : BaseRaycaster { }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Automatic = 3 }
        public Mode mode { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { ColorTint = 1 }

        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = new ColorBlock
        {
            normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white,
            selectedColor = Color.white, disabledColor = Color.white
        };
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        // Unity's editor fills targetGraphic with the object's own Graphic when the component is added.
        public Image image => (targetGraphic ? targetGraphic : GetComponent<Graphic>()) as Image;

        /// <summary>Makes this the EventSystem's selected object (nothing happens without an EventSystem).</summary>
        public void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        /// <summary>
        /// onClick has no setter in this stub, unlike Unity's Button, where it can be replaced.
        /// Listeners can only be added to the event it starts with.
        /// </summary>
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>A click (always the left button here) on an active, interactable button raises onClick.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float current;
        /// <summary>
        /// minValue and maxValue are fixed at 0 and 1 in this stub, unlike Unity's Slider, where
        /// both can be set. So every value is clamped to 0..1, and the EventSystem's arrow-key step
        /// is always 0.1.
        /// </summary>
        public float minValue { get; } = 0f;
        public float maxValue { get; } = 1f;
        public SliderEvent onValueChanged { get; } = new SliderEvent();

        /// <summary>Clamped to minValue..maxValue; a change raises onValueChanged.</summary>
        public float value { get => current; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            float next = Mathf.Clamp(input, minValue, maxValue);
            if (current == next) return;
            current = next;
            if (notify) onValueChanged.Invoke(next);
        }
    }
}

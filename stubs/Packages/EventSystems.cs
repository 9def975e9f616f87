// Stand-in for Unity's UnityEngine.EventSystems: the EventSystem component, pointer event data and handler interfaces.
// Nothing is rendered, so RaycastAll finds no UI under the pointer; the host clicks objects by name through
// UnityEngine.InputSystem.InputStandIn.Click (which sends IPointerClickHandler.OnPointerClick).
// As the UI input module does, the keyboard drives the selected control: left/right move a slider by a
// tenth of its range, up/down select the previous/next sibling control, enter or space click a button.
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        /// <summary>The first enabled EventSystem, or null when the scene holds none.</summary>
        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        [System.NonSerialized] GameObject selected;
        public GameObject currentSelectedGameObject => selected ? selected : null;
        public void SetSelectedGameObject(GameObject selected) => this.selected = selected;

        /// <summary>No UI is laid out, so no graphic or collider is ever under the pointer.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();

        void Update()
        {
            var control = selected ? selected.GetComponent<Selectable>() : null;
            if (control == null || !control.isActiveAndEnabled || !control.interactable) return;
            var keys = Keyboard.current;
            if (control is Slider slider)
            {
                float step = (slider.maxValue - slider.minValue) * 0.1f;
                if (keys.leftArrowKey.wasPressedThisFrame) slider.value -= step;
                if (keys.rightArrowKey.wasPressedThisFrame) slider.value += step;
            }
            if ((keys.enterKey.wasPressedThisFrame || keys.spaceKey.wasPressedThisFrame) && control is Button button) button.OnPointerClick(new PointerEventData(this));
            int move = keys.downArrowKey.wasPressedThisFrame ? 1 : keys.upArrowKey.wasPressedThisFrame ? -1 : 0;
            if (move == 0 || control.transform.parent == null) return;
            var siblings = new List<Selectable>();
            foreach (Transform child in control.transform.parent)
                if (child.GetComponent<Selectable>() is Selectable s && s.isActiveAndEnabled && s.interactable) siblings.Add(s);
            int next = siblings.IndexOf(control) + move;
            if (next >= 0 && next < siblings.Count) siblings[next].Select();
        }

        void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
        void OnDisable() => systems.Remove(this);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public abstract class BaseRaycaster : MonoBehaviour { }
    public class PhysicsRaycaster : BaseRaycaster { }

    public struct RaycastResult
    {
        public BaseRaycaster module;
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler { }
    public interface IPointerExitHandler { }
}

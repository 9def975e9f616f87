// Stand-in for Unity's Input System package (UnityEngine.InputSystem): one Keyboard and one Mouse that always exist,
// and input actions bound to keyboard keys. Nothing reads real hardware: the host and the tests inject input with
// the stand-in-only static class InputStandIn:
//   InputStandIn.SetKey(Key key, bool down)               press/release a key (isPressed changes at once)
//   InputStandIn.SetMousePosition(Vector2 position)       move the pointer (Mouse.delta is the move since the last frame)
//   InputStandIn.SetMouseButton(int button, bool down)    0 left, 1 right, 2 middle
//   InputStandIn.Scroll(float notches)                    turns the wheel (Mouse.scroll.y is the turn since the last frame, + away)
//   InputStandIn.TypeText(string text)                    raises Keyboard.current.onTextInput once per character, at once
//   bool InputStandIn.Click(GameObject target)            left click: OnPointerClick on the first active object from target up
//                                                         its parents that has enabled IPointerClickHandlers (a Button raises
//                                                         onClick when interactable); false when nothing handles it
// At the start of every frame (before any Update) the changes since the last frame are latched: wasPressedThisFrame is
// true for exactly that one frame (also for a press and release between two frames), then every enabled InputAction
// is evaluated and raises started/performed/canceled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        bool down, pendingPress;
        public bool isPressed => down;
        public bool wasPressedThisFrame { get; private set; }

        internal void Set(bool value)
        {
            if (value == down) return;
            down = value;
            if (value) pendingPress = true;
        }

        internal void Latch()
        {
            wasPressedThisFrame = pendingPress;
            pendingPress = false;
        }

        internal void Clear() { down = pendingPress = false; wasPressedThisFrame = false; }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, NumpadEnter, Escape, Backspace, Delete, LeftShift, LeftAlt,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        internal readonly Dictionary<Key, KeyControl> keys = Enum.GetValues<Key>().ToDictionary(k => k, k => new KeyControl());
        public KeyControl this[Key key] => keys[key];

        /// <summary>Characters typed (see InputStandIn.TypeText).</summary>
        public event Action<char> onTextInput;
        internal void SendText(char c) => onTextInput?.Invoke(c);

        public KeyControl leftShiftKey => keys[Key.LeftShift];
        /// <summary>Reads the left Alt key (the only Alt the stand-in has).</summary>
        public KeyControl altKey => keys[Key.LeftAlt];
        public KeyControl spaceKey => keys[Key.Space];
        public KeyControl enterKey => keys[Key.Enter];
        public KeyControl numpadEnterKey => keys[Key.NumpadEnter];
        public KeyControl escapeKey => keys[Key.Escape];
        public KeyControl backspaceKey => keys[Key.Backspace];
        public KeyControl deleteKey => keys[Key.Delete];
        public KeyControl upArrowKey => keys[Key.UpArrow];
        public KeyControl downArrowKey => keys[Key.DownArrow];
        public KeyControl leftArrowKey => keys[Key.LeftArrow];
        public KeyControl rightArrowKey => keys[Key.RightArrow];
        public KeyControl aKey => keys[Key.A];
        public KeyControl dKey => keys[Key.D];
        public KeyControl eKey => keys[Key.E];
        public KeyControl fKey => keys[Key.F];
        public KeyControl qKey => keys[Key.Q];
        public KeyControl rKey => keys[Key.R];
        public KeyControl sKey => keys[Key.S];
        public KeyControl wKey => keys[Key.W];
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
        /// <summary>The wheel's turn since the last frame (y, in notches; see InputStandIn.Scroll).</summary>
        public Vector2Control scroll { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();
        internal Vector2 moved, scrolled;
    }

    /// <summary>Stand-in-only input injection for the host and the tests (see the file header).</summary>
    public static class InputStandIn
    {
        [ModuleInitializer]
        internal static void Hook()
        {
            Engine.FrameStarting += BeginFrame;
            // StandIn.Reset (tests) releases every key and button and forgets the enabled actions.
            Engine.Resetting += Reset;
        }

        public static void SetKey(Key key, bool down) => Keyboard.current[key].Set(down);

        public static void SetMousePosition(Vector2 position)
        {
            var mouse = Mouse.current;
            mouse.moved += position - mouse.position.value;
            mouse.position.value = position;
        }

        public static void SetMouseButton(int button, bool down) => Buttons()[button].Set(down);

        public static void Scroll(float notches) => Mouse.current.scrolled += new Vector2(0f, notches);

        public static void TypeText(string text) { foreach (char c in text) Keyboard.current.SendText(c); }

        public static bool Click(GameObject target)
        {
            if (!target || !target.activeInHierarchy) return false;
            for (var t = target.transform; t != null; t = t.parent)
            {
                var handlers = t.GetComponents<IPointerClickHandler>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
                if (handlers.Length == 0) continue;
                var data = new PointerEventData(EventSystem.current);
                foreach (var h in handlers) h.OnPointerClick(data);
                return true;
            }
            return false;
        }

        static void Reset()
        {
            foreach (var key in Keyboard.current.keys.Values) key.Clear();
            foreach (var b in Buttons()) b.Clear();
            var mouse = Mouse.current;
            mouse.position.value = mouse.delta.value = mouse.moved = mouse.scroll.value = mouse.scrolled = Vector2.zero;
            InputAction.enabledActions.Clear();
        }

        static ButtonControl[] Buttons() => new[] { Mouse.current.leftButton, Mouse.current.rightButton, Mouse.current.middleButton };

        static void BeginFrame()
        {
            foreach (var key in Keyboard.current.keys.Values) key.Latch();
            foreach (var b in Buttons()) b.Latch();
            var mouse = Mouse.current;
            mouse.delta.value = mouse.moved;
            mouse.scroll.value = mouse.scrolled;
            mouse.moved = mouse.scrolled = Vector2.zero;
            foreach (var action in InputAction.enabledActions.ToArray()) action.Evaluate();
        }
    }

    public enum InputActionType { Value = 0, Button = 1 }

    public sealed class InputActionMap : IDisposable
    {
        readonly List<InputAction> actions = new List<InputAction>();
        public InputActionMap(string name) { }

        /// <summary>binding: a "&lt;Keyboard&gt;/key" path (the Key name, any case).</summary>
        public InputAction AddAction(string name, InputActionType type = default, string binding = null)
        {
            var action = new InputAction(type);
            if (binding != null) action.bindings.Add(new[] { InputAction.Control(binding) });
            actions.Add(action);
            return action;
        }

        public void Enable() { foreach (var a in actions) a.Enable(); }
        public void Dispose() { foreach (var a in actions) a.Disable(); }
    }

    public sealed class InputAction
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();

        public struct CallbackContext { }

        /// <summary>From AddCompositeBinding("2DVector"): parts Up, Down, Left, Right.</summary>
        public struct CompositeSyntax
        {
            internal ButtonControl[] parts;
            public CompositeSyntax With(string name, string binding)
            {
                int index = Array.FindIndex(new[] { "up", "down", "left", "right" }, p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase));
                parts[index] = Control(binding);
                return this;
            }
        }

        // Each binding is one control, or the four parts of a 2DVector composite.
        internal readonly List<ButtonControl[]> bindings = new List<ButtonControl[]>();
        readonly InputActionType type;
        Vector2 value;
        bool inProgress, enabled;
        internal InputAction(InputActionType type) { this.type = type; }

        public event Action<CallbackContext> started, performed, canceled;

        public CompositeSyntax AddCompositeBinding(string composite)
        {
            var parts = new ButtonControl[4];
            bindings.Add(parts);
            return new CompositeSyntax { parts = parts };
        }

        internal void Enable()
        {
            if (enabled) return;
            enabled = true;
            enabledActions.Add(this);
        }

        internal void Disable()
        {
            if (!enabled) return;
            enabled = false;
            enabledActions.Remove(this);
            value = Vector2.zero;
            inProgress = false;
        }

        /// <summary>The Vector2 of the action's 2DVector composites, as of the start of this frame.</summary>
        public T ReadValue<T>() where T : struct => (T)(object)value;

        internal static ButtonControl Control(string path)
        {
            const string prefix = "<Keyboard>/";
            return Keyboard.current[Enum.Parse<Key>(path.Substring(prefix.Length), true)];
        }

        static float Pressed(ButtonControl c) => c != null && c.isPressed ? 1f : 0f;

        // The binding with the largest actuation drives the action, as in Unity.
        Vector2 Read()
        {
            Vector2 best = Vector2.zero;
            foreach (var b in bindings)
            {
                // A single key reads as (1, 0) while held; a composite as its normalized direction.
                Vector2 v = b.Length == 1 ? new Vector2(Pressed(b[0]), 0f)
                    : new Vector2(Pressed(b[3]) - Pressed(b[2]), Pressed(b[0]) - Pressed(b[1])).normalized;
                if (v.sqrMagnitude > best.sqrMagnitude) best = v;
            }
            return best;
        }

        internal void Evaluate()
        {
            var context = new CallbackContext();
            Vector2 previous = value;
            value = Read();
            if (type == InputActionType.Button)
            {
                // A press since the last frame starts and performs; releasing every bound key cancels.
                bool pressed = bindings.Any(b => b.Length == 1 && b[0].wasPressedThisFrame);
                if (!inProgress && pressed) { inProgress = true; started?.Invoke(context); performed?.Invoke(context); }
                if (inProgress && value == Vector2.zero) { inProgress = false; canceled?.Invoke(context); }
                return;
            }
            if (value == previous) return;
            if (previous == Vector2.zero) started?.Invoke(context);
            if (value != Vector2.zero) performed?.Invoke(context);
            else canceled?.Invoke(context);
        }
    }
}

using System;
using KitchenRivals.Simulation;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// A single-line text field that takes its characters straight from the
/// keyboard instead of using a Unity <c>InputField</c>.
///
/// Characters arrive through the <see cref="UnityEngine.InputSystem.Keyboard"/>
/// text-input callback; Backspace, Delete, Enter and Escape are read as keys.
/// The field displays what the owner gives it and reports edits through
/// <see cref="Changed"/>; it persists nothing.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class BrandNameField : MonoBehaviour, IPointerClickHandler
{
    [Header("Rig")]
    [SerializeField] private Image background;
    [SerializeField] private TextMeshProUGUI textLabel;

    [Header("Copy")]
    [SerializeField] private string placeholder = "NAME YOUR RESTAURANT";

    [Header("Colours")]
    [SerializeField] private Color idleColor = new Color(0.118f, 0.176f, 0.251f, 1f);
    [SerializeField] private Color focusedColor = new Color(0.145f, 0.220f, 0.306f, 1f);
    [SerializeField] private Color lockedColor = new Color(0.075f, 0.122f, 0.180f, 1f);
    [SerializeField] private Color valueColor = new Color(0.973f, 0.980f, 0.988f, 1f);
    [SerializeField] private Color placeholderColor = new Color(0.580f, 0.639f, 0.722f, 1f);
    [SerializeField] private Color lockedTextColor = new Color(0.580f, 0.639f, 0.722f, 0.600f);

    private string value = string.Empty;
    private Keyboard subscribed;
    private bool focused;

    /// <summary>
    /// Fires with the value after every accepted change — each character,
    /// each deletion, and a cleared field. Not fired for <see cref="SetValue"/>
    /// when the value is unchanged.
    /// </summary>
    public event Action<string> Changed;

    /// <summary>
    /// Fires on Enter without touching focus or the value: the owner decides
    /// what Enter should do.
    /// </summary>
    public event Action<string> Submitted;

    /// <summary>Fires on Escape without touching focus.</summary>
    public event Action Cancelled;

    /// <summary>The value currently held.</summary>
    public string Value => value;

    /// <summary>True while this field is taking keystrokes.</summary>
    public bool IsFocused => focused;

    /// <summary>False renders the field read-only and refuses focus.</summary>
    public bool IsEditable { get; private set; } = true;

    private void OnEnable()
    {
        Refresh();
    }

    private void OnDisable()
    {
        ReleaseFocus();
    }

    /// <summary>Writes a sanitized value into the field.</summary>
    public void SetValue(string text)
    {
        SetText(RestaurantBranding.SanitizeName(text));
    }

    /// <summary>Locks or unlocks the field.</summary>
    public void SetEditable(bool editable)
    {
        IsEditable = editable;
        Refresh();
    }

    /// <summary>Attaches to the keyboard and starts taking characters.</summary>
    public void Focus()
    {
        if (focused || !isActiveAndEnabled || !IsEditable)
        {
            return;
        }

        var keyboard = Keyboard.current;
        if (keyboard == null)
        {
            return;
        }

        subscribed = keyboard;
        // Unsubscribing first keeps one handler even if a subscription was left behind.
        subscribed.onTextInput -= HandleTextInput;
        subscribed.onTextInput += HandleTextInput;
        focused = true;
        Refresh();
    }

    /// <summary>Releases the keyboard without discarding the value.</summary>
    public void Blur()
    {
        ReleaseFocus();
    }

    /// <summary>Focuses the field when it is clicked.</summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        Focus();
    }

    private void Update()
    {
        if (!focused)
        {
            return;
        }

        var keyboard = Keyboard.current;
        if (keyboard == null)
        {
            ReleaseFocus();
            return;
        }

        // A keyboard that changed beneath us would leave text arriving on a
        // device that is not the one we subscribed to.
        if (!ReferenceEquals(keyboard, subscribed))
        {
            // Rebinds to the new keyboard, keeping the field focused only if it still can be.
            ReleaseFocus();
            Focus();
            return;
        }

        if (keyboard.backspaceKey.wasPressedThisFrame || keyboard.deleteKey.wasPressedThisFrame)
        {
            Backspace();
        }

        if (keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame)
        {
            // Enter and Escape only raise events; any focus change is up to their handlers.
            Submitted?.Invoke(value);
        }

        if (keyboard.escapeKey.wasPressedThisFrame)
        {
            Cancelled?.Invoke();
        }
    }

    private void HandleTextInput(char character)
    {
        if (!IsEditable || !focused)
        {
            return;
        }

        // Control characters arrive through this callback too; Enter, Escape
        // and Backspace are handled as keys above, so none may become text.
        if (character == '\b' || character == '\n' || character == '\r' || character == 27)
        {
            return;
        }

        // Names are capped at 24 characters; extra keystrokes are dropped silently.
        if (!RestaurantBranding.IsNameCharacter(character) || value.Length >= RestaurantBranding.MaxNameLength)
        {
            return;
        }

        SetText(value + character);
    }

    private void Backspace()
    {
        // A locked field keeps its value even while it still holds focus.
        if (!IsEditable || value.Length == 0)
        {
            return;
        }

        SetText(value.Substring(0, value.Length - 1));
    }

    private void SetText(string next)
    {
        if (value == next)
        {
            // A no-op edit still repaints, so a SetValue with the current value refreshes the look
            // without firing Changed.
            Refresh();
            return;
        }

        value = next;
        Refresh();
        Changed?.Invoke(value);
    }

    private void ReleaseFocus()
    {
        if (subscribed != null)
        {
            // Must unsubscribe so a disabled or destroyed field stops receiving keyboard text.
            subscribed.onTextInput -= HandleTextInput;
            subscribed = null;
        }

        focused = false;
        Refresh();
    }

    private void Refresh()
    {
        bool empty = string.IsNullOrEmpty(value);

        if (textLabel != null)
        {
            textLabel.text = empty ? placeholder : value;
            // Locked styling takes priority over placeholder and value colours.
            textLabel.color = !IsEditable ? lockedTextColor : empty ? placeholderColor : valueColor;
            textLabel.fontStyle = focused ? FontStyles.Bold : FontStyles.Normal;
        }

        if (background != null)
        {
            background.color = !IsEditable ? lockedColor : focused ? focusedColor : idleColor;
        }
    }
}

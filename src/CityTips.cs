using System;
using System.Collections.Generic;
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using KitchenRivals.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Shows one tutorial tip at a time from its own sequence, pausing gameplay for tips that wait on
/// "acknowledge" and saving progress after each change.
/// </summary>
public sealed class CityTips : MonoBehaviour
{
    [Tooltip("Path under a Resources folder holding the tip wording, without the extension.")]
    [SerializeField] private string copyResourcePath = "Localization/city_tips_en";
    [Header("Content")]
    [SerializeField] private GameContentCatalogSO catalog;
    [SerializeField] private TutorialSequenceSO tips;
    [Header("Panel")]
    [SerializeField] private GameObject panel;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI bodyText;
    [SerializeField] private Button dismissButton;
    [SerializeField] private TextMeshProUGUI dismissLabel;
    [SerializeField] private Button disableButton;

    private readonly Dictionary<string, TipCopy> copyById = new(StringComparer.Ordinal);

    [Serializable]
    private sealed class TipCopy
    {
        public string id;
        public string title;
        public string body;
    }

    [Serializable]
    private sealed class TipCopyFile
    {
        public TipCopy[] steps;
    }

    private RestaurantProfile profile;
    private TutorialProgress progress;
    private const string ModalId = "CityTips";
    private bool ownsModal;

    /// <summary>
    /// In Start rather than Awake, so CityPrelude can disable this component in its Awake before
    /// any tip is drawn.
    /// </summary>
    private void Start()
    {
        if (tips == null || panel == null)
        {
            enabled = false;
            return;
        }

        LoadCopy();
        ProfileService.Configure(catalog != null && catalog.balance != null ? catalog.balance.CreateProfile : null);
        profile = ProfileService.Current;
        if (profile == null)
        {
            enabled = false;
            return;
        }

        progress = new TutorialProgress(tips.CreateSteps(), profile);
        progress.StepChanged += Progress_StepChanged;
        if (dismissButton != null)
        {
            dismissButton.onClick.AddListener(Dismiss);
        }

        if (disableButton != null)
        {
            disableButton.onClick.AddListener(DisableTips);
        }

        Render(progress.CurrentStep);
    }

    private void OnDestroy()
    {
        if (progress != null)
        {
            progress.StepChanged -= Progress_StepChanged;
        }

        if (dismissButton != null)
        {
            dismissButton.onClick.RemoveListener(Dismiss);
        }

        if (disableButton != null)
        {
            disableButton.onClick.RemoveListener(DisableTips);
        }

        // Nothing should still be paused through a menu this object drew.
        SetPauseHeld(false);
    }

    // A disabled tip group must not keep the simulation paused.
    private void OnDisable()
    {
        SetPauseHeld(false);
    }

    /// <summary>
    /// Lets other systems report player actions; the profile is saved only when the event actually
    /// moves the sequence.
    /// </summary>
    public void Notify(string eventId)
    {
        if (progress != null && progress.Notify(eventId))
        {
            Persist();
        }
    }

    public void Dismiss()
    {
        if (progress == null || progress.CurrentStep == null)
        {
            return;
        }

        // The welcome tip is completed by its own event so it is recorded as done; any other tip
        // is skipped.
        bool changed = IsWelcome(progress.CurrentStep)
            ? progress.Notify("acknowledge")
            : progress.SkipCurrent();

        if (changed)
        {
            Persist();
        }
    }

    /// <summary>
    /// Puts the panel back and reclaims the foreground for it. Sibling index and the pause hold are both set by Render, so
    /// re-opening a tip can never leave one of them behind. Safe to call whether or not a tip is actually showing, because
    /// nothing shows unless there is one for it to show.
    /// </summary>
    public void Reassert()
    {
        Render(progress != null ? progress.CurrentStep : null);
    }

    // Holds the simulation for a blocking tip, and releases only a hold this panel took itself.
    private void SetPauseHeld(bool shouldHold)
    {
        // Taking the hold again while it is already held depends on TryOpen; the result simply
        // overwrites ownsModal.
        if (shouldHold)
        {
            ownsModal = GameplayModalPause.TryOpen(ModalId);
            return;
        }

        if (ownsModal)
        {
            GameplayModalPause.Close(ModalId);
        }

        ownsModal = false;
    }

    /// <summary>
    /// Progress is not notified, so the panel and pause are cleared directly here rather than
    /// through Render.
    /// </summary>
    private void DisableTips()
    {
        if (profile != null)
        {
            (profile.settings ??= new GameSettingsState()).tutorialEnabled = false;
        }

        Persist();
        if (panel != null)
        {
            panel.SetActive(false);
        }

        SetPauseHeld(false);
    }

    private void Progress_StepChanged(TutorialStepDefinition step)
    {
        Render(step);
    }

    // The panel's single entry point. Keeping the visibility decision here means tip completion, dismissal and tip-enable
    // resets all go through the same rule and none of them can show the panel without the pause-hold working alongside it.
    private void Render(TutorialStepDefinition step)
    {
        if (panel == null)
        {
            return;
        }

        // Without wording there is nothing to draw; without a step there is no tip, or the last one has finished.
        if (progress == null || !progress.IsEnabled || step == null || !copyById.TryGetValue(step.id, out TipCopy copy))
        {
            panel.SetActive(false);
            SetPauseHeld(false);
            return;
        }

        // titleText and bodyText are used without null checks, so the panel requires both to be
        // assigned.
        titleText.text = $"KITCHEN RAT  •  {copy.title}";
        bodyText.text = copy.body;
        if (dismissLabel != null)
        {
            dismissLabel.text = IsWelcome(step)
                ? "GOT IT"
                : "SKIP TIP";
        }

        panel.SetActive(true);

        // Reclaim the front in case a following step sat the panel behind one that drew later.
        panel.transform.SetAsLastSibling();

        SetPauseHeld(IsBlocking(step));
    }

    /// <summary>
    /// Only steps that wait for the player's acknowledgement stop the simulation; tips that wait on
    /// gameplay events leave it running so the player can do them.
    /// </summary>
    private static bool IsBlocking(TutorialStepDefinition step)
    {
        return string.Equals(step.requiredEvent, "acknowledge", StringComparison.Ordinal);
    }

    private static bool IsWelcome(TutorialStepDefinition step)
    {
        // Any id that ends in "welcome" counts, so the rule depends on that naming in the sequence
        // asset.
        return step.id.EndsWith("welcome", StringComparison.Ordinal);
    }

    private void Persist()
    {
        if (profile == null)
        {
            return;
        }

        // Same merge as CityPrelude: only tutorial steps and the tutorial flag are copied onto the
        // service's current profile before saving.
        RestaurantProfile current = ProfileService.Current;
        current.completedTutorialSteps = new List<string>(profile.completedTutorialSteps);
        if (profile.settings != null)
        {
            (current.settings ??= new GameSettingsState()).tutorialEnabled = profile.settings.tutorialEnabled;
        }

        ProfileService.Save(current);
    }

    private void LoadCopy()
    {
        TextAsset asset = Resources.Load<TextAsset>(copyResourcePath);
        if (asset == null)
        {
            Debug.LogError($"City tip copy was not found at Resources/{copyResourcePath}.", this);
            return;
        }

        TipCopyFile file = JsonUtility.FromJson<TipCopyFile>(asset.text);
        if (file?.steps == null)
        {
            return;
        }

        foreach (TipCopy value in file.steps)
        {
            if (value != null && !string.IsNullOrWhiteSpace(value.id))
            {
                copyById[value.id] = value;
            }
        }
    }
}

/*
 * Shows tutorial tips one step at a time, advancing on delivery events and button presses and
 * pausing gameplay while a tip waits for acknowledgement. Start loads tip text by step id, builds
 * the progress tracker from the catalog steps and player profile, subscribes to the delivery
 * manager, binds the buttons, then draws the current step. Each step change returns through
 * Render, which sets the text, shows or hides the panel and takes or drops the pause lease.
 * Progress is saved whenever the tracker accepts an event or skip.
 */
using System;
using System.Collections.Generic;
using KitchenRivals.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lightweight, interruptible service tips that explain requests, prep, delivery, and success.
/// </summary>
public sealed class KitchenRatTutorial : MonoBehaviour
{
    /// <summary>
    /// Lease key passed to GameplayModalPause; opening and closing must use the same value.
    /// </summary>
    private const string ModalId = "KitchenRatTutorial";
    /// <summary>
    /// Ordinal keys so step ids match exactly; filled once by LoadCopy and read by Render.
    /// </summary>
    private readonly Dictionary<string, TutorialCopy> copyById =
        new Dictionary<string, TutorialCopy>(StringComparer.Ordinal);
    private TutorialProgress progress;
    [SerializeField] private GameObject panel;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI bodyText;
    [SerializeField] private Button dismissButton;
    [SerializeField] private TextMeshProUGUI dismissLabel;
    [SerializeField] private Button disableButton;
    /// <summary>
    /// True only while this component's last TryOpen succeeded, so Close is never sent for a lease
    /// it does not hold.
    /// </summary>
    private bool ownsModal;

    private void Start()
    {
        // Without the delivery manager there is no catalog, profile or events, so the component
        // switches itself off and progress stays null.
        if (DeliveryManager.Instance == null)
        {
            enabled = false;
            return;
        }

        // Copy must be loaded before the first Render, which hides the panel for any step that has
        // no text.
        LoadCopy();
        progress = new TutorialProgress(
            DeliveryManager.Instance.ContentCatalog.tutorial.CreateSteps(),
            DeliveryManager.Instance.Profile);
        progress.StepChanged += Progress_StepChanged;
        DeliveryManager.Instance.OnRecipeRequested += DeliveryManager_OnRecipeRequested;
        DeliveryManager.Instance.OnRecipeSuccess += DeliveryManager_OnRecipeSuccess;
        DeliveryManager.Instance.OnRecipeFailed += DeliveryManager_OnRecipeFailed;
        DeliveryManager.Instance.OnDayCompleted += DeliveryManager_OnDayCompleted;
        // Must come before Render so a failed binding has already cleared enabled when the first
        // step is drawn.
        BindSerializedUI();
        Render(progress.CurrentStep);
    }

    private void OnDestroy()
    {
        if (progress != null) progress.StepChanged -= Progress_StepChanged;
        if (DeliveryManager.Instance != null)
        {
            DeliveryManager.Instance.OnRecipeRequested -= DeliveryManager_OnRecipeRequested;
            DeliveryManager.Instance.OnRecipeSuccess -= DeliveryManager_OnRecipeSuccess;
            DeliveryManager.Instance.OnRecipeFailed -= DeliveryManager_OnRecipeFailed;
            DeliveryManager.Instance.OnDayCompleted -= DeliveryManager_OnDayCompleted;
        }
        if (dismissButton != null) dismissButton.onClick.RemoveListener(DismissCurrent);
        if (disableButton != null) disableButton.onClick.RemoveListener(DisableTutorial);
        // Releases any pause this tip still holds so gameplay is not left frozen after the object
        // is gone.
        SetPauseHeld(false);
    }

    private void OnDisable() => SetPauseHeld(false);

    private void DeliveryManager_OnRecipeRequested(object sender, EventArgs e) =>
        Advance("order-requested");

    private void DeliveryManager_OnRecipeSuccess(
        object sender,
        DeliveryManager.OnRecipeDeliverEventArgs e) => Advance("delivery-success");

    private void DeliveryManager_OnRecipeFailed(
        object sender,
        DeliveryManager.OnRecipeDeliverEventArgs e)
    {
        // A failed delivery never advances progress; only during the first-delivery step the body
        // is replaced with a hint, which stays until the next Render rewrites it.
        if (progress.CurrentStep != null && progress.CurrentStep.id == "first-delivery")
        {
            SetTemporaryBody(
                "That plate did not match a waiting order. Clear failed food at the trash counter, then try again.");
        }
    }

    private void DeliveryManager_OnDayCompleted(
        object sender,
        DeliveryManager.OnDayCompletedEventArgs e) => Advance("day-completed");

    private void Advance(string eventId)
    {
        // Notify returns true only when the tracker accepted the event, so a save happens only on
        // real progress.
        if (progress.Notify(eventId)) DeliveryManager.Instance.SaveTutorialProgress();
    }

    private void DismissCurrent()
    {
        if (progress.CurrentStep == null) return;
        // The welcome step completes by being acknowledged; any other step is skipped instead, and
        // each path saves only on a reported change.
        if (progress.CurrentStep.id == "welcome")
        {
            if (progress.Notify("acknowledge")) DeliveryManager.Instance.SaveTutorialProgress();
        }
        else if (progress.SkipCurrent())
        {
            DeliveryManager.Instance.SaveTutorialProgress();
        }
    }

    private void DisableTutorial()
    {
        DeliveryManager.Instance.DisableTutorial();
        panel.SetActive(false);
        SetPauseHeld(false);
    }

    private void Progress_StepChanged(TutorialStepDefinition step) => Render(step);

    private void Render(TutorialStepDefinition step)
    {
        // A component that BindSerializedUI disabled shows nothing and holds no pause.
        if (panel == null || !enabled) return;
        if (!progress.IsEnabled || step == null)
        {
            panel.SetActive(false);
            SetPauseHeld(false);
            return;
        }
        // A step with no loaded copy is never shown and never pauses, for example every step when
        // the JSON resource was missing.
        if (!copyById.TryGetValue(step.id, out TutorialCopy copy))
        {
            panel.SetActive(false);
            SetPauseHeld(false);
            return;
        }
        titleText.text = "KITCHEN RAT  •  " + copy.title;
        bodyText.text = copy.body;
        dismissLabel.text = step.id == "welcome" ? "GOT IT" : "SKIP TIP";
        panel.SetActive(true);
        // Moving the panel to the last sibling draws it above its sibling UI.
        panel.transform.SetAsLastSibling();
        SetPauseHeld(IsBlocking(step));
    }

    /// <summary>
    /// A step blocks only when it waits for the acknowledge event, which in this class only the
    /// dismiss button on the welcome step sends.
    /// </summary>
    private static bool IsBlocking(TutorialStepDefinition step) =>
        string.Equals(step.requiredEvent, "acknowledge", StringComparison.Ordinal);

    private void SetPauseHeld(bool shouldHold)
    {
        if (shouldHold) ownsModal = GameplayModalPause.TryOpen(ModalId);
        else
        {
            if (ownsModal) GameplayModalPause.Close(ModalId);
            ownsModal = false;
        }
    }

    private void SetTemporaryBody(string message)
    {
        if (bodyText != null) bodyText.text = message;
    }

    [Serializable]
    private sealed class TutorialCopy
    {
        public string id;
        public string title;
        public string body;
    }

    [Serializable]
    private sealed class TutorialCopyFile
    {
        public TutorialCopy[] steps;
    }

    private void LoadCopy()
    {
        TextAsset asset = Resources.Load<TextAsset>("Localization/tutorial_en");
        if (asset == null)
        {
            Debug.LogError("Kitchen Rat tutorial copy was not found.");
            return;
        }
        TutorialCopyFile file = JsonUtility.FromJson<TutorialCopyFile>(asset.text);
        if (file?.steps == null) return;
        foreach (TutorialCopy item in file.steps)
        {
            // Entries with a blank id are dropped; a repeated id keeps the last entry.
            if (item != null && !string.IsNullOrWhiteSpace(item.id)) copyById[item.id] = item;
        }
    }

    private void BindSerializedUI()
    {
        if (panel == null || titleText == null || bodyText == null || dismissButton == null ||
            dismissLabel == null || disableButton == null)
        {
            Debug.LogError("KitchenRatTutorial requires the serialized TutorialPrompt prefab references.",
                this);
            enabled = false;
            return;
        }
        dismissButton.onClick.AddListener(DismissCurrent);
        disableButton.onClick.AddListener(DisableTutorial);
    }
}

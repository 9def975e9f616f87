using System;
using System.Collections.Generic;
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using KitchenRivals.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A short comic that runs in the tutorial's slot, ahead of the city, when the player has not chosen a restaurant yet. Each
/// story step is one illustrated panel with its caption painted over the art, so the story reads as a comic rather than as
/// prose on a dark card. The sequence is the existing "welcome" tutorial, reused rather than re-written: "Next"
/// calls Notify("acknowledge"), which is the only event that moves it, and the steps that follow it wait on the player doing
/// things that cannot happen until a restaurant is chosen. Once a restaurant exists the sequence is complete, the panel stays
/// hidden, and the normal city tips take over unchanged.
/// </summary>
public sealed class CityPrelude : MonoBehaviour
{
    [Tooltip("Path under a Resources folder holding the panel wording, without the extension.")]
    [SerializeField] private string copyResourcePath = "Localization/city_prelude_en";

    [Header("Content")]
    [SerializeField] private GameContentCatalogSO catalog;
    [SerializeField] private TutorialSequenceSO sequence;

    [Header("Full-screen panel")]
    [SerializeField] private GameObject panel;

    [Tooltip("The two illustration layers. They alternate as the comic turns, so one can fade over the other.")]
    [SerializeField] private RawImage artA;
    [SerializeField] private CanvasGroup artAGroup;
    [SerializeField] private RawImage artB;
    [SerializeField] private CanvasGroup artBGroup;

    [Tooltip("One illustration per beat, in the sequence's order. The pairing is by position: beat i draws artPerBeat[i].")]
    [SerializeField] private Texture2D[] artPerBeat;

    [Tooltip("Left blank in the rig; the city's name is what a masthead should carry, and it is not per-beat content.")]
    [SerializeField] private TextMeshProUGUI pageTitle;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI bodyText;
    [SerializeField] private TextMeshProUGUI stepLabel;
    [SerializeField] private TextMeshProUGUI hintLabel;

    [Tooltip("The caption band, which rises into place on every beat.")]
    [SerializeField] private RectTransform caption;
    [SerializeField] private CanvasGroup captionGroup;

    [Tooltip("The full-screen backdrop, so a click anywhere turns the page.")]
    [SerializeField] private Button advanceButton;

    [Header("Animation")]
    [Tooltip("How long the incoming panel takes to fade up over the outgoing one, in unscaled seconds.")]
    [SerializeField] private float crossfadeDuration = 0.6f;

    [Tooltip("How far the incoming picture pushes forward as it arrives. Larger reads as more cinematic.")]
    [SerializeField] private float entranceZoom = 0.05f;

    [Tooltip("Slow drift across a panel that is left on screen, so a still storyboard still feels alive.")]
    [SerializeField] private float kenBurnsZoom = 0.05f;
    [SerializeField] private float kenBurnsDuration = 10f;

    [Tooltip("Held back so the caption lands after the picture rather than with it.")]
    [SerializeField] private float captionDelay = 0.14f;
    [SerializeField] private float captionDuration = 0.45f;

    [Tooltip("How far below its resting place the caption starts.")]
    [SerializeField] private float captionRise = 30f;

    [Header("Deferred tips")]
    [Tooltip("Held back while the comic runs. Its camera-controls tip belongs after the page, not layered under it.")]
    [SerializeField] private CityTips tips;

    private const string ModalId = "CityPrelude";
    private const string AdvanceEvent = "acknowledge";

    private readonly Dictionary<string, PanelCopy> copyById = new(StringComparer.Ordinal);
    private RestaurantProfile profile;
    private TutorialProgress progress;
    private bool ownsModal;
    private bool storyPending;

    private RawImage front;
    private RawImage back;
    private CanvasGroup frontGroup;
    private CanvasGroup backGroup;
    private Vector2 captionHome;

    private float elapsed;
    private Vector2 lastFrontSize;
    private Vector2 lastBackSize;

    [Serializable]
    private sealed class PanelCopy
    {
        public string id;
        public string title;
        public string body;
    }

    [Serializable]
    private sealed class PanelCopyFile
    {
        public PanelCopy[] steps;
    }

    private void Awake()
    {
        if (sequence == null || panel == null || artA == null || artB == null)
        {
            Debug.LogError("CityPrelude needs a tutorial sequence and two illustration layers.", this);
            Hide();
            return;
        }

        // Layer A starts as the front and B as the back; Render swaps the pair on every beat, so
        // after the first render B is the visible one.
        front = artA;
        frontGroup = artAGroup;
        back = artB;
        backGroup = artBGroup;

        if (caption != null)
        {
            captionHome = caption.anchoredPosition;
        }

        LoadCopy();
        ProfileService.Configure(catalog != null && catalog.balance != null ? catalog.balance.CreateProfile : null);
        profile = ProfileService.Current;
        if (profile == null)
        {
            Hide();
            return;
        }

        // Progress reads and writes the same profile object, so Persist copies completed steps
        // from it into whatever ProfileService.Current is at save time.
        progress = new TutorialProgress(sequence.CreateSteps(), profile);
        // Looks for the one unfinished step, not for progress being enabled as a whole: tips finish on their own schedule, and
        // gating the comic on that made it skip straight into the city instead of opening with it.
        storyPending = progress.IsEnabled
            && progress.CurrentStep != null
            && string.IsNullOrEmpty(profile.selectedLocationId);

        if (!storyPending)
        {
            Hide();
            return;
        }

        // The welcome copy belongs to this page now. Leaving the tip group enabled would layer Kitchen Rat's version over the
        // comic once its own start has run, and CityTips deliberately reasserts its panel rather than defending against that.
        if (tips != null)
        {
            tips.enabled = false;
        }

        // Removing before adding keeps a second Awake on the same button from wiring Advance
        // twice, which would notify twice per click and skip a beat.
        if (advanceButton != null)
        {
            advanceButton.onClick.RemoveListener(Advance);
            advanceButton.onClick.AddListener(Advance);
        }

        // Subscribed only when the story is pending, so a player who already has a restaurant
        // never reacts to step changes here.
        progress.StepChanged += Progress_StepChanged;
        Hide();
    }

    private void Start()
    {
        if (!storyPending)
        {
            return;
        }

        // Last child, so a panel that is already active when this rebuilds itself lands on top of the canvas.
        transform.SetAsLastSibling();

        // Unlike a tip, the comic owns the screen while it is up. The pause is what keeps the city from running underneath
        // it; the rig's own first tip was the tell, arriving half a second after this page had faded in.
        ownsModal = GameplayModalPause.TryOpen(ModalId);
        // The comic still renders without the pause; only a hold this page actually took is
        // released later, so another modal's hold is never closed from here.
        if (!ownsModal)
        {
            Debug.LogWarning("CityPrelude could not claim the modal pause; another modal is already open.", this);
        }

        Render(progress.CurrentStep);
    }

    private void Update()
    {
        if (!storyPending || panel == null || !panel.activeSelf)
        {
            return;
        }

        // Unscaled time, because the modal pause may stop scaled time and the comic would
        // otherwise freeze on its first frame.
        elapsed += Time.unscaledDeltaTime;

        // A zero duration snaps straight to the finished state instead of dividing by zero.
        float incoming = crossfadeDuration > 0f ? Mathf.Clamp01(elapsed / crossfadeDuration) : 1f;
        float eased = EaseOutCubic(incoming);

        // Incoming fades up over an outgoing that is simply left in place, so the comic never passes through a black frame.
        if (frontGroup != null)
        {
            frontGroup.alpha = eased;
        }

        if (backGroup != null)
        {
            // Outside the crossfade window the back layer is forced to zero, so once the incoming
            // panel is fully up the old art cannot bleed through a translucent front.
            backGroup.alpha = incoming > 0f && incoming < 1f ? 1f : 0f;
        }

        if (front != null)
        {
            front.rectTransform.localScale = Vector3.one * ScaleAt(elapsed);
        }

        // Negative until captionDelay has passed, so Clamp01 holds the caption at 0 first; with
        // delay 0.14 and duration 0.45 it is fully in at 0.59 seconds.
        float captionT = EaseOutCubic(captionDuration > 0f ? Mathf.Clamp01((elapsed - captionDelay) / captionDuration) : 1f);
        if (captionGroup != null)
        {
            captionGroup.alpha = captionT;
        }

        if (caption != null)
        {
            // captionT of 0 puts the band captionRise below home, 30 units with the defaults, and
            // 1 puts it exactly at home.
            caption.anchoredPosition = captionHome + new Vector2(0f, -captionRise * (1f - captionT));
        }

        RefreshCover();
    }

    private void OnDestroy()
    {
        if (progress != null)
        {
            progress.StepChanged -= Progress_StepChanged;
        }

        if (advanceButton != null)
        {
            advanceButton.onClick.RemoveListener(Advance);
        }

        // Closed here as well as in Finish, because destroying the object mid-comic would
        // otherwise leave the city paused.
        if (ownsModal)
        {
            GameplayModalPause.Close(ModalId);
            ownsModal = false;
        }
    }

    /// <summary>Bound to the backdrop's click. Marks the comic's step done and moves on.</summary>
    public void Advance()
    {
        if (progress == null)
        {
            return;
        }

        // Notify("acknowledge") is what the welcome step is defined on; the panels after it wait on events the
        // player can only reach once a restaurant exists, so this is the last thing the comic itself can do.
        if (!progress.Notify(AdvanceEvent))
        {
            // Nothing moved, so the comic has nothing left to show; save and close.
            Persist();
            Finish();
            return;
        }

        Persist();
    }

    private void Progress_StepChanged(TutorialStepDefinition step)
    {
        if (step == null)
        {
            // The sequence ran out before a restaurant was chosen, which the step layout prevents; close rather than strand a
            // full-screen modal over the city.
            Finish();
            return;
        }

        Render(step);
    }

    private void Render(TutorialStepDefinition step)
    {
        if (panel == null || step == null)
        {
            return;
        }

        List<TutorialStepDefinition> steps = sequence != null ? sequence.steps : null;
        if (steps == null || steps.Count == 0)
        {
            Debug.LogError("City prelude has no beats to draw.", this);
            Finish();
            return;
        }

        // Matched by id rather than by reference, so a step built by CreateSteps still finds its
        // position in the asset's list.
        int index = IndexOf(steps, step);
        if (index < 0)
        {
            Debug.LogWarning($"City prelude step '{step.id}' is not in the sequence; closing.", this);
            Finish();
            return;
        }

        if (pageTitle != null)
        {
            pageTitle.text = CityManager.CityName.ToUpperInvariant();
        }

        if (stepLabel != null)
        {
            stepLabel.text = $"{index + 1} / {steps.Count}";
        }

        if (hintLabel != null)
        {
            hintLabel.text = index == steps.Count - 1 ? "CLICK TO BEGIN" : "CLICK TO CONTINUE";
        }

        if (copyById.TryGetValue(step.id, out PanelCopy copy))
        {
            if (titleText != null)
            {
                titleText.text = copy.title;
            }

            if (bodyText != null)
            {
                bodyText.text = copy.body;
            }
        }
        else
        {
            Debug.LogWarning($"City prelude has no wording for beat '{step.id}'.", this);
        }

        // A beat beyond the art array draws no texture; ApplyCover then resets the uvRect to the
        // full rect.
        Texture2D art = artPerBeat != null && index < artPerBeat.Length ? artPerBeat[index] : null;

        // The incoming beat is always drawn on the current back layer, so the previous beat stays
        // fully opaque underneath while the new one fades in.
        RawImage outgoing = front;
        CanvasGroup outgoingGroup = frontGroup;
        RawImage incoming = back;
        CanvasGroup incomingGroup = backGroup;

        if (incoming != null)
        {
            incoming.texture = art;
            ApplyCover(incoming, art);

            // It arrives already pushed in, so the drift afterwards is the only motion the eye reads.
            incoming.rectTransform.localScale = Vector3.one * (1f + entranceZoom);
        }

        if (incomingGroup != null)
        {
            incomingGroup.alpha = 0f;
        }

        if (outgoingGroup != null)
        {
            outgoingGroup.alpha = 1f;
        }

        // Swap rather than copy, so each layer's CanvasGroup and RawImage stay paired with the RectTransform the code treats as theirs.
        front = incoming;
        frontGroup = incomingGroup;
        back = outgoing;
        backGroup = outgoingGroup;

        // Sizes are captured now so RefreshCover only recrops after the layout actually changes
        // size.
        lastFrontSize = front != null ? front.rectTransform.rect.size : Vector2.zero;
        lastBackSize = back != null ? back.rectTransform.rect.size : Vector2.zero;
        // Resetting elapsed restarts the crossfade, the entrance zoom and the caption rise
        // together for the new beat.
        elapsed = 0f;

        panel.SetActive(true);
    }

    private static int IndexOf(List<TutorialStepDefinition> steps, TutorialStepDefinition step)
    {
        for (int i = 0; i < steps.Count; i++)
        {
            TutorialStepDefinition candidate = steps[i];
            if (candidate != null && string.Equals(candidate.id, step.id, StringComparison.Ordinal))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// During the crossfade the picture eases from 1 + entranceZoom down to 1; afterwards it drifts
    /// back up to 1 + kenBurnsZoom over kenBurnsDuration on a smoothstep curve. With the defaults
    /// it goes from 1.05 to 1 in 0.6 s, then to 1.05 again by 10.6 s.
    /// </summary>
    private float ScaleAt(float t)
    {
        if (crossfadeDuration > 0f && t < crossfadeDuration)
        {
            return Mathf.Lerp(1f + entranceZoom, 1f, EaseOutCubic(t / crossfadeDuration));
        }

        float roam = kenBurnsDuration > 0f ? Mathf.Clamp01((t - crossfadeDuration) / kenBurnsDuration) : 1f;
        return Mathf.Lerp(1f, 1f + kenBurnsZoom, roam * roam * (3f - 2f * roam));
    }

    /// <summary>
    /// Fast start and slow landing: t of 0.5 gives 0.875.
    /// </summary>
    private static float EaseOutCubic(float t)
    {
        float remaining = 1f - Mathf.Clamp01(t);
        return 1f - remaining * remaining * remaining;
    }

    /// <summary>
    /// The panel's height follows its width, so the picture is recropped whenever the rect's size moves. Cover rather than
    /// stretch, because distorting the illustration is worse than cutting a sliver off its edges.
    /// </summary>
    private void RefreshCover()
    {
        if (front != null && front.rectTransform.rect.size != lastFrontSize)
        {
            lastFrontSize = front.rectTransform.rect.size;
            ApplyCover(front, front.texture);
        }

        if (back != null && back.rectTransform.rect.size != lastBackSize)
        {
            lastBackSize = back.rectTransform.rect.size;
            ApplyCover(back, back.texture);
        }
    }

    private static void ApplyCover(RawImage image, Texture texture)
    {
        if (image == null)
        {
            return;
        }

        Rect rect = image.rectTransform.rect;
        if (texture == null || rect.width <= 0f || rect.height <= 0f)
        {
            image.uvRect = new Rect(0f, 0f, 1f, 1f);
            return;
        }

        // With a 2:1 texture in a 1:1 view, keep is 0.5 and the uvRect becomes x 0.25, width 0.5,
        // so only the sides are cropped and the centre is kept.
        float viewAspect = rect.width / rect.height;
        float textureAspect = texture.width / (float)texture.height;

        if (textureAspect > viewAspect)
        {
            float keep = viewAspect / textureAspect;
            image.uvRect = new Rect((1f - keep) * 0.5f, 0f, keep, 1f);
        }
        else
        {
            float keep = textureAspect / viewAspect;
            image.uvRect = new Rect(0f, (1f - keep) * 0.5f, 1f, keep);
        }
    }

    /// <summary>
    /// Order matters: tips are re-enabled only after the pause is released, so a blocking tip can
    /// claim the modal pause itself.
    /// </summary>
    private void Finish()
    {
        storyPending = false;
        Hide();

        // Dropping progress makes any later Advance click return early rather than notify a
        // finished sequence.
        if (progress != null)
        {
            progress.StepChanged -= Progress_StepChanged;
            progress = null;
        }

        if (ownsModal)
        {
            GameplayModalPause.Close(ModalId);
            ownsModal = false;
        }

        if (tips != null)
        {
            tips.enabled = true;
        }
    }

    private void Hide()
    {
        if (panel != null)
        {
            panel.SetActive(false);
        }
    }

    private void Persist()
    {
        if (profile == null)
        {
            return;
        }

        // Written into the service's current profile instead of saving the cached one, so that
        // fields changed elsewhere since Awake are not overwritten.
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
            Debug.LogError($"City prelude copy was not found at Resources/{copyResourcePath}.", this);
            return;
        }

        PanelCopyFile file = JsonUtility.FromJson<PanelCopyFile>(asset.text);
        if (file?.steps == null)
        {
            return;
        }

        // A later entry with the same id replaces the earlier one; entries with a blank id are
        // dropped.
        foreach (PanelCopy value in file.steps)
        {
            if (value != null && !string.IsNullOrWhiteSpace(value.id))
            {
                copyById[value.id] = value;
            }
        }
    }
}

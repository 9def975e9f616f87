/*
 * Runs the shop-branding card. Open reloads the profile from the CityManager, builds the colour
 * and logo rows once, seeds the name field and selections, shows the panel and tries to claim the
 * gameplay pause under ModalId. Clicks on a colour or logo and edits to the name all go through
 * ApplyPreview, which repaints the plate, monogram, name and selection rings from the current keys
 * and typed text. Confirm writes onto a freshly reloaded profile, commits it and closes. Close
 * releases the pause only if this card claimed it, and raises Closed only when the card was open.
 */
using System;
using System.Collections.Generic;
using KitchenRivals.Simulation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "sign up" card: a small modal where the operator signs their shop with a
/// name, a banner colour and a logo.
///
/// The modal keeps no data of its own. Confirming writes three fields onto the
/// <see cref="RestaurantProfile"/> (<c>restaurantName</c>,
/// <c>branding.colorKey</c>, <c>branding.logoKey</c>), commits it through the
/// <see cref="CityManager"/> and closes.
///
/// The colour swatches and logo chips are built at run time from the
/// <see cref="RestaurantBranding"/> palette and logo list. Each sits on the
/// background plate sprite; swatches are tinted with the palette colour, logo
/// chips show the texture from <see cref="RestaurantLogoCatalog"/>.
/// </summary>
public class BrandingModal : MonoBehaviour
{
    /// <summary>
    /// Passed to both GameplayModalPause.TryOpen and Close, so the claim is released under the same
    /// key it was taken with.
    /// </summary>
    public const string ModalId = "restaurant-branding";

    [Header("Rig")]
    [SerializeField] private GameObject panel;
    [SerializeField] private TextMeshProUGUI cityLabel;
    [SerializeField] private BrandNameField nameInput;
    [SerializeField] private Image previewPlate;
    [SerializeField] private TextMeshProUGUI previewGlyph;
    [SerializeField] private TextMeshProUGUI previewName;
    [SerializeField] private RectTransform colorContainer;
    [SerializeField] private RectTransform logoContainer;
    [SerializeField] private Button confirmButton;
    [SerializeField] private Button skipButton;
    /// <summary>
    /// Shared plate sprite for every swatch and logo chip; those plates are tinted through each
    /// button's colour block rather than through this sprite.
    /// </summary>
    [SerializeField] private Sprite backgroundUISprite;

    [Header("Owner")]
    [SerializeField] private CityManager cityManager;

    /// <summary>
    /// Snapshot from the last Open. PreviewName reads its name, and Confirm falls back to it when a
    /// reload returns null.
    /// </summary>
    private RestaurantProfile working;
    /// <summary>
    /// True only when TryOpen succeeded, so Close and OnDestroy never release a pause that another
    /// modal holds.
    /// </summary>
    private bool ownsModal;
    /// <summary>
    /// Makes a second Open a no-op and decides whether Close raises Closed.
    /// </summary>
    private bool open;

    /// <summary>
    /// Filled once by BuildSwatches; a non-empty list makes later builds return early, so the rows
    /// are created on the first Open only.
    /// </summary>
    private readonly List<Swatch> swatches = new List<Swatch>();
    private readonly List<LogoChip> logoChips = new List<LogoChip>();
    /// <summary>
    /// Overwritten in Open by SelectColor and SelectLogo; these starting keys show only if
    /// ApplyPreview runs before any Open.
    /// </summary>
    private string selectedColorKey = "flame";
    private string selectedLogoKey = "logo2";

    /// <summary>
    /// Fill of the logo chip plates; the hover and pressed shades in BuildLogoChips are mixed from
    /// it.
    /// </summary>
    private static readonly Color Well = new Color(0.118f, 0.176f, 0.251f, 1f); // navy-deep #1E2D40

    public bool IsOpen => open;

    /// <summary>Raised when the modal closes for any reason (branded or skipped).</summary>
    public event Action Closed;

    /// <summary>
    /// RemoveAllListeners drops listeners added from script, so Confirm and Close are each attached
    /// once.
    /// </summary>
    private void Awake()
    {
        if (confirmButton != null)
        {
            confirmButton.onClick.RemoveAllListeners();
            confirmButton.onClick.AddListener(Confirm);
        }
        if (skipButton != null)
        {
            skipButton.onClick.RemoveAllListeners();
            skipButton.onClick.AddListener(Close);
        }
        if (nameInput != null)
        {
            // Changed repaints the preview, Submitted saves as the confirm button does, and
            // Cancelled closes without saving; OnDestroy undoes all three.
            nameInput.Changed += OnNameChanged;
            nameInput.Submitted += OnNameSubmitted;
            nameInput.Cancelled += Close;
        }
        // Starts hidden until Open is called.
        if (panel != null) panel.SetActive(false);
    }

    /// <summary>
    /// Unsubscribes because the field can outlive this component, and drops a pause claim still
    /// held so it does not outlast the card.
    /// </summary>
    private void OnDestroy()
    {
        if (nameInput != null)
        {
            nameInput.Changed -= OnNameChanged;
            nameInput.Submitted -= OnNameSubmitted;
            nameInput.Cancelled -= Close;
        }

        if (ownsModal)
        {
            GameplayModalPause.Close(ModalId);
            ownsModal = false;
        }
    }

    /// <summary>Opens the card, seeded from the live profile.</summary>
    public void Open()
    {
        // Ignoring a repeat Open keeps the pause from being claimed twice and the selections from
        // being reseeded mid-edit.
        if (open) return;

        if (cityManager == null)
        {
            Debug.LogError("[BRANDING] No CityManager is wired; the sign could not be saved.", this);
            return;
        }

        working = cityManager.ReloadProfile();
        if (working == null)
        {
            Debug.LogError("[BRANDING] There is no profile to brand.", this);
            return;
        }
        // Runs before BrandColorKey and BrandLogoKey are read below.
        RestaurantBranding.EnsureDefaults(working);

        BuildSwatches();
        BuildLogoChips();

        // The label comes from the static CityName, not from the profile.
        if (cityLabel != null) cityLabel.text = CityManager.CityName.ToUpperInvariant();

        // The default name is shown blank in the field rather than as a value.
        bool firstTime = working.DisplayName == "My Restaurant";
        // The exact comparison above means only the literal default name is blanked; any other
        // name is placed in the field for editing.
        if (nameInput != null)
        {
            nameInput.SetEditable(true);
            nameInput.SetValue(firstTime ? string.Empty : working.DisplayName);
        }

        // Runs after the field is filled, so the repaint these calls trigger already shows the
        // typed name.
        SelectColor(working.BrandColorKey);
        SelectLogo(working.BrandLogoKey);

        if (panel != null)
        {
            panel.SetActive(true);
            // Moves the panel to last among its siblings so it draws over them.
            panel.transform.SetAsLastSibling();
        }
        open = true;

        // When another modal holds the pause, the card still opens, but ownsModal stays false and
        // Close will leave that pause alone.
        ownsModal = GameplayModalPause.TryOpen(ModalId);
        if (!ownsModal)
        {
            Debug.LogWarning("[BRANDING] Another modal is already open; the sign will not pause the game.", this);
        }

        if (nameInput != null) nameInput.Focus();
    }

    /// <summary>
    /// Reads the field and selections, writes the three fields, and commits through
    /// <see cref="CityManager.CommitProfile"/>.
    /// </summary>
    public void Confirm()
    {
        // Without a manager nothing can be saved, so the card just closes.
        if (cityManager == null) { Close(); return; }

        string typed = nameInput != null ? nameInput.Value : string.Empty;

        // Write onto a *fresh* snapshot so a concurrent mutation is not clobbered.
        RestaurantProfile target = cityManager.ReloadProfile() ?? working;
        // Reached only when the reload and the snapshot from Open are both null.
        if (target == null) { Close(); return; }

        RestaurantBranding.EnsureDefaults(target);
        // For example, on a first open the field is blank, so safeName is empty and the name stays
        // the current DisplayName ("My Restaurant").
        string safeName = RestaurantBranding.SanitizeName(typed);
        target.restaurantName = string.IsNullOrEmpty(safeName)
            ? target.DisplayName                       // blank == keep the current name, never == wipe it
            : safeName;
        // Keys are normalized again on write, whatever path set the selection.
        target.branding.colorKey = RestaurantBranding.NormalizeKey(selectedColorKey);
        target.branding.logoKey = RestaurantBranding.NormalizeLogoKey(selectedLogoKey);

        // Committing before Close means Closed handlers see the saved profile.
        cityManager.CommitProfile(target);
        Close();
    }

    public void Close()
    {
        // The field loses focus before the panel is hidden.
        if (nameInput != null) nameInput.Blur();
        if (panel != null) panel.SetActive(false);

        // Captured before clearing, so Closed fires once per open; a Close on a card that is not
        // open, such as a Cancel from the field, raises nothing.
        bool wasOpen = open;
        open = false;

        if (ownsModal)
        {
            GameplayModalPause.Close(ModalId);
            ownsModal = false;
        }
        if (wasOpen) Closed?.Invoke();
    }

    /// <summary>
    /// Stores the normalized key so ApplyPreview's exact key comparison can light the matching
    /// swatch.
    /// </summary>
    public void SelectColor(string colorKey)
    {
        selectedColorKey = RestaurantBranding.NormalizeKey(colorKey);
        ApplyPreview();
    }

    /// <summary>
    /// Same as SelectColor, for logos.
    /// </summary>
    public void SelectLogo(string logoKey)
    {
        selectedLogoKey = RestaurantBranding.NormalizeLogoKey(logoKey);
        ApplyPreview();
    }

    private void OnNameChanged(string value) => ApplyPreview();
    private void OnNameSubmitted(string value) => Confirm();

    /// <summary>
    /// Called on every selection and name edit; it recomputes all visuals from the current keys and
    /// text rather than updating single parts.
    /// </summary>
    private void ApplyPreview()
    {
        Color swatch = RestaurantBranding.Color(selectedColorKey);
        string shown = PreviewName();

        if (previewPlate != null) previewPlate.color = swatch;
        if (previewGlyph != null)
        {
            previewGlyph.text = RestaurantBranding.Monogram(shown);
            // Mixes 62% toward black. For example, a pure red swatch (1, 0, 0) gives a glyph of
            // (0.38, 0, 0).
            previewGlyph.color = Color.Lerp(swatch, Color.black, 0.62f);
        }
        if (previewName != null)
        {
            previewName.text = shown.ToUpperInvariant();
            previewName.color = swatch;
        }

        for (int i = 0; i < swatches.Count; i++)
        {
            // Exactly one ring per row shows, by exact key match; this relies on selectedColorKey
            // already being normalized to a palette key.
            if (swatches[i].Ring != null) swatches[i].Ring.enabled = swatches[i].Key == selectedColorKey;
        }
        // Logo rings follow the same single-match rule as the colour rings.
        for (int i = 0; i < logoChips.Count; i++)
        {
            if (logoChips[i].Ring != null) logoChips[i].Ring.enabled = logoChips[i].Key == selectedLogoKey;
        }
    }

    /// <summary>
    /// Typed text wins. Otherwise this returns the profile's name, or "My Restaurant" when no
    /// profile is loaded.
    /// </summary>
    private string PreviewName()
    {
        string typed = nameInput != null ? nameInput.Value : string.Empty;
        if (!string.IsNullOrEmpty(typed)) return typed;
        if (working != null && working.DisplayName != "My Restaurant")
        {
            return working.DisplayName;
        }
        return "My Restaurant";
    }

    // ------------------------------------------------------------------
    // Swatch + logo surfaces — made at run time, so the rows follow the
    // RestaurantBranding palette/logo list rather than a hand-placed hierarchy.
    // ------------------------------------------------------------------

    private void BuildSwatches()
    {
        // Skips the build when the container is missing or the row already exists, so reopening
        // never duplicates swatches.
        if (colorContainer == null || swatches.Count > 0) return;

        // Reuses a layout group on the container or adds one. Child sizing is switched off so each
        // 64×64 sizeDelta set below is kept.
        HorizontalLayoutGroup row = colorContainer.GetComponent<HorizontalLayoutGroup>();
        if (row == null) row = colorContainer.gameObject.AddComponent<HorizontalLayoutGroup>();
        row.spacing = 12f;
        row.childAlignment = TextAnchor.MiddleCenter;
        row.childControlWidth = false;
        row.childControlHeight = false;
        row.childForceExpandWidth = false;
        row.childForceExpandHeight = false;

        for (int i = 0; i < RestaurantBranding.PaletteCount; i++)
        {
            string key = RestaurantBranding.PaletteKey(i);
            Color color = RestaurantBranding.PaletteColor(i);

            GameObject go = new GameObject("Swatch_" + key, typeof(RectTransform));
            // Passing false keeps the local size and position rather than the world position.
            go.transform.SetParent(colorContainer, false);
            var rt = (go.transform as RectTransform);
            rt.sizeDelta = new Vector2(64f, 64f);

            Image image = go.AddComponent<Image>();
            image.sprite = backgroundUISprite;
            // The white base lets the ColorTint transition supply the palette colour as the
            // visible fill.
            image.color = Color.white;

            Button button = go.AddComponent<Button>();
            button.targetGraphic = image;
            button.transition = Selectable.Transition.ColorTint;
            ColorBlock colors = button.colors;
            colors.normalColor = color;
            // For example, red (1, 0, 0) hovers at (1, 0.25, 0.25).
            colors.highlightedColor = Color.Lerp(color, Color.white, 0.25f);
            colors.pressedColor = Color.Lerp(color, Color.black, 0.2f);
            // selectedColor matches normal, so a clicked swatch keeps its true colour; the outline
            // ring marks the selection instead.
            colors.selectedColor = color;
            colors.disabledColor = new Color(color.r, color.g, color.b, 0.4f);
            button.colors = colors;

            Navigation nav = button.navigation;
            // With navigation off, arrow keys and gamepads do not move focus between swatches.
            nav.mode = Navigation.Mode.None;
            button.navigation = nav;

            // Starts hidden; ApplyPreview turns it on for the swatch whose key equals
            // selectedColorKey.
            Outline ring = go.AddComponent<Outline>();
            ring.effectColor = Color.white;
            ring.effectDistance = new Vector2(3f, 3f);
            ring.enabled = false;

            string captured = key;
            button.onClick.AddListener(() => SelectColor(captured));

            swatches.Add(new Swatch { Key = key, Ring = ring });
        }
    }

    /// <summary>
    /// Same build-once pattern as BuildSwatches, but every plate gets the Well tint. A missing
    /// catalog or texture gives a faint white placeholder instead of a logo.
    /// </summary>
    private void BuildLogoChips()
    {
        if (logoContainer == null || logoChips.Count > 0) return;

        HorizontalLayoutGroup row = logoContainer.GetComponent<HorizontalLayoutGroup>();
        if (row == null) row = logoContainer.gameObject.AddComponent<HorizontalLayoutGroup>();
        row.spacing = 12f;
        row.childAlignment = TextAnchor.MiddleCenter;
        row.childControlWidth = false;
        row.childControlHeight = false;
        row.childForceExpandWidth = false;
        row.childForceExpandHeight = false;

        // Loaded once per build and shared by all chips in the loop.
        RestaurantLogoCatalog catalog = RestaurantLogoCatalog.Load();

        for (int i = 0; i < RestaurantBranding.LogoCount; i++)
        {
            string key = RestaurantBranding.LogoKey(i);
            Texture2D texture = catalog != null ? catalog.Texture(key) : null;

            GameObject go = new GameObject("Logo_" + key, typeof(RectTransform));
            go.transform.SetParent(logoContainer, false);
            var rt = (go.transform as RectTransform);
            rt.sizeDelta = new Vector2(80f, 80f);

            Image plate = go.AddComponent<Image>();
            plate.sprite = backgroundUISprite;
            plate.color = Color.white;

            Button button = go.AddComponent<Button>();
            button.targetGraphic = plate;
            button.transition = Selectable.Transition.ColorTint;
            ColorBlock colors = button.colors;
            colors.normalColor = Well;
            colors.highlightedColor = Color.Lerp(Well, Color.white, 0.18f);
            colors.pressedColor = Color.Lerp(Well, Color.black, 0.25f);
            colors.selectedColor = Well;
            colors.disabledColor = new Color(Well.r, Well.g, Well.b, 0.4f);
            button.colors = colors;

            Navigation nav = button.navigation;
            nav.mode = Navigation.Mode.None;
            button.navigation = nav;

            // The glyph itself is drawn untinted and inset from the plate.
            GameObject markGo = new GameObject("Mark", typeof(RectTransform));
            markGo.transform.SetParent(go.transform, false);
            var markRt = markGo.transform as RectTransform;
            // Stretched to the chip with an 8-unit inset on each side, so an 80×80 chip shows a
            // 64×64 mark.
            markRt.anchorMin = Vector2.zero;
            markRt.anchorMax = Vector2.one;
            markRt.offsetMin = new Vector2(8f, 8f);
            markRt.offsetMax = new Vector2(-8f, -8f);
            RawImage mark = markGo.AddComponent<RawImage>();
            // The mark ignores raycasts, so clicks fall through to the plate's button.
            mark.raycastTarget = false;
            if (texture != null)
            {
                mark.texture = texture;
                mark.color = Color.white;
            }
            else
            {
                mark.texture = Texture2D.whiteTexture;
                // A white texture at 10% alpha keeps the chip's slot visible when no logo texture
                // is found.
                mark.color = new Color(1f, 1f, 1f, 0.10f);
            }

            Outline ring = go.AddComponent<Outline>();
            ring.effectColor = Color.white;
            ring.effectDistance = new Vector2(3f, 3f);
            ring.enabled = false;

            string captured = key;
            button.onClick.AddListener(() => SelectLogo(captured));

            logoChips.Add(new LogoChip { Key = key, Ring = ring });
        }
    }

    /// <summary>
    /// Pairs a palette key with its ring so ApplyPreview can toggle rings by key.
    /// </summary>
    private sealed class Swatch
    {
        public string Key;
        public Outline Ring;
    }

    /// <summary>
    /// Holds the same key-and-ring pair as Swatch, for a logo chip.
    /// </summary>
    private sealed class LogoChip
    {
        public string Key;
        public Outline Ring;
    }
}

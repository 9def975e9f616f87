/*
 * A Unity modal dashboard that reads a restaurant profile and catalog content through an
 * IRestaurantManagementFacade, and lets the player act on them across five tabs. Start resolves
 * the facade, validates and wires the serialized prefab references, then subscribes to events. Any
 * failure disables the component. Opening, tab switches, page steps, facade change events and
 * button actions all lead to Refresh. Refresh resets every row and card, rewrites the header
 * texts, and calls one per-tab builder. Builders fill pooled rows or cloned cards through ShowRow
 * and BindAction, and they share pageIndex through ConfigurePagination.
 */
using System;
using System.Collections.Generic;
using KitchenRivals.Simulation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Modern management dashboard for staff, manager-owned properties, and upgrades.</summary>
public sealed class StaffManagementUI : MonoBehaviour
{
    /// <summary>
    /// Key passed to both GameplayModalPause.TryOpen and GameplayModalPause.Close, so opening and
    /// closing pair up only because they use this same value.
    /// </summary>
    private const string ModalId = "staff-management";

    /// <summary>
    /// The order matters. Each enum value indexes TabLabels, TabTitles and TabSubtitles, and is the
    /// number passed to OpenManagementDashboard. BuildTabs also casts its loop index back into this
    /// enum.
    /// </summary>
    private enum DashboardTab
    {
        Overview,
        Menu,
        Staff,
        Properties,
        Upgrades
    }

    /// <summary>
    /// These three arrays must keep the length and order of DashboardTab. TabLabels.Length sets how
    /// many tab buttons are built and the clamp range for tab indexes.
    /// </summary>
    private static readonly string[] TabLabels =
        { "OVERVIEW", "MENU", "STAFF", "PROPERTIES", "UPGRADES" };

    private static readonly string[] TabTitles =
        { "MANAGEMENT", "MENU PLANNING", "HIRE YOUR CREW", "PROPERTIES", "RESTAURANT UPGRADES" };

    private static readonly string[] TabSubtitles =
    {
        "Your restaurant at a glance.",
        "Select recipes and set prices. Changes save immediately.",
        "Talented staff make your restaurant run smoother.",
        "The establishment you operate, and the rest of the city.",
        "Invest coins in lasting reputation and appeal."
    };

    /// <remarks>
    /// The visuals come from the final <c>StaffManagementModal</c> prefab, which the scene
    /// instantiates and references directly. Nothing here is created with code or loaded by name.
    /// If a reference is missing the dashboard disables itself instead of substituting a local
    /// visual, so a stale prefab is caught rather than masked on screen.
    /// </remarks>
    [Header("Modal Root")]
    [SerializeField] private GameObject panel;
    /// <summary>
    /// Optional. When present, its Button opens the dashboard. It is hidden at Start and when a day
    /// starts, and shown when a day completes.
    /// </summary>
    [SerializeField] private GameObject openButtonObject;

    [Header("Dynamic Tabs")]
    [SerializeField] private Transform tabContainer;
    /// <summary>
    /// Instantiated once per tab under tabContainer. The template itself is only copied, never
    /// activated by this code.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Button tabButtonTemplate;

    [Header("Content Slots")]
    [SerializeField] private RowSlot[] rowSlots;

    [Tooltip("The first card is the template. One card is generated per staff candidate found in the serialized content catalog, so adding staff needs no scene work.")]
    [SerializeField] private StaffCardSlot staffCardTemplate;

    [Header("Chrome")]
    [SerializeField] private TextMeshProUGUI coinsText;
    [SerializeField] private TextMeshProUGUI messageText;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI subtitleText;
    [SerializeField] private UnityEngine.UI.Button closeButton;
    [SerializeField] private UnityEngine.UI.Button closeTopButton;
    [SerializeField] private UnityEngine.UI.Button previousPageButton;
    [SerializeField] private UnityEngine.UI.Button nextPageButton;
    [SerializeField] private TextMeshProUGUI pageText;

    [Tooltip("Cards per page is derived from the card row's width divided by this, so the row never clips or over-crowds.")]
    [SerializeField] private float minimumCardWidth = 170f;

    /// <summary>
    /// The tab colors are applied to the tab fills by RefreshTabStyles. OwnedRowColor marks the
    /// player's property row and is set after ShowRow, which would otherwise overwrite it.
    /// </summary>
    private static readonly Color TabActiveColor = new Color(0.92f, 0.38f, 0.12f, 1f);
    private static readonly Color TabIdleColor = new Color(0.311f, 0.263f, 0.263f, 0.773f);
    private static readonly Color OwnedRowColor = new Color(0.1f, 0.31f, 0.21f, 0.98f);
    /// <summary>
    /// BuildTabs fills these two lists in parallel, so tabFills[i] belongs to tab i. An entry is
    /// null when its button lacks the expected fill child.
    /// </summary>
    private readonly List<UnityEngine.UI.Button> tabButtons = new List<UnityEngine.UI.Button>();
    private readonly List<UnityEngine.UI.Image> tabFills = new List<UnityEngine.UI.Image>();
    /// <summary>
    /// Card pool. Index 0 is the serialized template and later entries are clones. Cards are only
    /// hidden by Reset and never removed, so the pool grows to the largest candidate count seen.
    /// </summary>
    private readonly List<StaffCardSlot> cards = new List<StaffCardSlot>();

    /// <summary>
    /// Captured from the template in BindSerializedUI before any clone exists. LayoutCards
    /// reapplies the size, position and pivot to each visible card, and CardCapacity measures
    /// cardParent's width. These stay zero if the template has no RectTransform.
    /// </summary>
    private Transform cardParent;
    private Vector2 cardSize;
    private Vector2 cardPosition;
    private Vector2 cardPivot;

    private IRestaurantManagementFacade facade;
    private DeliveryManager deliveryManager;
    private CityManager cityManager;
    /// <summary>
    /// Starts on Staff. OpenManagementDashboard and SelectTab overwrite it.
    /// </summary>
    private DashboardTab currentTab = DashboardTab.Staff;
    /// <summary>
    /// Shared by every tab and reset to 0 when a tab is chosen or the dashboard is opened
    /// explicitly. The page buttons can step it past either end, and the next ConfigurePagination
    /// pulls it back into range.
    /// </summary>
    private int pageIndex;
    /// <summary>
    /// Set only at the end of a successful BindSerializedUI. Open and Refresh do nothing until
    /// then.
    /// </summary>
    private bool isBound;

    private void Start()
    {
        // The facade must exist before Subscribe uses it. BindSerializedUI may turn enabled off,
        // so that is checked before subscribing.
        if (!TryResolveFacade()) { enabled = false; return; }
        BindSerializedUI();
        if (!enabled) return;
        Subscribe();
        // The open button stays hidden until a completed day reveals it.
        if (openButtonObject != null) openButtonObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Closes the modal entry directly, without Close's panel and day-advance steps, and then
        // detaches handlers.
        GameplayModalPause.Close(ModalId);
        Unsubscribe();
    }

    /// <summary>
    /// Resolution order: a facade already set is kept. Next comes DeliveryManager.Instance, the
    /// only path that also enables the day events in Subscribe. Last is a CityManagementAdapter,
    /// taken from its singleton or a scene search that includes inactive objects. Returns false
    /// when nothing qualifies, and Start then disables the component.
    /// </summary>
    private bool TryResolveFacade()
    {
        if (facade != null) return true;

        deliveryManager = DeliveryManager.Instance;
        if (deliveryManager != null) { facade = deliveryManager; return true; }

        var adapter = CityManagementAdapter.Instance;
        if (adapter == null) adapter = FindAnyObjectByType<CityManagementAdapter>(FindObjectsInactive.Include);
        if (adapter == null) return false;

        // Services are initialized before Profile is read, because the check below depends on that
        // call having run.
        adapter.InitializeServices();
        if (adapter.Profile == null) return false;
        facade = adapter;
        return true;
    }

    /// <summary>
    /// Lazily cached scene lookup. Because a destroyed Unity object compares equal to null, the
    /// search runs again whenever nothing was found or the cached manager is gone.
    /// </summary>
    private CityManager CityManagerRef
    {
        get
        {
            if (cityManager == null) cityManager = FindAnyObjectByType<CityManager>(FindObjectsInactive.Include);
            return cityManager;
        }
    }

    /// <summary>
    /// A city manager's id takes priority. Without one, it falls back to the profile's
    /// selectedLocationId, and to an empty string when there is no facade or profile.
    /// RefreshProperties treats an empty result as "nothing owned".
    /// </summary>
    private string OwnedLocationId
    {
        get
        {
            var manager = CityManagerRef;
            if (manager != null) return manager.OwnedLocationId;
            return facade == null || facade.Profile == null ? string.Empty : facade.Profile.selectedLocationId;
        }
    }

    /// <summary>
    /// Called once from Start after binding succeeds. Menu and progression changes share one
    /// handler. Day events exist only on the DeliveryManager path, so the adapter path never
    /// toggles the open button.
    /// </summary>
    private void Subscribe()
    {
        facade.OnStaffChanged += HandleStaffChanged;
        facade.OnMenuChanged += HandleManagementDataChanged;
        facade.OnProgressionChanged += HandleManagementDataChanged;
        if (deliveryManager != null)
        {
            deliveryManager.OnDayCompleted += HandleDayCompleted;
            deliveryManager.OnDayStarted += HandleDayStarted;
        }
    }

    /// <summary>
    /// The null checks let OnDestroy run even when Start stopped before a facade or delivery
    /// manager was found.
    /// </summary>
    private void Unsubscribe()
    {
        if (facade != null)
        {
            facade.OnStaffChanged -= HandleStaffChanged;
            facade.OnMenuChanged -= HandleManagementDataChanged;
            facade.OnProgressionChanged -= HandleManagementDataChanged;
        }
        if (deliveryManager != null)
        {
            deliveryManager.OnDayCompleted -= HandleDayCompleted;
            deliveryManager.OnDayStarted -= HandleDayStarted;
        }
    }

    private void HandleDayCompleted(object sender, DeliveryManager.OnDayCompletedEventArgs args)
    {
        // Only the open button is revealed. The panel itself waits for a click.
        if (openButtonObject != null) openButtonObject.SetActive(true);
    }

    private void HandleDayStarted(object sender, EventArgs args)
    {
        // Close runs first, so the pause entry is released and the panel hidden before the open
        // button disappears.
        Close();
        if (openButtonObject != null) openButtonObject.SetActive(false);
    }

    /// <summary>
    /// Both handlers only redraw. Refresh returns at once while the panel is hidden, so these
    /// events change nothing on screen until the dashboard is open.
    /// </summary>
    private void HandleStaffChanged(object sender, EventArgs args) { Refresh(); }
    private void HandleManagementDataChanged(object sender, EventArgs args) { Refresh(); }

    private void BindSerializedUI()
    {
        // Prevents listeners from being added a second time if binding is requested again after it
        // succeeded.
        if (isBound) return;

        // Every reference is mandatory; the prefab is the contract. Failing here with one Debug
        // error beats a half-built dashboard and beats silently substituting a different look.
        if (panel == null || rowSlots == null || rowSlots.Length < 3 ||
            coinsText == null || messageText == null || titleText == null || subtitleText == null ||
            closeButton == null || tabContainer == null || tabButtonTemplate == null || staffCardTemplate == null ||
            previousPageButton == null || nextPageButton == null || pageText == null)
        {
            Debug.LogError(
                "StaffManagementUI requires serialized StaffManagementModal references.",
                this);
            enabled = false;
            return;
        }

        // Slots are validated and reset in one pass, so a bad slot stops the loop after the
        // earlier slots were already reset.
        foreach (var slot in rowSlots)
        {
            if (slot == null || !slot.IsConfigured)
            {
                Debug.LogError("StaffManagementUI requires fully wired serialized row slots.", this);
                enabled = false;
                return;
            }

            // Reset hides the row and both its buttons, so every row starts hidden.
            slot.Reset();
        }

        if (!staffCardTemplate.IsConfigured)
        {
            Debug.LogError("StaffManagementUI requires a fully wired serialized staff card template.", this);
            enabled = false;
            return;
        }

        // Clones are parented beside the template, under the same transform whose width
        // CardCapacity measures.
        cardParent = staffCardTemplate.root.transform.parent;
        var cardRect = staffCardTemplate.root.GetComponent<RectTransform>();
        if (cardRect != null)
        {
            cardSize = cardRect.sizeDelta;
            cardPosition = cardRect.anchoredPosition;
            cardPivot = cardRect.pivot;
        }

        // The template starts hidden. EnsureCards later adopts it as card 0 instead of cloning it.
        staffCardTemplate.Reset();
        BuildTabs();

        if (openButtonObject != null)
        {
            var button = openButtonObject.GetComponent<UnityEngine.UI.Button>();
            if (button != null) button.onClick.AddListener(Open);
        }

        // The page buttons only step pageIndex. ConfigurePagination, reached through Refresh,
        // clamps it back into range.
        previousPageButton.onClick.AddListener(() => { pageIndex--; Refresh(); });
        nextPageButton.onClick.AddListener(() => { pageIndex++; Refresh(); });
        closeButton.onClick.AddListener(Close);
        if (closeTopButton != null) closeTopButton.onClick.AddListener(Close);
        // Starting hidden makes Refresh a no-op until Open activates the panel.
        panel.SetActive(false);
        isBound = true;
    }

    /// <summary>
    /// Wires one navigation button per tab. The template button carries the final look
    /// and is never shown; every instantiated copy inherits it, so adding a tab means one more
    /// entry in the enum and the label arrays.
    /// </summary>
    private void BuildTabs()
    {
        // BuildTabs is reached only from BindSerializedUI, which the isBound guard limits to one
        // successful run.
        tabButtons.Clear();
        tabFills.Clear();

        for (var index = 0; index < TabLabels.Length; index++)
        {
            var button = Instantiate(tabButtonTemplate, tabContainer);
            button.name = "Tab_" + TabLabels[index];
            button.gameObject.SetActive(true);

            var label = button.GetComponentInChildren<TextMeshProUGUI>(true);
            if (label != null) label.text = TabLabels[index];

            // A C# for loop shares one index variable across iterations. Copying it into this
            // per-iteration local gives each listener its own tab value instead of the final
            // TabLabels.Length.
            var selected = index;
            button.onClick.AddListener(() => SelectTab((DashboardTab)selected));

            tabButtons.Add(button);
            // The path is relative to the button. A missing child adds a null entry, which keeps
            // indexes aligned and which RefreshTabStyles skips.
            var fill = button.transform.Find("PanelBackground/BackgroundFill");
            tabFills.Add(fill != null ? fill.GetComponent<UnityEngine.UI.Image>() : null);
        }
    }

    /// <summary>
    /// Public entry point that opens on the Staff tab at its first page.
    /// </summary>
    public void OpenFromManagement() { OpenManagementDashboard((int)DashboardTab.Staff); }

    /// <summary>Opens the dashboard directly on the requested navigation tab.</summary>
    public void OpenManagementDashboard(int tabIndex)
    {
        pageIndex = 0;
        // Out-of-range indexes are clamped: 7 becomes 4 (Upgrades) and -1 becomes 0 (Overview).
        currentTab = (DashboardTab)Mathf.Clamp(tabIndex, 0, TabLabels.Length - 1);
        Open();
    }

    private void SelectTab(DashboardTab tab)
    {
        // Changing tabs restarts paging. The redraw happens only while the panel is open, because
        // Refresh checks that.
        pageIndex = 0;
        currentTab = tab;
        Refresh();
    }

    private void Open()
    {
        // Nothing happens before binding or after the component is disabled. If GameplayModalPause
        // refuses the id, the panel stays hidden.
        if (!isBound || !enabled) return;
        if (!GameplayModalPause.TryOpen(ModalId)) return;
        panel.SetActive(true);
        // Moving the panel to the last sibling draws it above its siblings on a UI canvas.
        panel.transform.SetAsLastSibling();
        Refresh();
    }

    private void Close()
    {
        if (panel != null)
            panel.SetActive(false);
        GameplayModalPause.Close(ModalId);
        // Closing after a completed day starts the next day. Any path that calls Close, including
        // the property focus actions, therefore also advances play when the day phase is
        // Results.
        if (deliveryManager != null && deliveryManager.DayPhase == BusinessDayPhase.Results) deliveryManager.StartNextDay();
    }

    /// <summary>
    /// Called after actions that change coins, menu or ownership, so the city manager, when
    /// present, redraws its own UI as well.
    /// </summary>
    private void SyncHud()
    {
        var manager = CityManagerRef;
        if (manager != null) manager.RefreshUI();
    }

    private void Refresh()
    {
        // Draws only when bound, visible and backed by a profile. Calls from events or buttons
        // under any other condition are dropped.
        if (!isBound || panel == null || !panel.activeSelf || facade == null || facade.Profile == null) return;

        // Every row and card is hidden and stripped of listeners first. Each tab builder therefore
        // starts from a blank surface, and BindAction never stacks listeners from an earlier draw.
        foreach (var slot in rowSlots) slot.Reset();
        foreach (var card in cards) card.Reset();

        var profile = facade.Profile;
        coinsText.text = "AVAILABLE COINS  " + profile.coins;
        RefreshTabStyles();
        // The clamp keeps the array lookups in range even if currentTab holds a value outside the
        // enum.
        var tab = Mathf.Clamp((int)currentTab, 0, TabLabels.Length - 1);
        titleText.text = TabTitles[tab];
        subtitleText.text = TabSubtitles[tab];

        switch (currentTab)
        {
            case DashboardTab.Overview:
                messageText.text = "Close to resume the current service.";
                RefreshOverview();
                break;
            case DashboardTab.Menu:
                // With no balance asset this reads "Keep 1-3 recipes enabled for the next
                // service."
                messageText.text = "Keep 1-" + MaximumMenuItems + " recipes enabled for the next service.";
                RefreshMenu();
                break;
            case DashboardTab.Staff:
                messageText.text = "Hire once, then change the assignment whenever needed.";
                RefreshStaff();
                break;
            case DashboardTab.Properties:
                messageText.text = "One establishment at a time. Focus another site to plan a move.";
                RefreshProperties();
                break;
            // Upgrades is the only remaining tab and falls through to this default.
            default:
                messageText.text = "Available upgrades are applied immediately.";
                RefreshUpgrades();
                break;
        }
    }

    /// <summary>
    /// The fill index equals the tab's enum value by the way BuildTabs built the list, so exactly
    /// one found fill gets the active color.
    /// </summary>
    private void RefreshTabStyles()
    {
        for (var index = 0; index < tabFills.Count; index++)
        {
            var fill = tabFills[index];
            if (fill == null) continue;
            fill.color = index == (int)currentTab ? TabActiveColor : TabIdleColor;
        }
    }

    /// <summary>Menu-size cap, read from the catalog's balance asset with a safe default.</summary>
    private int MaximumMenuItems { get { return MaximumMenuItemsValue(); } }

    /// <summary>
    /// Falls back to 3 when the facade, catalog or balance asset is missing.
    /// </summary>
    private int MaximumMenuItemsValue()
    {
        var catalog = facade != null ? facade.ContentCatalog : null;
        return catalog != null && catalog.balance != null ? catalog.balance.maximumMenuItems : 3;
    }

    /// <summary>
    /// Converts each non-null catalog staff entry to an EmployeeDefinition and lets
    /// StaffRoster.CalculateDailyWages price the profile against them. Returns 0 without a catalog
    /// or staff list. The list is rebuilt on every Overview draw.
    /// </summary>
    private int DailyWageTotal(KitchenRivals.Simulation.RestaurantProfile profile)
    {
        var catalog = facade != null ? facade.ContentCatalog : null;
        if (catalog == null || catalog.staff == null)
        {
            return 0;
        }

        var definitions = new List<KitchenRivals.Simulation.EmployeeDefinition>();
        foreach (var staff in catalog.staff)
        {
            if (staff != null)
            {
                definitions.Add(staff.ToDefinition());
            }
        }

        return KitchenRivals.Simulation.StaffRoster.CalculateDailyWages(profile, definitions);
    }

    private void RefreshOverview()
    {
        // Three fixed rows fit on one page because rowSlots holds at least three. The page
        // controls are therefore hidden and pageIndex becomes 0.
        ConfigurePagination(3, rowSlots.Length);
        var profile = facade.Profile;
        var location = string.IsNullOrEmpty(profile.selectedLocationId)
            ? "No establishment purchased yet."
            : "Operating " + profile.selectedLocationId + ".";

        ShowRow(0, "RESTAURANT STATUS",
            "Day " + profile.currentDay + "  •  Rank #" + profile.neighborhoodRank +
            "\nPrestige " + profile.culinaryPrestige.ToString("0.00") +
            "  •  Appeal " + profile.citizenPreference.ToString("0.00") +
            "  •  Wages " + DailyWageTotal(profile) + " / day\n" + location);

        // Appends one line per ranking entry, showing YOU for the player. The trailing newline is
        // trimmed before display, and an empty result shows a placeholder instead.
        var ranking = facade.GetRanking();
        var rankingText = string.Empty;
        if (ranking != null)
        {
            foreach (var row in ranking)
            {
                rankingText += row.rank + ". " + (row.isPlayer ? "YOU" : row.displayName) +
                               "  " + row.rankingScore.ToString("0.00") + "\n";
            }
        }
        ShowRow(1, "NEIGHBORHOOD STANDINGS", rankingText.Length > 0 ? rankingText.TrimEnd() : "No standings recorded yet.");
        ShowRow(2, "NEXT DECISION", "Use Menu to plan recipes and prices, Staff to hire support, Properties to review sites, or Upgrades to invest.");
    }

    private void RefreshMenu()
    {
        var entries = facade.GetMenuEntries();
        if (entries == null || entries.Count == 0)
        {
            ShowRow(0, "NO RECIPES", "The recipe catalog is empty.");
            return;
        }

        var profile = facade.Profile;
        // Example: 7 entries and 3 slots give 3 pages. On page index 2, start is 6, so only row 0
        // is shown.
        var start = ConfigurePagination(entries.Count, rowSlots.Length);
        // The loop is bounded by both the slot count and the remaining entries, so the last page
        // may leave slots hidden. Here start holds the page's first index.
        for (var row = 0; row < rowSlots.Length && start + row < entries.Count; row++)
        {
            // entry is declared inside the loop body, so each button listener below captures its
            // own recipe.
            var entry = entries[start + row];
            var slot = ShowRow(row,
                entry.recipe != null ? entry.recipe.recipeName.ToUpperInvariant() : entry.recipeId,
                (entry.unlocked ? (entry.enabled ? "ON MENU" : "OFF MENU") : "LOCKED") +
                "  •  price " + entry.price + "  •  cost " + entry.ingredientCost +
                (entry.unlocked ? string.Empty : "  •  unlock " + entry.unlockCost));

            // Locked rows surface the unlock action on the secondary pill instead.
            if (!entry.unlocked)
            {
                var affordable = profile.coins >= entry.unlockCost;
                BindAction(
                    slot.secondaryButton,
                    slot.secondaryLabel,
                    affordable ? "UNLOCK " + entry.unlockCost : "NEED " + entry.unlockCost,
                    affordable,
                    affordable ? new Color(0.42f, 0.25f, 0.65f) : new Color(0.23f, 0.24f, 0.27f),
                    () => { facade.UnlockRecipe(entry.recipeId); Refresh(); SyncHud(); });
                continue;
            }

            // Unlocked rows get the add/remove toggle on the secondary button and a +1 price step
            // on the primary button. No price decrease is offered here.
            BindAction(slot.secondaryButton, slot.secondaryLabel,
                entry.enabled ? "REMOVE" : "ADD",
                true,
                entry.enabled ? new Color(0.62f, 0.22f, 0.2f) : new Color(0.12f, 0.48f, 0.34f),
                () => { facade.ToggleMenuItem(entry.recipeId); Refresh(); SyncHud(); });
            BindAction(slot.primaryButton, slot.primaryLabel,
                "PRICE +",
                true,
                new Color(0.28f, 0.34f, 0.56f),
                () => { facade.AdjustMenuPrice(entry.recipeId, 1); Refresh(); SyncHud(); });
        }
    }

    private void RefreshStaff()
    {
        // With no candidates, one explanatory row shows and every card stays hidden from the
        // earlier reset.
        var candidates = facade.GetEmployeeCandidates();
        if (candidates == null || candidates.Count == 0)
        {
            ShowRow(0, "NO CANDIDATES", "No staff are configured in the content catalog.");
            return;
        }

        // The pool grows to one card per candidate, even though only one page of cards is shown at
        // a time.
        EnsureCards(candidates.Count);

        var profile = facade.Profile;
        // Compares the profile's employee count with facade.MaximumStaff. A null employee list
        // never counts as full.
        var atCapacity = profile.employees != null && profile.employees.Count >= facade.MaximumStaff;
        // Example: a 700-wide row and minimumCardWidth 170 give floor(4.1) = 4 cards per page.
        // With 9 candidates that is 3 pages, and the last page starts at 8 with one card stretched
        // across the whole row.
        var capacity = CardCapacity(candidates.Count);
        var start = ConfigurePagination(candidates.Count, capacity);
        LayoutCards(start, Mathf.Min(capacity, candidates.Count - start));

        // The cards.Count bound covers EnsureCards stopping early after a card could not be built.
        for (var visible = 0; visible < capacity && start + visible < candidates.Count && start + visible < cards.Count; visible++)
        {
            var candidate = candidates[start + visible];
            // Cards are picked by candidate index, not by visible position, so a candidate always
            // maps to the same pooled card across pages.
            var card = cards[start + visible];
            card.boundDefinitionId = candidate.definitionId;
            card.root.SetActive(true);

            if (card.portrait != null)
            {
                card.portrait.sprite = candidate.portrait;
                // The image is disabled when the candidate has no portrait, instead of drawing an
                // empty sprite.
                card.portrait.enabled = candidate.portrait != null;
                card.portrait.preserveAspect = true;
            }

            card.nameText.text = candidate.displayName.ToUpperInvariant();
            card.roleText.text = StaffRoster.RoleLabel(candidate.assignedRole).ToUpperInvariant();
            card.benefitText.text = StaffRoster.RoleBenefit(candidate.assignedRole) +
                "\n<color=#86E897>" + candidate.effectiveness.ToString("0.00") + "x effectiveness</color>";
            card.wageText.text = "Wage / day     <color=#FFD77A>" + candidate.dailyWage + " coins</color>";
            card.statusText.text = candidate.hired
                ? "ON YOUR CREW"
                : (atCapacity ? "Staff capacity reached" : "Hiring cost: " + candidate.hiringCost + " coins");

            card.SetColor(candidate.hired
                ? new Color(0.10f, 0.31f, 0.21f, 1f)
                : new Color(0.09f, 0.14f, 0.18f, 1f));

            if (candidate.hired)
            {
                BindAction(card.actionButton, card.actionLabel,
                    "CHANGE ROLE", true, new Color(0.28f, 0.45f, 0.70f),
                    () =>
                    {
                        // Steps to the next StaffRole and wraps from the last back to the first.
                        // The modulo arithmetic relies on role values running consecutively from
                        // 0.
                        var nextRole = (StaffRole)(((int)candidate.assignedRole + 1) % Enum.GetValues(typeof(StaffRole)).Length);
                        var result = facade.AssignEmployeeRole(candidate.instanceId, nextRole);
                        // The facade's result reason is shown as the message. It is written after
                        // the redraws, since every Refresh rewrites the message text.
                        Refresh();
                        messageText.text = result.reason;
                        SyncHud();
                    });
            }
            else
            {
                // Hiring needs both affordability and a free roster place. When either fails, the
                // button is shown disabled with the matching label.
                var canHire = candidate.affordable && !atCapacity;
                BindAction(card.actionButton, card.actionLabel,
                    atCapacity ? "ROSTER FULL" : "HIRE " + candidate.hiringCost,
                    canHire,
                    canHire ? new Color(0.94f, 0.31f, 0.12f) : new Color(0.23f, 0.24f, 0.27f),
                    () =>
                    {
                        var result = facade.HireEmployee(candidate.definitionId);
                        Refresh();
                        messageText.text = result.reason;
                        SyncHud();
                    });
            }
        }
    }

    /// <summary>
    /// One row per serialized establishment. The player's site is labelled as operating and
    /// offers entry; other sites can be focused or bought.
    /// </summary>
    private void RefreshProperties()
    {
        // Locations come from the catalog directly rather than from a facade query.
        var catalog = facade.ContentCatalog;
        var locations = catalog != null ? catalog.locations : null;
        if (locations == null || locations.Count == 0)
        {
            ShowRow(0, "NO PROPERTIES", "The city catalog has no establishments configured.");
            return;
        }

        var profile = facade.Profile;
        var city = CityManagerRef;
        var start = ConfigurePagination(locations.Count, rowSlots.Length);
        for (var row = 0; row < rowSlots.Length && start + row < locations.Count; row++)
        {
            var location = locations[start + row];
            // A null catalog entry leaves its row hidden.
            if (location == null) continue;

            var ownedId = OwnedLocationId;
            // With nothing owned, both flags are false and every site takes the buy branch. Once a
            // site is owned, every other site can only be focused.
            var isOwned = !string.IsNullOrEmpty(ownedId) && ownedId == location.id;
            var isOther = !string.IsNullOrEmpty(ownedId) && !isOwned;

            var slot = ShowRow(row,
                isOwned
                    ? location.displayName.ToUpperInvariant() + "   [OPERATING]"
                    : location.displayName.ToUpperInvariant(),
                location.districtName +
                "  •  " + location.purchasePrice + " coins  •  " + SocialTierLabel(location.socialTier) +
                "\n" + location.districtDescription);

            if (isOwned) slot.background.color = OwnedRowColor;

            // Without a city manager the rows stay informational rather than offering actions
            // that could not be carried out.
            if (city == null)
            {
                // The secondary pill is shown disabled with no listener, purely as a label.
                BindAction(slot.secondaryButton, slot.secondaryLabel,
                    isOwned ? "OPERATING" : "CITY VIEW ONLY",
                    false,
                    new Color(0.23f, 0.24f, 0.27f),
                    null);
                continue;
            }

            if (isOwned)
            {
                BindAction(slot.primaryButton, slot.primaryLabel,
                    "ENTER RESTAURANT", true, new Color(0.94f, 0.31f, 0.12f),
                    () => { Close(); city.FocusLocation(location); });
            }
            else if (isOther)
            {
                BindAction(slot.secondaryButton, slot.secondaryLabel,
                    "FOCUS", true, new Color(0.28f, 0.34f, 0.56f),
                    () => { Close(); city.FocusLocation(location); });
            }
            else
            {
                var affordable = profile.coins >= location.purchasePrice;
                BindAction(slot.primaryButton, slot.primaryLabel,
                    affordable ? "BUY " + location.purchasePrice : "NEED " + location.purchasePrice,
                    affordable, affordable ? new Color(0.12f, 0.48f, 0.34f) : new Color(0.23f, 0.24f, 0.27f),
                    () => { city.BuyLocation(location); Refresh(); SyncHud(); });
            }
        }
    }

    /// <summary>
    /// Any tier not named here, including any added later, is labelled "family crowd".
    /// </summary>
    private static string SocialTierLabel(SocialTier tier)
    {
        switch (tier)
        {
            case SocialTier.StudentCasual: return "student crowd";
            case SocialTier.DowntownCommercial: return "office crowd";
            case SocialTier.GourmetLuxury: return "luxury crowd";
            default: return "family crowd";
        }
    }

    private void RefreshUpgrades()
    {
        var upgrades = facade.GetUpgrades();
        if (upgrades == null || upgrades.Count == 0)
        {
            ShowRow(0, "NO UPGRADES", "No upgrades are configured in the content catalog.");
            return;
        }

        var start = ConfigurePagination(upgrades.Count, rowSlots.Length);
        // Owned upgrades show OWNED in their text and get no button at all.
        for (var row = 0; row < rowSlots.Length && start + row < upgrades.Count; row++)
        {
            var upgrade = upgrades[start + row];
            var slot = ShowRow(row, upgrade.displayName.ToUpperInvariant(),
                "+" + upgrade.culinaryBonus.ToString("0.00") + " prestige  •  +" +
                upgrade.citizenBonus.ToString("0.00") + " appeal  •  " +
                (upgrade.owned ? "OWNED" : upgrade.price + " coins"));

            if (!upgrade.owned)
            {
                // Unavailable upgrades show LOCKED on a disabled button.
                BindAction(slot.primaryButton, slot.primaryLabel,
                    upgrade.available ? "BUY" : "LOCKED",
                    upgrade.available,
                    upgrade.available ? new Color(0.42f, 0.25f, 0.65f) : new Color(0.23f, 0.24f, 0.27f),
                    () => { facade.BuyUpgrade(upgrade.id); Refresh(); SyncHud(); });
            }
        }
    }

    /// <summary>
    /// Resets the row background each call, which is why RefreshProperties applies OwnedRowColor
    /// afterwards. The heading takes the first line and the detail is rendered at 72% size through
    /// TMP rich text. Buttons stay hidden until BindAction shows them.
    /// </summary>
    private RowSlot ShowRow(int index, string heading, string detail)
    {
        var slot = rowSlots[index];
        slot.root.SetActive(true);
        slot.background.color = new Color(0.1f, 0.14f, 0.18f, 0.98f);
        slot.details.text = heading + "\n<size=72%>" + detail + "</size>";
        return slot;
    }

    // ======================================================================
    // Generated staff cards.
    // The designed prefab card is the first card. Further cards are cloned
    // from it only when the catalog has more candidates, and the clones
    // share the template's hierarchy, palette, and typography because each
    // is a structural copy of it.
    // ======================================================================

    private void EnsureCards(int required)
    {
        // Starts at the current pool size, so existing cards are reused and only missing ones are
        // built. Index 0 adopts the template. A card that fails validation is logged and the loop
        // stops, leaving fewer cards than required.
        for (var index = cards.Count; index < required; index++)
        {
            var card = index == 0 ? staffCardTemplate : CloneCard();
            if (card == null || !card.IsConfigured)
            {
                Debug.LogError(
                    "StaffManagementUI could not build a staff card from the serialized template.",
                    this);
                return;
            }
            // New cards start hidden. RefreshStaff activates only the ones on the current page.
            card.root.SetActive(false);
            cards.Add(card);
        }
    }

    /// <summary>
    /// Instantiates the template root under cardParent, then rebuilds each reference by mirroring
    /// its path from the template.
    /// </summary>
    private StaffCardSlot CloneCard()
    {
        var templateRoot = staffCardTemplate.root.transform;
        var clone = Instantiate(staffCardTemplate.root, cardParent);
        // The name uses the pool size before the clone is added, so the first clone is StaffCard_1
        // because the template already occupies slot 0.
        clone.name = "StaffCard_" + cards.Count;

        var root = clone.transform;
        return new StaffCardSlot
        {
            root = clone,
            background = Rebind(root, templateRoot, staffCardTemplate.background),
            backgroundFill = Rebind(root, templateRoot, staffCardTemplate.backgroundFill),
            portrait = Rebind(root, templateRoot, staffCardTemplate.portrait),
            nameText = Rebind(root, templateRoot, staffCardTemplate.nameText),
            roleText = Rebind(root, templateRoot, staffCardTemplate.roleText),
            benefitText = Rebind(root, templateRoot, staffCardTemplate.benefitText),
            wageText = Rebind(root, templateRoot, staffCardTemplate.wageText),
            statusText = Rebind(root, templateRoot, staffCardTemplate.statusText),
            actionButton = Rebind(root, templateRoot, staffCardTemplate.actionButton),
            actionLabel = Rebind(root, templateRoot, staffCardTemplate.actionLabel)
        };
    }

    /// <summary>
    /// Maps a reference from the template card onto the structurally identical card clone by
    /// walking the same relative path from the clone's root, instead of hard-coding "/Portrait"
    /// and friends. Any hierarchy change in the prefab then flows through to generated cards.
    /// </summary>
    private static T Rebind<T>(Transform root, Transform templateRoot, T reference) where T : Component
    {
        // Unassigned template references stay null on the clone, for example a missing
        // backgroundFill, which IsConfigured does not require.
        if (reference == null) return null;
        // A component on the template root has an empty relative path, so it is read from the
        // clone root directly.
        if (reference.transform == templateRoot) return root.GetComponent<T>();

        // A counterpart that cannot be found becomes null. For required fields, IsConfigured then
        // rejects the card in EnsureCards.
        var mirrored = root.Find(RelativePath(templateRoot, reference.transform));
        return mirrored != null ? mirrored.GetComponent<T>() : null;
    }

    /// <summary>
    /// Collects names from target up to root and inserts each at the front, so the result reads
    /// top-down. A target under Frame/Portrait yields "Frame/Portrait", and a target equal to root
    /// yields an empty string.
    /// </summary>
    private static string RelativePath(Transform root, Transform target)
    {
        var segments = new List<string>();
        for (var current = target; current != null && current != root; current = current.parent)
            segments.Insert(0, current.name);
        return string.Join("/", segments);
    }

    /// <summary>
    /// Does nothing when count is 0. Each visible card gets an equal horizontal share of the
    /// parent.
    /// </summary>
    private void LayoutCards(int start, int count)
    {
        for (var visible = 0; visible < count; visible++)
        {
            var index = start + visible;
            if (index >= cards.Count) return;

            var rect = cards[index].root.GetComponent<RectTransform>();
            if (rect == null) continue;

            // Slots are carved from the row's width so a resize can never push a card off-panel.
            rect.anchorMin = new Vector2((float)visible / count, rect.anchorMin.y);
            rect.anchorMax = new Vector2((float)(visible + 1) / count, rect.anchorMax.y);
            // After the anchors change, pivot, position and size are restored from the template,
            // so each card keeps the template's offsets inside its own slot. Example: with count
            // 3, slot 1 spans anchors 0.333 to 0.667.
            rect.pivot = cardPivot;
            rect.anchoredPosition = cardPosition;
            rect.sizeDelta = cardSize;
        }
    }

    /// <summary>
    /// Returns every candidate as one page when the width is unknown or minimumCardWidth is not
    /// positive. Otherwise it returns floor(width / minimumCardWidth), clamped between 1 and the
    /// candidate count. Example: width 2000 with 5 candidates gives floor(11.7) = 11, clamped to 5.
    /// </summary>
    private int CardCapacity(int candidateCount)
    {
        var parent = cardParent as RectTransform;
        var width = parent != null ? parent.rect.width : 0f;
        if (width <= 0f || minimumCardWidth <= 0f) return candidateCount;
        return Mathf.Clamp(Mathf.FloorToInt(width / minimumCardWidth), 1, Mathf.Max(1, candidateCount));
    }

    /// <summary>
    /// Clamps the current page into range, shows the navigation only when there is more than one
    /// page, and returns the index of the first entry on the page.
    /// </summary>
    private int ConfigurePagination(int count, int capacity)
    {
        // Ceiling division with at least one page, so 0 entries give 1 page and 10 entries at
        // capacity 4 give 13 / 4 = 3 pages. Capacity must be positive; callers pass
        // rowSlots.Length or a CardCapacity result of at least 1.
        var pages = Mathf.Max(1, (count + capacity - 1) / capacity);
        pageIndex = Mathf.Clamp(pageIndex, 0, pages - 1);

        var multiple = pages > 1;
        previousPageButton.gameObject.SetActive(multiple);
        nextPageButton.gameObject.SetActive(multiple);
        pageText.gameObject.SetActive(multiple);
        previousPageButton.interactable = pageIndex > 0;
        nextPageButton.interactable = pageIndex + 1 < pages;
        pageText.text = (pageIndex + 1) + " / " + pages;

        // Example: page index 2 at capacity 4 starts at entry 8.
        return pageIndex * capacity;
    }

    /// <summary>
    /// Sets the label, interactability and image color, then shows the button. A listener is added
    /// only when one is given, and any earlier listeners are expected to have been removed by
    /// Refresh's reset.
    /// </summary>
    private static void BindAction(UnityEngine.UI.Button button, TextMeshProUGUI label,
        string text, bool interactable, Color color, UnityEngine.Events.UnityAction action)
    {
        if (button == null) return;
        label.text = text;
        button.interactable = interactable;
        button.image.color = color;
        if (action != null) button.onClick.AddListener(action);
        button.gameObject.SetActive(true);
    }

    /// <summary>
    /// A generated roster card. The clones created from the template share the designed card's
    /// panel, frame, palette, and typography, so every member stays visually identical to the
    /// prefab card.
    /// </summary>
    [Serializable]
    private sealed class StaffCardSlot
    {
        /// <summary>
        /// The inspector fills these for the template. CloneCard fills them in code for each clone.
        /// </summary>
        public GameObject root;
        public UnityEngine.UI.Image background;
        public UnityEngine.UI.Image backgroundFill;
        public UnityEngine.UI.Image portrait;
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI roleText;
        public TextMeshProUGUI benefitText;
        public TextMeshProUGUI wageText;
        public TextMeshProUGUI statusText;
        public UnityEngine.UI.Button actionButton;
        public TextMeshProUGUI actionLabel;

        /// <summary>
        /// Records which candidate definition the card currently shows. Reset clears it, and it is
        /// never serialized.
        /// </summary>
        [NonSerialized] public string boundDefinitionId;

        /// <summary>
        /// backgroundFill is not required, and SetColor skips it when it is null.
        /// </summary>
        public bool IsConfigured =>
            root != null &&
            background != null && portrait != null &&
            nameText != null && roleText != null && benefitText != null &&
            wageText != null && statusText != null && actionButton != null && actionLabel != null;

        /// <summary>
        /// Removes listeners, hides the card and clears the binding. Refresh runs this on every
        /// pooled card before drawing.
        /// </summary>
        public void Reset()
        {
            if (actionButton != null) actionButton.onClick.RemoveAllListeners();
            if (root != null) root.SetActive(false);
            boundDefinitionId = null;
        }

        /// <summary>
        /// The fill takes the full color. The frame takes only the color's RGB and keeps its own
        /// alpha.
        /// </summary>
        public void SetColor(Color color)
        {
            if (backgroundFill != null) backgroundFill.color = color;
            if (background != null)
            {
                var frame = background.color;
                background.color = new Color(color.r, color.g, color.b, frame.a);
            }
        }
    }

    /// <summary>
    /// A pooled content row with two action buttons. Each tab builder decides whether to use the
    /// primary button, the secondary button, or neither.
    /// </summary>
    [Serializable]
    private sealed class RowSlot
    {
        public GameObject root;
        public UnityEngine.UI.Image background;
        public TextMeshProUGUI details;
        public UnityEngine.UI.Button primaryButton;
        public TextMeshProUGUI primaryLabel;
        public UnityEngine.UI.Button secondaryButton;
        public TextMeshProUGUI secondaryLabel;

        /// <summary>
        /// All seven references are required, and BindSerializedUI disables the dashboard if any
        /// row lacks one.
        /// </summary>
        public bool IsConfigured =>
            root != null && background != null && details != null &&
            primaryButton != null && primaryLabel != null &&
            secondaryButton != null && secondaryLabel != null;

        /// <summary>
        /// Removes listeners from both buttons and hides them along with the row. Background color
        /// and text are left as they are, because ShowRow rewrites both.
        /// </summary>
        public void Reset()
        {
            if (primaryButton != null)
            {
                primaryButton.onClick.RemoveAllListeners();
                primaryButton.gameObject.SetActive(false);
            }
            if (secondaryButton != null)
            {
                secondaryButton.onClick.RemoveAllListeners();
                secondaryButton.gameObject.SetActive(false);
            }
            if (root != null) root.SetActive(false);
        }
    }
}

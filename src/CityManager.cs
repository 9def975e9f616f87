/*
 * Runs the city scene: it reads the saved restaurant profile through ProfileService, lays out the
 * purchasable location spots, lets the player buy one property and paint its sign, and switches
 * the camera and HUDs between the city map and the owned restaurant. Awake configures and attaches
 * the profile service before Start wires the buttons, subscribes to management and layout change
 * events, refreshes the HUD and sets up the spots. The cached `profile` field is replaced by a
 * fresh read from the repository on every refresh, spot selection, purchase and service start.
 * Each action is gated by RequireCity or RequireRestaurant against CitySceneContext. A purchase
 * made with a branding modal wired keeps the property in pendingEntry until the modal closes, and
 * then enters it.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using KitchenRivals.Simulation;
using KitchenRivals.Persistence;
using KitchenRivals.UI;
using System.Collections.Generic;

/// <summary>
/// The scene references below are optional. Every one the code uses is checked for null before use,
/// so an unwired field only disables its feature.
/// </summary>
public class CityManager : MonoBehaviour
{
    public const string CityName = "Marisol";

    [Header("Content & Persistence")]
    [SerializeField] private GameContentCatalogSO catalog;
    [SerializeField] private AudioMixerService audioSettings;
    
    [Header("City Scene Components")]
    [SerializeField] private CityCameraController cameraController;
    /// <summary>
    /// If this list is empty when SetupLocationSpots runs, it is filled by searching the scene,
    /// including inactive objects. Spots are matched to catalog entries by LocationData.id.
    /// </summary>
    [SerializeField] private List<CityLocationSpot> locationSpots = new();
    [SerializeField] private PropertyInspectorUI propertyInspector;
    [SerializeField] private RestaurantLayoutUI layoutEditor;
    [SerializeField] private CityTips cityTips;

    [Header("Top Bar UI")]
    [SerializeField] private TextMeshProUGUI restaurantNameText;
    [SerializeField] private TextMeshProUGUI dayText;
    [SerializeField] private TextMeshProUGUI coinsText;
    [SerializeField] private TextMeshProUGUI rankText;
    [SerializeField] private TextMeshProUGUI prestigeText;
    [SerializeField] private TextMeshProUGUI preferenceText;
    [SerializeField] private Button perspectiveToggleButton;
    [SerializeField] private TextMeshProUGUI perspectiveButtonText;

    [Tooltip("The bar's readouts. Held back until a property is owned: an unowned profile would otherwise report 'My Restaurant', Day 1 and Rank #10 as though they were the player's.")]
    [SerializeField] private GameObject topBarData;
    [Header("Outside City HUD")]
    [SerializeField] private GameObject cityOverviewHud;
    [SerializeField] private TextMeshProUGUI cityCoinsText;
    [SerializeField] private Button cityEnterRestaurantButton;

    [Header("Management Hub Dock UI")]
    [SerializeField] private StaffManagementUI managementDashboard;
    /// <summary>
    /// Shown only while the restaurant view is active and a property is owned. See
    /// RefreshPerspectiveButton.
    /// </summary>
    [SerializeField] private GameObject managementDock;
    [SerializeField] private Button menuPricingButton;
    [SerializeField] private Button staffButton;
    [SerializeField] private Button upgradesButton;
    [SerializeField] private Button editLayoutButton;
    [SerializeField] private Button trendsRivalsButton;
    [SerializeField] private Button openRestaurantButton;

    [Header("Management Modals")]
    [SerializeField] private GameObject menuModal;
    [SerializeField] private GameObject staffModal;
    [SerializeField] private GameObject upgradesModal;
    [SerializeField] private GameObject layoutModal;
    [SerializeField] private GameObject trendsRivalsModal;

    [Tooltip("The city's trends & rivals board. Preferred over the raw modal toggle above, because the board fills itself from the live save when it opens.")]
    [SerializeField] private CityTrendsModal trendsRivalsPanel;

    [Header("Sign")]
    [Tooltip("The sign-painting modal. Opened when a property is bought and again from the owned dossier.")]
    [SerializeField] private BrandingModal brandingModal;

    [Header("Notice Banner")]
    [SerializeField] private GameObject noPropertyNotice;

    // Local player data tracked in memory during scene
    private RestaurantProfile profile;
    /// <summary>
    /// Both are passed by ref to ProfileService.Attach, so that call can assign either of them.
    /// Later reads replace `profile` wholesale.
    /// </summary>
    private IProfileRepository repository;
    private EstablishmentLocationSO focusedLocation;
    /// <summary>
    /// Set only when a purchase opens the branding modal. Branding_Closed consumes it once.
    /// </summary>
    private EstablishmentLocationSO pendingEntry;
    /// <summary>
    /// Captured in Awake from the inspector colour of the name text, so RefreshUI can restore it
    /// when no property is owned. It stays white only if the text is unwired.
    /// </summary>
    private Color authoredRestaurantNameColor = Color.white;

    // Callback references to unsubscribe on destroy
    private CityManagementAdapter managementAdapter;
    /// <summary>
    /// Kept so OnDestroy unsubscribes from the same instance that Start subscribed to.
    /// </summary>
    private RestaurantLayoutManager observedLayout;

    private void Awake()
    {
        // Ownership is read from disk. Configure the constructor before ProfileService's first
        // read so a fresh bootstrap can create a real profile from the balance settings.
        ProfileService.Configure(catalog != null && catalog.balance != null
            ? catalog.balance.CreateProfile
            : null);
        // Runs after Configure, so any profile this first attach needs is built by the configured
        // constructor.
        ProfileService.Attach(ref repository, ref profile);
        if (restaurantNameText != null)
        {
            // Read here, before Start's RefreshUI overwrites the colour with the brand colour.
            authoredRestaurantNameColor = restaurantNameText.color;
        }
    }

    private void Start()
    {
        // The city is driven by clicking spots and buttons, so the cursor is shown and unlocked.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        InitializeUIEvents();

        managementAdapter = CityManagementAdapter.Instance;
        observedLayout = RestaurantLayoutManager.Instance;
        if (managementAdapter != null)
        {
            // All three management events, and the layout Changed event below, refresh only the
            // coin readouts. RefreshBalance has the (object, EventArgs) handler shape these events
            // use.
            managementAdapter.OnStaffChanged += RefreshBalance;
            managementAdapter.OnMenuChanged += RefreshBalance;
            managementAdapter.OnProgressionChanged += RefreshBalance;
        }
        if (observedLayout != null)
        {
            observedLayout.Changed += RefreshBalance;
        }

        // RefreshUI loads the profile first. SetupLocationSpots and GetOwnedLocation both depend
        // on it, and GetOwnedLocation returns null without it.
        RefreshUI();
        SetupLocationSpots();
        focusedLocation = GetOwnedLocation();

        if (cameraController != null)
        {
            // The scene always opens on the zoomed-out map, owned property or not, with no framing
            // offset or rotation.
            cameraController.SetPerspective(
                CityCameraPerspective.ZoomOutMap,
                Vector3.zero,
                null,
                null);
        }
        RefreshPerspectiveButton();
    }

    private void OnEnable()
    {
        // The subscriptions are paired with OnDisable, so a disabled manager ignores mode changes
        // and modal closes.
        CitySceneContext.Changed += Context_Changed;
        if (brandingModal != null)
        {
            brandingModal.Closed += Branding_Closed;
        }
    }

    private void OnDisable()
    {
        CitySceneContext.Changed -= Context_Changed;
        if (brandingModal != null)
        {
            brandingModal.Closed -= Branding_Closed;
        }
    }

    // Entering the restaurant clears the module's confirmation banner; in the city
    // the newest coaching event owns the shared tip.
    private void Context_Changed(CitySceneMode previous, CitySceneMode current)
    {
        // Entering the restaurant hides the city-only panels. Returning to the city instead
        // re-asserts the current tip.
        if (current == CitySceneMode.Restaurant)
        {
            // The sign is painted on the shop front, which the player is about to leave;
            // a modal opened mid-service has nothing to point at.
            if (brandingModal != null) { brandingModal.Close(); }
            if (propertyInspector != null) { propertyInspector.Hide(); }
        }
        else if (cityTips != null)
        {
            cityTips.Reassert();
        }

        // The layout editor is closed on every mode change, in either direction.
        if (layoutEditor != null) { layoutEditor.Close(); }
        RefreshPerspectiveButton();
    }

    private void InitializeUIEvents()
    {
        if (cityEnterRestaurantButton != null)
        {
            // Clearing first means a repeated call leaves exactly one runtime listener on each
            // button.
            cityEnterRestaurantButton.onClick.RemoveAllListeners();
            cityEnterRestaurantButton.onClick.AddListener(TogglePerspective);
        }
        if (perspectiveToggleButton != null)
        {
            perspectiveToggleButton.onClick.RemoveAllListeners();
            // The city HUD's enter button and the top bar toggle share one handler.
            perspectiveToggleButton.onClick.AddListener(TogglePerspective);
        }

        if (openRestaurantButton != null)
        {
            openRestaurantButton.onClick.RemoveAllListeners();
            openRestaurantButton.onClick.AddListener(StartServiceDay);
        }

        if (menuPricingButton != null)
        {
            menuPricingButton.onClick.RemoveAllListeners();
            // The full management dashboard is preferred. The raw menu modal is toggled only when
            // no dashboard is wired.
            if (managementDashboard != null)
            {
                menuPricingButton.onClick.AddListener(OpenManagementDashboard);
            }
            else
            {
                menuPricingButton.onClick.AddListener(() => ToggleModal(menuModal));
            }
        }
        
        if (staffButton != null)
        {
            staffButton.onClick.RemoveAllListeners();
            staffButton.onClick.AddListener(() => ToggleModal(staffModal));
        }

        if (upgradesButton != null)
        {
            upgradesButton.onClick.RemoveAllListeners();
            upgradesButton.onClick.AddListener(() => ToggleModal(upgradesModal));
        }

        if (editLayoutButton != null)
        {
            editLayoutButton.onClick.RemoveAllListeners();
            editLayoutButton.onClick.AddListener(OpenLayoutEditor);
        }

        if (trendsRivalsButton != null)
        {
            trendsRivalsButton.onClick.RemoveAllListeners();
            if (trendsRivalsPanel != null)
            {
                // The board's own Toggle is used, because it fills itself when it opens.
                trendsRivalsButton.onClick.AddListener(trendsRivalsPanel.Toggle);
            }
            else
            {
                trendsRivalsButton.onClick.AddListener(() => ToggleModal(trendsRivalsModal));
            }
        }
    }

    public void SetupLocationSpots()
    {
        // Without a catalog there is nothing to match spots against, so nothing is set up.
        if (catalog == null || catalog.locations == null) return;
        // Loads the profile if this is called before any refresh has read it.
        if (profile == null) ReloadProfile();
        if (locationSpots == null) locationSpots = new List<CityLocationSpot>(); // 初始化列表
        
        // The scene is searched only when the list is empty, so a partly authored list is not
        // supplemented.
        if (locationSpots.Count == 0)
        {
            CityLocationSpot[] foundSpots = FindObjectsByType<CityLocationSpot>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            locationSpots.AddRange(foundSpots);
        }

        foreach (EstablishmentLocationSO loc in catalog.locations)
        {
            if (loc == null) continue;
            
            // Find returns the first spot with a matching id. Catalog locations with no spot in
            // the scene are skipped.
            CityLocationSpot spot = locationSpots.Find(s => s != null && s.LocationData != null && s.LocationData.id == loc.id);
            if (spot != null)
            {
                // Only the spot whose id equals selectedLocationId is owned. With
                // selectedLocationId "a" and spots "a" and "b", only "a" gets owned styling. With
                // an empty id, none does.
                bool owned = !string.IsNullOrEmpty(profile.selectedLocationId) && profile.selectedLocationId == loc.id;
                spot.Setup(loc, owned, OnSpotSelected);

                // A building shows the brand it actually carries: on a profile saved before
                // branding existed ApplyBranding is a clean no-op and the authored
                // presentation colour stays on the prefab.
                if (owned && profile != null)
                {
                    spot.ApplyBranding(profile.BrandColor, profile.DisplayName);
                }
            }
        }
    }

    public void OnSpotSelected(CityLocationSpot spot)
    {
        // A click while the restaurant view is open is logged and ignored.
        if (!RequireCity("Selecting a city location"))
        {
            return;
        }
        if (spot == null || spot.LocationData == null) return;

        // Coin balance also belongs to the restaurant; re-read before the affordability check.
        ProfileService.Attach(ref repository, ref profile);
        profile = ProfileService.Read(repository);

        EstablishmentLocationSO loc = spot.LocationData;
        // Owned and ownsOtherProp are mutually exclusive, and both are false when nothing is
        // owned. With both false, the inspector can offer a purchase.
        bool owned = !string.IsNullOrEmpty(profile.selectedLocationId) && profile.selectedLocationId == loc.id;

        // The inspector is handed the fresh coin balance and three callbacks: buying goes to
        // BuyLocation, entering to FocusLocation, and the sign to OpenBrandingModal.
        if (propertyInspector != null)
        {
            // Hide buy button if another property is locked in as the restaurant location
            bool ownsOtherProp = !string.IsNullOrEmpty(profile.selectedLocationId) && profile.selectedLocationId != loc.id;

            // The dossier's management access is a way back to this restaurant's sign.
            propertyInspector.Show(
                loc,
                owned,
                profile.coins,
                BuyLocation,
                FocusLocation,
                ownsOtherProp,
                OpenBrandingModal);
        }

        NotifyTip("location-selected");
    }

    public void BuyLocation(EstablishmentLocationSO location)
    {
        if (!RequireCity("Buying a location"))
        {
            return;
        }
        if (location == null) return;

        // Re-read at the moment of commit: another screen may have advanced the save since
        // our cached profile was loaded, and buying on a stale read could overwrite it.
        ProfileService.Attach(ref repository, ref profile);
        profile = ProfileService.Read(repository);

        // Re-buying the property already owned returns quietly without taking coins.
        if (profile.selectedLocationId == location.id) return;
        // Only one establishment may be owned. A second purchase is refused while any other id is
        // recorded.
        if (!string.IsNullOrEmpty(profile.selectedLocationId) && profile.selectedLocationId != location.id)
        {
            Debug.LogWarning(
                $"Already operating '{profile.selectedLocationId}'. A player may own only one establishment.");
            return;
        }

        // An equal balance is enough. With 500 coins and a price of 500, the purchase leaves 0.
        if (profile.coins >= location.purchasePrice)
        {
            // The deduction, the owned id and the perks snapshot all go into the profile before a
            // single Write, so they are saved together.
            profile.coins -= location.purchasePrice;
            profile.selectedLocationId = location.id;
            profile.locationPerks = location.CreatePerksSnapshot();
            ProfileService.Write(repository, profile);

            // The spots are rebuilt so the new owner's building shows its branding. RefreshUI then
            // reads back the profile just written.
            if (propertyInspector != null) propertyInspector.Hide();
            SetupLocationSpots();
            RefreshUI();

            NotifyTip("location-bought");

            // Offer the sign the moment the property is bought. Entering waits for the modal.
            if (brandingModal != null)
            {
                // Without a branding modal, the else branch enters the property immediately.
                pendingEntry = location;
                OpenBrandingModal();
            }
            else
            {
                FocusLocation(location);
            }
        }
        else
        {
            Debug.LogWarning($"Cannot afford location {location.displayName}. Required: ${location.purchasePrice}, Available: ${profile.coins}");
        }
    }

    // A modal that closes without confirming has still done its job: the restaurant is
    // already theirs, so the pending entry goes ahead either way.
    private void Branding_Closed()
    {
        // A close with nothing pending, such as after opening the sign from the owned dossier,
        // does nothing.
        if (pendingEntry == null) { return; }

        EstablishmentLocationSO toEnter = pendingEntry;
        // The field is cleared before focusing, so a later close of the same modal does not enter
        // again.
        pendingEntry = null;
        FocusLocation(toEnter);
    }

    public void OpenBrandingModal(EstablishmentLocationSO location = null)
    {
        if (!RequireCity("Painting the restaurant sign"))
        {
            return;
        }
        // Returns after logging, so a missing modal makes this a no-op rather than an error.
        if (brandingModal == null)
        {
            Debug.LogWarning("No branding modal is wired; the restaurant sign cannot be edited.");
            return;
        }
        brandingModal.Open();
    }

    public void FocusLocation(EstablishmentLocationSO location)
    {
        if (!RequireCity("Focusing a city location"))
        {
            return;
        }
        if (location == null) return;

        // Recorded for any location, owned or not.
        focusedLocation = location;

        // A building that is not owned only pans the map camera and keeps the current perspective.
        // The owned one zooms in with its authored offset and rotation.
        if (profile.selectedLocationId != location.id)
        {
            // Not the owned restaurant: just move the map camera over the building
            if (cameraController != null)
            {
                cameraController.FocusOn(location.cityMapCoordinates);
            }
            
            if (propertyInspector != null) propertyInspector.Hide();
            RefreshPerspectiveButton();
            return;
        }

        // The owned restaurant: zoom in on it with its authored camera framing
        if (cameraController != null)
        {
            cameraController.SetPerspective(
                CityCameraPerspective.ZoomInRestaurant,
                location.cityMapCoordinates,
                location.cameraFocusOffset,
                location.cameraFocusRotation);
        }

        // Auto-hide dossier card when confirming entry focus
        if (propertyInspector != null) propertyInspector.Hide();
        RefreshPerspectiveButton();
    }

    private void TogglePerspective()
    {
        // Open editors and dossiers are closed before the view changes, so none is left over the
        // wrong view.
        if (layoutEditor != null)
        {
            layoutEditor.Close();
        }
        if (propertyInspector != null)
        {
            propertyInspector.Hide();
        }

        // Without an owned location, the focus falls back to the origin and the framing to null.
        EstablishmentLocationSO location = GetOwnedLocation();
        Vector3 focus = location != null ? location.cityMapCoordinates : Vector3.zero;
        Vector3? offset = location != null ? location.cameraFocusOffset : null;
        Vector3? rotation = location != null ? location.cameraFocusRotation : null;

        if (cameraController != null)
        {
            // From the map with nothing owned, the method returns before RefreshUI. The toggle
            // button is non-interactable in that state anyway.
            if (cameraController.CurrentPerspective == CityCameraPerspective.ZoomOutMap)
            {
                if (location == null)
                {
                    return;
                }
                cameraController.SetPerspective(
                    CityCameraPerspective.ZoomInRestaurant,
                    focus,
                    offset,
                    rotation);
            }
            else
            {
                // Zooming out keeps the restaurant position as the map focus, but drops its
                // framing offset and rotation.
                cameraController.SetPerspective(
                    CityCameraPerspective.ZoomOutMap,
                    focus,
                    null,
                    null);
            }
        }
        // Reloads the profile and re-switches the HUDs for the new view.
        RefreshUI();
    }

    private void RefreshPerspectiveButton()
    {
        // The HUD follows the CitySceneContext mode, not the camera perspective. City and owned
        // shows the overview HUD and enter button. City and unowned shows the overview HUD and the
        // notice. Restaurant and owned shows the top bar data and the dock. Restaurant and unowned
        // shows none of these.
        bool restaurant = CitySceneContext.IsRestaurant;
        // The city-overview controls and the in-restaurant Top Bar are separate HUDs.
        bool owns = GetOwnedLocation() != null;

        if (cityOverviewHud != null) cityOverviewHud.SetActive(!restaurant);
        if (cityEnterRestaurantButton != null)
        {
            cityEnterRestaurantButton.gameObject.SetActive(!restaurant && owns);
        }

        // One scene holds both views, so each HUD is switched between them rather than
        // left on top of the other.
        if (topBarData != null) topBarData.SetActive(restaurant && owns);
        if (managementDock != null) managementDock.SetActive(restaurant && owns);
        if (noPropertyNotice != null) noPropertyNotice.SetActive(!restaurant && !owns);

        // The layout button follows the view alone, regardless of ownership. OpenLayoutEditor
        // repeats the restaurant check.
        if (editLayoutButton != null) editLayoutButton.gameObject.SetActive(restaurant);

        if (perspectiveToggleButton != null)
        {
            // The toggle stays visible but can only be pressed once a property is owned.
            perspectiveToggleButton.interactable = owns;
        }
        if (perspectiveButtonText == null) return;

        // The label names the view the button leads to, not the current one.
        perspectiveButtonText.text = restaurant ? "CITY MAP" : "ENTER RESTAURANT";
    }

    /// <summary>
    /// Each call reads the repository afresh and fills in any missing branding defaults before
    /// returning the same object stored in `profile`.
    /// </summary>
    public RestaurantProfile ReloadProfile()
    {
        ProfileService.Attach(ref repository, ref profile);
        profile = ProfileService.Read(repository);
        RestaurantBranding.EnsureDefaults(profile);
        return profile;
    }

    // Persists a profile staged by a modal panel.
    public void CommitProfile(RestaurantProfile updated)
    {
        // A null update is ignored, so nothing is written.
        if (updated == null)
        {
            return;
        }
        ProfileService.Attach(ref repository, ref profile);
        // The staged object replaces the cache and is written as it is.
        profile = updated;
        ProfileService.Write(repository, profile);
        // RefreshUI re-reads what was just written, and the spots are rebuilt so a changed brand
        // appears on the building.
        RefreshUI();
        SetupLocationSpots();
    }

    public void RefreshUI()
    {
        // Every refresh reads from the repository rather than trusting the cached profile.
        profile = ReloadProfile();

        // Ownership here is a non-empty id. This differs from GetOwnedLocation, which also
        // requires the id to be present in the catalog.
        bool owned = !string.IsNullOrEmpty(profile.selectedLocationId);

        if (restaurantNameText != null)
        {
            restaurantNameText.text = profile.DisplayName;
            // An owned restaurant's name carries its brand colour; without a property the
            // authored colour stays.
            restaurantNameText.color = owned
                ? profile.BrandColor
                : authoredRestaurantNameColor;
        }

        if (dayText != null)
        {
            dayText.text = $"Day {profile.currentDay}";
        }

        if (coinsText != null)
        {
            coinsText.text = $"${profile.coins}";
        }

        if (cityCoinsText != null)
        {
            // The map HUD groups digits: 12500 coins shows as "$12,500" with the current culture's
            // separator. The top bar above shows "$12500".
            cityCoinsText.text = $"${profile.coins:N0}";
        }

        if (rankText != null)
        {
            rankText.text = $"Rank #{profile.neighborhoodRank}";
        }

        if (prestigeText != null)
        {
            // One decimal place: a prestige of 3.46 shows as "Prestige: 3.5".
            prestigeText.text = $"Prestige: {profile.culinaryPrestige:0.0}";
        }

        if (preferenceText != null)
        {
            preferenceText.text = $"Preference: {profile.citizenPreference:0.0}";
        }

        RefreshPerspectiveButton();
    }

    /// <summary>
    /// Only the two coin readouts change. The name, day and rank wait for the next full RefreshUI.
    /// </summary>
    private void RefreshBalance(object sender, System.EventArgs args)
    {
        profile = ReloadProfile();
        if (coinsText != null)
        {
            coinsText.text = $"${profile.coins}";
        }
        if (cityCoinsText != null)
        {
            cityCoinsText.text = $"${profile.coins:N0}";
        }
    }

    private void OnDestroy()
    {
        // The layout unsubscription comes before the adapter's early return, so it runs even when
        // no adapter was found.
        if (observedLayout != null)
        {
            observedLayout.Changed -= RefreshBalance;
        }
        if (managementAdapter == null)
        {
            return;
        }
        managementAdapter.OnStaffChanged -= RefreshBalance;
        managementAdapter.OnMenuChanged -= RefreshBalance;
        managementAdapter.OnProgressionChanged -= RefreshBalance;
    }

    private void OpenLayoutEditor()
    {
        // The layout editor is available only inside the restaurant.
        if (!RequireRestaurant("Layout Mode"))
        {
            return;
        }
        if (layoutEditor != null) layoutEditor.Open();
    }

    public void OpenManagementDashboard()
    {
        if (!RequireRestaurant("The management dashboard"))
        {
            return;
        }
        // With no dashboard wired, the tip below is not sent either.
        if (managementDashboard == null) return;
        managementDashboard.OpenManagementDashboard(1); // the MENU tab
        NotifyTip("management-opened");
    }

    private void ToggleModal(GameObject modal)
    {
        // Flips the modal's own active flag. A null modal is a no-op.
        if (modal != null) modal.SetActive(!modal.activeSelf);
    }

    public void StartServiceDay()
    {
        if (!RequireRestaurant("Running the day"))
        {
            return;
        }
        // Re-read before the guard so a stale cached profile cannot start the day.
        RefreshUI();
        // The check runs on the profile just reloaded by RefreshUI.
        if (string.IsNullOrEmpty(profile.selectedLocationId))
        {
            Debug.LogWarning("Must purchase a restaurant property before starting service!");
            return;
        }

        // The tip is sent before the scene load is requested.
        NotifyTip("service-started");
        SceneLoader.LoadScene("GameScene");
    }

    private void NotifyTip(string eventId)
    {
        // Tips are optional: with no CityTips wired, events are dropped.
        if (cityTips != null) cityTips.Notify(eventId);
    }

    // --- Scene authority -------------------------------------------------------------
    private static bool RequireCity(string action)
    {
        // Logs a warning and returns false outside the city view. Each caller returns straight
        // away on false.
        if (CitySceneContext.IsCity)
        {
            return true;
        }
        Debug.LogWarning($"{action} belongs to the city, and the restaurant is open. Return to the city map to use it.");
        return false;
    }

    private static bool RequireRestaurant(string action)
    {
        // The mirror of RequireCity for actions that need the restaurant view.
        if (CitySceneContext.IsRestaurant)
        {
            return true;
        }
        Debug.LogWarning($"{action} belongs to the restaurant. Enter the restaurant to use it.");
        return false;
    }

    private EstablishmentLocationSO GetOwnedLocation()
    {
        // Returns null when there is no profile or owned id, when the catalog or its location list
        // is missing, or when the id matches no catalog entry.
        if (profile == null || string.IsNullOrEmpty(profile.selectedLocationId) || catalog == null || catalog.locations == null)
        {
            return null;
        }

        return catalog.locations.Find(l => l != null && l.id == profile.selectedLocationId);
    }

    public string OwnedLocationId
    {
        get
        {
            // Returns an empty string before any profile is loaded. Otherwise it returns the
            // stored id as is, which this class treats as possibly null or empty.
            return profile == null ? string.Empty : profile.selectedLocationId;
        }
    }
}

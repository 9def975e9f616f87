/*
 * Builds the restaurant management services over one shared persisted profile and exposes them
 * through IRestaurantManagementFacade. The catalog comes from the serialized field, or from
 * Resources as a fallback; without balance settings the component disables itself. Services are
 * created in dependency order: economy uses staff, trends use menu, and ranking uses economy.
 * Their Changed events are re-raised as three public events, and the catalogs are built before the
 * menu is initialized. When initialization has not happened, each facade method returns an empty
 * list, null, false or an "Uninitialized" result, or does nothing.
 */
using System;
using System.Collections.Generic;
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using UnityEngine;

public sealed class CityManagementAdapter : MonoBehaviour, IRestaurantManagementFacade
{
    [SerializeField] private GameContentCatalogSO contentCatalog;

    private ProfilePersistenceService persistence;
    private StaffService staff;
    private MenuService menu;
    private UpgradeService upgrades;
    private EconomyLedgerService economy;
    private CityTrendService trends;
    private RivalRankingService ranking;

    public static CityManagementAdapter Instance { get; private set; }
    public GameContentCatalogSO ContentCatalog => contentCatalog;
    public RestaurantProfile Profile => persistence?.Profile;
    /// <summary>
    /// Falls back to one staff slot when there is no catalog or balance.
    /// </summary>
    public int MaximumStaff => contentCatalog != null && contentCatalog.balance != null
        ? contentCatalog.balance.maximumStaff
        : 1;

    public event EventHandler OnStaffChanged;
    public event EventHandler OnMenuChanged;
    public event EventHandler OnProgressionChanged;

    void Awake()
    {
        // Overwrites any earlier Instance, so the most recent Awake wins.
        Instance = this;
        InitializeServices();
    }

    void OnDestroy()
    {
        // Clears Instance only while it still points here, so destroying an older adapter does not
        // unregister a newer one.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void InitializeServices()
    {
        // A non-null persistence service marks initialization as done, so later calls to this
        // public method do nothing.
        if (persistence != null)
        {
            return;
        }

        if (contentCatalog == null)
        {
            contentCatalog = Resources.Load<GameContentCatalogSO>("DefaultCatalog");
        }

        if (contentCatalog == null || contentCatalog.balance == null)
        {
            Debug.LogError("CityManagementAdapter requires a serialized content catalog with balance settings.", this);
            // The services stay null, so every facade method takes its fallback path.
            enabled = false;
            return;
        }

        // Configure runs before the persistence service is given ProfileService.Repository and
        // ProfileService.Current.
        ProfileService.Configure(contentCatalog.balance.CreateProfile);
        persistence = new ProfilePersistenceService(contentCatalog, ProfileService.Repository, ProfileService.Current);
        staff = new StaffService(persistence);
        menu = new MenuService(persistence);
        upgrades = new UpgradeService(persistence);
        economy = new EconomyLedgerService(persistence, staff);
        trends = new CityTrendService(persistence, menu);
        ranking = new RivalRankingService(persistence, economy);

        // Each handler forwards with this adapter as sender, so subscribers do not see the inner
        // services.
        staff.Changed += () => OnStaffChanged?.Invoke(this, EventArgs.Empty);
        menu.Changed += () => OnMenuChanged?.Invoke(this, EventArgs.Empty);
        upgrades.Changed += () => OnProgressionChanged?.Invoke(this, EventArgs.Empty);

        // These calls run after the handlers above are attached, so any change they raise is
        // already forwarded.
        trends.BuildCustomerCatalog();
        upgrades.BuildCatalog();
        ranking.BuildProgressionCatalog();
        staff.BuildStaffCatalog();
        menu.InitializeMenu();
    }

    public List<RankingEntry> GetRanking()
    {
        return ranking == null ? new List<RankingEntry>() : ranking.GetRanking();
    }

    public CityTrend GetTrendForDay(int day)
    {
        // Returns null when the catalog has no trends, even though the trend service exists.
        if (trends == null || contentCatalog == null || contentCatalog.trends == null || contentCatalog.trends.Count == 0)
        {
            return null;
        }

        return trends.CreateTrendForDay(day);
    }

    public List<DeliveryManager.UpgradePresentation> GetUpgrades()
    {
        return upgrades == null ? new List<DeliveryManager.UpgradePresentation>() : upgrades.GetUpgrades();
    }

    public PurchaseResult BuyUpgrade(string upgradeId)
    {
        return upgrades == null ? new PurchaseResult { succeeded = false, reason = "Uninitialized" } : upgrades.BuyUpgrade(upgradeId);
    }

    public List<DeliveryManager.EmployeePresentation> GetEmployeeCandidates()
    {
        return staff == null ? new List<DeliveryManager.EmployeePresentation>() : staff.GetEmployeeCandidates();
    }

    public StaffManagementResult HireEmployee(string definitionId)
    {
        return staff == null ? new StaffManagementResult { succeeded = false, reason = "Uninitialized" } : staff.HireEmployee(definitionId);
    }

    public StaffManagementResult AssignEmployeeRole(string instanceId, StaffRole role)
    {
        return staff == null ? new StaffManagementResult { succeeded = false, reason = "Uninitialized" } : staff.AssignEmployeeRole(instanceId, role);
    }

    public List<DeliveryManager.MenuEntryPresentation> GetMenuEntries()
    {
        return menu == null ? new List<DeliveryManager.MenuEntryPresentation>() : menu.GetMenuEntries();
    }

    public bool ToggleMenuItem(string recipeId)
    {
        // Short-circuits to false before touching the menu when it was never created.
        return menu != null && menu.ToggleMenuItem(recipeId);
    }

    public bool AdjustMenuPrice(string recipeId, int delta)
    {
        return menu != null && menu.AdjustMenuPrice(recipeId, delta);
    }

    public bool UnlockRecipe(string recipeId)
    {
        return menu != null && menu.UnlockRecipe(recipeId);
    }

    public void SaveRestaurantLayout()
    {
        // Does nothing if the services were never initialized.
        persistence?.Save();
    }
}

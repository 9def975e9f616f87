/*
 * Runs the restaurant simulation as a scene-wide singleton that hands every gameplay and menu call
 * to a set of services and re-raises their events. Awake validates the content catalog, configures
 * the profile source, builds the services around one shared ProfilePersistenceService, and then
 * starts the first day. Update ticks the day cycle each frame. Callers subscribe to the public
 * EventHandler events, which always carry this manager as sender, rather than to the services
 * themselves.
 */
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DeliveryManager : MonoBehaviour, IRestaurantManagementFacade {

    [SerializeField] private GameContentCatalogSO contentCatalog;

    private ProfilePersistenceService persistence;
    private StaffService staff;
    private MenuService menu;
    private UpgradeService upgrades;
    private EconomyLedgerService economy;
    private CityTrendService trends;
    private RivalRankingService ranking;
    private OrderService orders;
    private DayCycleController cycle;
    public GameContentCatalogSO ContentCatalog => contentCatalog; public int MaximumStaff => contentCatalog.balance.maximumStaff;

    public static DeliveryManager Instance { get; private set; }
    public event EventHandler OnRecipeRequested;
    public event EventHandler OnRecipeDelivered;
    public event EventHandler<OnRecipeDeliverEventArgs> OnRecipeSuccess, OnRecipeFailed, OnRecipeExpired;
    public event EventHandler<OnDayCompletedEventArgs> OnDayCompleted;
    public event EventHandler OnDayStarted;
    public event EventHandler OnMenuChanged;
    public event EventHandler OnProgressionChanged;
    public event EventHandler OnStaffChanged;

    /// <summary>
    /// Reads 0 until the day cycle has been created, so UI polling before Awake finishes sees an
    /// empty timer.
    /// </summary>
    public float RemainingServiceSeconds => cycle?.RemainingServiceSeconds ?? 0f;
    /// <summary>
    /// Clamped to at least 30 seconds: a configured 20 becomes 30, while 90 stays 90.
    /// </summary>
    public float ServiceDurationSeconds => Mathf.Max(30f, contentCatalog.balance.serviceDurationSeconds);
    /// <summary>
    /// Falls back to Service when no cycle exists yet.
    /// </summary>
    public BusinessDayPhase DayPhase => cycle?.Phase ?? BusinessDayPhase.Service;
    public DayLedger DailyLedger => economy?.Ledger;
    public RestaurantProfile Profile => persistence?.Profile;
    public CityTrend CurrentTrend => trends?.CurrentTrend;
    /// <summary>
    /// A neighborhood rank of 1 counts as the win; with no profile the answer is false.
    /// </summary>
    public bool HasWonNeighborhood => Profile != null && Profile.neighborhoodRank == 1;

    private void Awake() {
        // A second copy destroys its whole GameObject and returns before it can touch Instance.
        if (Instance != null && Instance != this) { Destroy(gameObject); return; }
        // Disabling the component stops Update, so an unconfigured manager never ticks and never
        // becomes Instance.
        if (contentCatalog == null) { Debug.LogError("DeliveryManager requires a content catalog. Use Kitchen Rivals/Content/Wire Active Scene.", this); enabled = false; return; }
        // A validation exception is logged against this object and leaves the component disabled
        // rather than half-initialized.
        try { contentCatalog.ValidateContent(); } catch (Exception e) { enabled = false; Debug.LogException(e, this); return; }
        Instance = this;
        // The profile factory must be configured before Repository and Current are read on the
        // next line.
        ProfileService.Configure(contentCatalog.balance.CreateProfile);
        InitializeServices(ProfileService.Repository, ProfileService.Current);
        // The day starts only after every service is built and forwarded, so its Started event
        // already reaches OnDayStarted.
        cycle.StartDay();
    }
    private void InitializeServices(IProfileRepository repository, RestaurantProfile profile) {
        persistence = new ProfilePersistenceService(contentCatalog, repository, profile);
        staff = new StaffService(persistence); menu = new MenuService(persistence); upgrades = new UpgradeService(persistence);
        economy = new EconomyLedgerService(persistence, staff); trends = new CityTrendService(persistence, menu);
        // The two lambdas are re-evaluated on every call, so OrderService always sees the live
        // phase and day progress. Progress is 1 minus remaining over duration, clamped: with 120 s
        // of service and 90 s left, it is 1 - 0.75 = 0.25.
        ranking = new RivalRankingService(persistence, economy); orders = new OrderService(persistence, menu, staff, trends, economy, () => DayPhase, () => 1f - Mathf.Clamp01(RemainingServiceSeconds / ServiceDurationSeconds));
        // The cycle is built last because it takes six of the services created above.
        cycle = new DayCycleController(persistence, orders, trends, economy, staff, upgrades, ranking);
        staff.Changed += () => OnStaffChanged?.Invoke(this, EventArgs.Empty); menu.Changed += () => OnMenuChanged?.Invoke(this, EventArgs.Empty); upgrades.Changed += () => OnProgressionChanged?.Invoke(this, EventArgs.Empty);
        orders.Requested += () => OnRecipeRequested?.Invoke(this, EventArgs.Empty); orders.Delivered += () => OnRecipeDelivered?.Invoke(this, EventArgs.Empty); orders.Success += e => OnRecipeSuccess?.Invoke(this, e); orders.Failed += e => OnRecipeFailed?.Invoke(this, e); orders.Expired += e => OnRecipeExpired?.Invoke(this, e);
        // Clearing orders at the cycle level is reported as OnRecipeDelivered, so the same
        // listeners refresh their order lists.
        cycle.Started += () => OnDayStarted?.Invoke(this, EventArgs.Empty); cycle.OrdersCleared += () => OnRecipeDelivered?.Invoke(this, EventArgs.Empty); cycle.Completed += e => OnDayCompleted?.Invoke(this, e);
        // Catalogs and the menu are built after the handlers are attached, so any Changed event
        // raised here is already forwarded.
        trends.BuildCustomerCatalog(); upgrades.BuildCatalog(); ranking.BuildProgressionCatalog(); staff.BuildStaffCatalog(); menu.InitializeMenu();
    }
    private void Update() => cycle?.Tick();
    /// <summary>
    /// Only the registered instance clears the static, so a destroyed duplicate leaves the live one
    /// in place.
    /// </summary>
    private void OnDestroy() { if (Instance == this) Instance = null; }
    /// <summary>
    /// Both save methods write the whole profile through the same call.
    /// </summary>
    public void SaveTutorialProgress() { persistence.Save(); }
    public void SaveRestaurantLayout() { persistence.Save(); }
    public void DisableTutorial() { persistence.DisableTutorial(); }
    public void StartNextDay() => cycle.StartNextDay();
    public void DeliverRecipe(PlateKitchenObject plateKitchenObject, DeliveryCounter deliveryCounter) => orders.DeliverRecipe(plateKitchenObject, deliveryCounter);
    /// <summary>
    /// Each tuple holds the recipe, its order id and a float, in that order.
    /// </summary>
    public List<(RecipeSO, Guid, float)> GetWaitingRecipeSOList() => orders.GetWaitingRecipeSOList();
    public List<OrderPresentation> GetWaitingOrderPresentations() => orders.GetWaitingOrderPresentations();
    /// <summary>
    /// Plain data classes that the services fill in for UI lists; they hold no behaviour.
    /// </summary>
    public sealed class UpgradePresentation { public string id, displayName; public int price; public float culinaryBonus, citizenBonus; public bool owned, available; }
    public sealed class EmployeePresentation { public Sprite portrait; public string definitionId, instanceId, displayName; public StaffRole assignedRole; public int hiringCost, dailyWage; public float effectiveness; public bool hired, affordable; }
    public sealed class MenuEntryPresentation { public RecipeSO recipe; public string recipeId; public int price, ingredientCost, unlockCost; public bool unlocked, enabled; }
    public sealed class OrderPresentation { public Guid id; public RecipeSO recipe; public float requestTime; public string customerName, preferenceHint; public int menuPrice; public float patienceSeconds; }
    public bool TryBeginCustomerArrival(out CustomerArchetype customer) => orders.TryBeginCustomerArrival(out customer);
    public void ReleasePendingCustomer() => orders.ReleasePendingCustomer();
    public Guid PlaceOrderForCustomer(CustomerArchetype customer) => orders.RequestForCustomer(customer);
    public bool IsOrderWaiting(Guid id) => orders.IsOrderWaiting(id);
    public List<RankingEntry> GetRanking() => ranking.GetRanking();
    public List<UpgradePresentation> GetUpgrades() => upgrades.GetUpgrades();
    public PurchaseResult BuyUpgrade(string upgradeId) => upgrades.BuyUpgrade(upgradeId);
    public List<EmployeePresentation> GetEmployeeCandidates() => staff.GetEmployeeCandidates();
    public StaffManagementResult HireEmployee(string definitionId) => staff.HireEmployee(definitionId);
    public StaffManagementResult AssignEmployeeRole(string instanceId, StaffRole role) => staff.AssignEmployeeRole(instanceId, role);
    public List<MenuEntryPresentation> GetMenuEntries() => menu.GetMenuEntries();
    public bool ToggleMenuItem(string recipeId) => menu.ToggleMenuItem(recipeId);
    public bool AdjustMenuPrice(string recipeId, int delta) => menu.AdjustMenuPrice(recipeId, delta);
    public bool TryGetOrderTiming(Guid id, out float requestTime, out float patienceSeconds) => orders.TryGetOrderTiming(id, out requestTime, out patienceSeconds);
    public bool UnlockRecipe(string recipeId) => menu.UnlockRecipe(recipeId);
    /// <summary>
    /// One argument type serves the success, failed and expired events.
    /// </summary>
    public class OnRecipeDeliverEventArgs : EventArgs { public Guid orderId; public DeliveryCounter deliveryCounterSender; public RecipeSO recipe; public float rewardAmount; public bool isLiked; public string customerName, feedback; public float satisfaction; }
    public class OnDayCompletedEventArgs : EventArgs { public DayLedger ledger; public RestaurantProfile profile; public ProgressionResult progression; }
}

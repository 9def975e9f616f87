/*
 * Runs the live order queue during service. The caller repeatedly drives TryBeginCustomerArrival,
 * which counts down a spawn timer scaled by location population and rush waves, then reserves a
 * pending slot for a chosen customer. RequestForCustomer uses up that reservation, picks a recipe
 * through the trend service, and queues an order whose patience and price are fixed at that
 * moment. An order leaves the queue through DeliverRecipe, which scores it into the day ledger, or
 * through ExpireLateRecipes. ReleasePendingCustomer hands back a reservation that never became an
 * order.
 */
using System;
using System.Collections.Generic;
using KitchenRivals.Simulation;
using UnityEngine;

internal sealed class OrderService
{
    private readonly ProfilePersistenceService persistence;
    private RestaurantProfile profile => persistence.Profile;
    private GameContentCatalogSO contentCatalog => persistence.Catalog;
    private RecipeListSO recipeListSO => contentCatalog.recipes;
    private float spawnRecipeInterval => contentCatalog.balance.spawnRecipeInterval;
    private int waitingRecipeMax => contentCatalog.balance.waitingRecipeMax;
    private readonly MenuService menu;
    private readonly StaffService staff;
    private readonly CityTrendService trends;
    /// <summary>
    /// Queued orders in arrival order; a delivery is matched to the first order that fits.
    /// </summary>
    private readonly List<ActiveRequest> waitingRecipeSOList = new List<ActiveRequest>();
    private float spawnRecipeTimer;
    /// <summary>
    /// Customers reserved by TryBeginCustomerArrival that have not yet become orders. They count
    /// against the order cap, so arrivals still on their way cannot push the total over it.
    /// </summary>
    private int pendingCustomers;
    private readonly EconomyLedgerService economy;
    private DayLedger dailyLedger => economy.Ledger;
    private readonly Func<BusinessDayPhase> phase;
    private readonly Func<float> getElapsedDayNormalized;

    /// <summary>
    /// Snapshot of one queued order. Price and tip multiplier are captured at request time, so
    /// later menu or location changes do not alter it.
    /// </summary>
    private sealed class ActiveRequest
    {
        public RecipeSO recipe;
        public Guid id;
        public float requestTime;
        public float patienceSeconds;
        public CustomerArchetype customer;
        public CustomerEvaluation evaluation;
        public int menuPrice;
        public float tipMultiplier = 1f;
    }

    public OrderService(
        ProfilePersistenceService persistence,
        MenuService menu,
        StaffService staff,
        CityTrendService trends,
        EconomyLedgerService economy,
        Func<BusinessDayPhase> phase,
        Func<float> getElapsedDayNormalized = null)
    {
        this.persistence = persistence;
        this.menu = menu;
        this.staff = staff;
        this.trends = trends;
        this.economy = economy;
        this.phase = phase;
        // With no day-progress source, rush waves are checked against the normalized point 0.5 of
        // the day.
        this.getElapsedDayNormalized = getElapsedDayNormalized ?? (() => 0.5f);
    }

    public event Action Requested;
    public event Action Delivered;
    public event Action<DeliveryManager.OnRecipeDeliverEventArgs> Success;
    public event Action<DeliveryManager.OnRecipeDeliverEventArgs> Failed;
    public event Action<DeliveryManager.OnRecipeDeliverEventArgs> Expired;

    private LocationPerksState GetActiveLocation()
    {
        var location = profile.locationPerks;
        // Location perks apply only when the stored snapshot belongs to the currently selected
        // location.
        return location != null && !string.IsNullOrEmpty(location.locationId) && location.locationId == profile.selectedLocationId ? location : null;
    }

    public void Clear()
    {
        waitingRecipeSOList.Clear();
        pendingCustomers = 0;
    }

    public void ResetTimer() => spawnRecipeTimer = spawnRecipeInterval;

    public bool TryBeginCustomerArrival(out CustomerArchetype customer)
    {
        customer = null;
        if (recipeListSO == null || recipeListSO.recipeSOList == null || recipeListSO.recipeSOList.Count == 0 || trends.Customers.Count == 0)
        {
            return false;
        }

        var location = GetActiveLocation();
        float population = location != null ? location.populationMultiplier : 1f;
        int maximumActiveOrders = location != null ? location.maxConcurrentOrders : waitingRecipeMax;
        if (location != null && location.rushWaves != null)
        {
            float now = getElapsedDayNormalized.Invoke();
            foreach (var wave in location.rushWaves)
            {
                float waveStart = wave.startTimeNormalized;
                // The wave's duration in seconds is turned into a fraction of the day using the
                // service length, floored at 30 s. Example: a 60 s wave in a 300 s service spans
                // 0.2, so a wave starting at 0.4 runs to 0.6. Only the first matching wave
                // applies.
                float waveEnd = waveStart + (wave.durationSeconds / Mathf.Max(30f, contentCatalog.balance.serviceDurationSeconds));
                if (now >= waveStart && now <= waveEnd)
                {
                    population *= wave.orderRateMultiplier;
                    break;
                }
            }
        }

        // Population speeds up the countdown: with a multiplier of 2 the timer drains twice as
        // fast.
        spawnRecipeTimer -= Time.deltaTime * population;
        if (spawnRecipeTimer > 0f)
        {
            return false;
        }
        // Once the timer expires it resets, even if the cap or the candidate filter then blocks
        // the arrival. A blocked slot therefore waits a full interval, which is at least 1 s.
        spawnRecipeTimer = Mathf.Max(1f, spawnRecipeInterval);
        if (waitingRecipeSOList.Count + pendingCustomers >= maximumActiveOrders) return false;

        var candidates = new List<CustomerArchetype>();
        foreach (var candidate in trends.Customers)
        {
            if (HasOrderableFavourite(candidate)) candidates.Add(candidate);
        }
        if (candidates.Count == 0) return false;
        // Random pick among the customers who can order something currently enabled.
        customer = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        pendingCustomers++;
        return true;
    }

    private bool HasOrderableFavourite(CustomerArchetype customer)
    {
        // A customer with no favourites can order anything.
        if (customer.preferredRecipeIds == null || customer.preferredRecipeIds.Count == 0) return true;
        foreach (var recipe in recipeListSO.recipeSOList)
        {
            if (recipe != null && customer.preferredRecipeIds.Contains(recipe.StableId) && menu.IsRecipeEnabled(recipe.StableId)) return true;
        }
        return false;
    }

    public void ReleasePendingCustomer() => pendingCustomers = Mathf.Max(0, pendingCustomers - 1);

    public Guid RequestForCustomer(CustomerArchetype customer)
    {
        if (customer == null) return Guid.Empty;
        // Uses up the reservation made at arrival, never going below zero.
        pendingCustomers = Mathf.Max(0, pendingCustomers - 1);
        var recipe = trends.SelectRecipeForCustomer(customer, out var evaluation);
        if (recipe == null) return Guid.Empty;

        var location = GetActiveLocation();
        float patienceMultiplier = location != null ? location.patienceMultiplier : 1f;
        float tipMultiplier = location != null ? location.tipMultiplier : 1f;
        // Patience is cooking time scaled by the customer, the location and the maître bonus, with
        // a minimum of 8 s. Example: 20 s cooking, customer 1.2, location 1, bonus 0.1 and maître
        // strength 2 give 20*1.2*1.2 = 28.8 s.
        var request = new ActiveRequest
        {
            recipe = recipe,
            id = Guid.NewGuid(),
            requestTime = Time.time,
            patienceSeconds = Mathf.Max(8f, recipe.cookingTime * customer.patienceMultiplier * patienceMultiplier * (1f + contentCatalog.balance.servicePatienceBonus * staff.GetStaffRoleStrength(StaffRole.Maitre))),
            customer = customer,
            evaluation = evaluation,
            menuPrice = menu.GetMenuPrice(recipe),
            tipMultiplier = tipMultiplier
        };
        waitingRecipeSOList.Add(request);
        Requested?.Invoke();
        return request.id;
    }

    public bool IsOrderWaiting(Guid id)
    {
        foreach (var request in waitingRecipeSOList)
        {
            if (request.id == id) return true;
        }
        return false;
    }

    public bool TryGetOrderTiming(Guid id, out float requestTime, out float patienceSeconds)
    {
        foreach (var request in waitingRecipeSOList)
        {
            if (request.id != id) continue;
            requestTime = request.requestTime;
            patienceSeconds = request.patienceSeconds;
            return true;
        }
        requestTime = 0f;
        patienceSeconds = 0f;
        return false;
    }

    public void ExpireLateRecipes()
    {
        for (int i = waitingRecipeSOList.Count - 1; i >= 0; i--)
        {
            var request = waitingRecipeSOList[i];
            // Walks backwards so that removing by index does not skip entries.
            if (Time.time - request.requestTime < request.patienceSeconds) continue;

            waitingRecipeSOList.RemoveAt(i);
            dailyLedger.RecordExpiredOrder();
            Expired?.Invoke(new DeliveryManager.OnRecipeDeliverEventArgs
            {
                orderId = request.id,
                recipe = request.recipe,
                rewardAmount = 0f,
                isLiked = false,
                customerName = request.customer.displayName,
                feedback = "Waited too long",
                satisfaction = 0f
            });
        }
    }

    public void DeliverRecipe(PlateKitchenObject plateKitchenObject, DeliveryCounter deliveryCounter)
    {
        // Deliveries outside the service phase are ignored and raise no event.
        if (plateKitchenObject == null || phase.Invoke() != BusinessDayPhase.Service) return;

        for (int i = 0; i < waitingRecipeSOList.Count; i++)
        {
            var request = waitingRecipeSOList[i];
            if (!PlateMatchesRecipe(request.recipe, plateKitchenObject)) continue;

            float reward = CalculateRequestReward(request.menuPrice, request.requestTime, request.patienceSeconds, request.tipMultiplier);
            // The fraction of patience still left, which is 0 once it has run out.
            float timing = Mathf.Clamp01(1f - (Time.time - request.requestTime) / request.patienceSeconds);
            // Satisfaction weights the trend evaluation at 75% and speed at 25%, and 0.65 or more
            // counts as liked. Example: evaluation 0.8 and timing 0.4 give 0.6 + 0.1 = 0.7, which
            // is liked.
            float satisfaction = Mathf.Clamp01(request.evaluation.satisfaction * 0.75f + timing * 0.25f);
            bool liked = satisfaction >= 0.65f;
            // Quality is the reward as a share of twice the menu price, plus a chef bonus, clamped
            // to 0..1.
            float quality = request.menuPrice <= 0 ? 1f : Mathf.Clamp01(reward / (request.menuPrice * 2f));
            quality = Mathf.Clamp01(quality + contentCatalog.balance.cookingQualityBonus * staff.GetStaffRoleStrength(StaffRole.Chef));
            waitingRecipeSOList.RemoveAt(i);
            dailyLedger.RecordOrder(Mathf.RoundToInt(reward), economy.GetAdjustedIngredientCost(request.recipe.ingredientCost), quality, satisfaction);
            Delivered?.Invoke();
            Success?.Invoke(new DeliveryManager.OnRecipeDeliverEventArgs
            {
                deliveryCounterSender = deliveryCounter,
                orderId = request.id,
                recipe = request.recipe,
                rewardAmount = reward,
                isLiked = liked,
                customerName = request.customer.displayName,
                feedback = CityTrendService.BuildFeedback(request.evaluation, timing),
                satisfaction = satisfaction
            });
            return;
        }

        // No queued order matched, so it is recorded as incorrect and Failed carries no order id
        // or recipe.
        dailyLedger.RecordIncorrectOrder(0);
        Debug.Log("Plate does not match any active recipe.");
        Failed?.Invoke(new DeliveryManager.OnRecipeDeliverEventArgs { deliveryCounterSender = deliveryCounter, rewardAmount = 0f, isLiked = false });
    }

    /// <summary>
    /// Builds a new list of value tuples, so callers get a snapshot of the queue.
    /// </summary>
    public List<(RecipeSO recipe, Guid id, float requestTime)> GetWaitingRecipeSOList()
    {
        var waiting = new List<(RecipeSO recipe, Guid id, float requestTime)>(waitingRecipeSOList.Count);
        foreach (var request in waitingRecipeSOList)
        {
            waiting.Add((request.recipe, request.id, request.requestTime));
        }
        return waiting;
    }

    public List<DeliveryManager.OrderPresentation> GetWaitingOrderPresentations()
    {
        var waiting = new List<DeliveryManager.OrderPresentation>(waitingRecipeSOList.Count);
        foreach (var request in waitingRecipeSOList)
        {
            waiting.Add(new DeliveryManager.OrderPresentation
            {
                id = request.id,
                recipe = request.recipe,
                requestTime = request.requestTime,
                customerName = request.customer.displayName,
                preferenceHint = CityTrendService.BuildPreferenceHint(request.customer),
                menuPrice = request.menuPrice,
                patienceSeconds = request.patienceSeconds
            });
        }
        return waiting;
    }

    public static bool PlateMatchesRecipe(RecipeSO recipe, PlateKitchenObject plate)
    {
        var requiredIngredients = recipe.kitchenObjectSOList;
        var plateIngredients = plate.GetKitchenObjectSOsList();
        // A match needs equal counts and every required ingredient present on the plate; the order
        // on the plate does not matter.
        if (requiredIngredients == null || plateIngredients == null || requiredIngredients.Count != plateIngredients.Count) return false;
        foreach (var ingredient in requiredIngredients)
        {
            if (!plateIngredients.Contains(ingredient)) return false;
        }
        return true;
    }

    public static float CalculateRequestReward(int menuPrice, float requestTime, float patience, float tipMultiplier = 1f)
    {
        float elapsed = Time.time - requestTime;
        // Speed is the fraction of patience left, scaled by the tip multiplier (at least 0.1). On
        // time the reward is price × (1 + speed); late it is half price; the result is rounded to
        // two decimals. Example: price 10, half the patience left and tip 1.2 give 10 × 1.6 = 16.
        float speed = Mathf.Clamp01(1f - elapsed / patience) * Mathf.Max(0.1f, tipMultiplier);
        return Mathf.Round((elapsed < patience ? menuPrice * (1f + speed) : menuPrice * 0.5f) * 100f) / 100f;
    }
}

/*
 * Runs one business day at a time. StartDay resets orders, the trend, timers and the ledger, then
 * builds a BusinessDayStateMachine and opens it for service. Tick is called per frame: during
 * Service it expires late orders and advances the clock, and once the machine reaches Closing it
 * finalizes the day exactly once. FinalizeDay scores the day, applies upgrades and economy
 * results, advances rankings, saves and publishes results. StartNextDay only proceeds from
 * Results. StartDay must run before Tick, because Tick reads businessDay without a null check.
 */
using KitchenRivals.Simulation;

internal sealed class DayCycleController
{
    readonly ProfilePersistenceService persistence;
    readonly OrderService orders;
    readonly CityTrendService trends;
    readonly EconomyLedgerService economy;
    readonly StaffService staff;
    readonly UpgradeService upgrades;
    readonly RivalRankingService ranking;
    BusinessDayStateMachine businessDay;
    /// <summary>
    /// Closing can persist over many frames, so this flag keeps FinalizeDay from running more than
    /// once per day.
    /// </summary>
    bool dayFinalized;
    RestaurantProfile profile => persistence.Profile;
    GameContentCatalogSO contentCatalog => persistence.Catalog;
    DayLedger dailyLedger => economy.Ledger;
    float serviceDurationSeconds => contentCatalog.balance.serviceDurationSeconds;
    int waitingRecipeMax => contentCatalog.balance.waitingRecipeMax;

    /// <summary>
    /// Before any day has been created, the phase reads as Preparation and no service time remains.
    /// </summary>
    public BusinessDayPhase Phase => businessDay?.Phase ?? BusinessDayPhase.Preparation;
    public float RemainingServiceSeconds => businessDay?.RemainingServiceSeconds ?? 0f;
    public event System.Action Started;
    public event System.Action OrdersCleared;
    public event System.Action<DeliveryManager.OnDayCompletedEventArgs> Completed;

    public DayCycleController(ProfilePersistenceService persistence, OrderService orders,
        CityTrendService trends, EconomyLedgerService economy, StaffService staff,
        UpgradeService upgrades, RivalRankingService ranking)
    { this.persistence = persistence; this.orders = orders; this.trends = trends; this.economy = economy; this.staff = staff; this.upgrades = upgrades; this.ranking = ranking; }

    public void Tick()
    {
        if (businessDay.Phase == BusinessDayPhase.Service)
        {
            // Expire late orders first, then advance the service clock.
            orders.ExpireLateRecipes();
            // Time.deltaTime advances the clock, so Tick is expected once per frame.
            businessDay.Advance(UnityEngine.Time.deltaTime);
        }
        // This is a separate check, not an else, so a day that reaches Closing during this Tick is
        // finalized in the same call.
        if (businessDay.Phase == BusinessDayPhase.Closing && !dayFinalized)
        {
            FinalizeDay();
        }
    }

    public void StartNextDay()
    {
        if (businessDay == null || businessDay.Phase != BusinessDayPhase.Results)
        {
            return;
        }

        // The finished machine is completed before StartDay replaces it with a new one.
        businessDay.Complete();

        StartDay();
        Started?.Invoke();
        OrdersCleared?.Invoke();
    }

    public void StartDay()
    {
        orders.Clear();
        trends.BeginDay(profile.currentDay);   // sets the day's active city trend
        orders.ResetTimer();                   // reset the recipe timers to day start
        economy.BeginDay();
        dayFinalized = false;
        businessDay = new BusinessDayStateMachine(profile.currentDay, new BusinessDayConfig
        {
            serviceDurationSeconds = UnityEngine.Mathf.Max(30f, serviceDurationSeconds),
            startingCustomerCapacity = waitingRecipeMax
        });
        businessDay.BeginPreparation();
        businessDay.OpenRestaurant();
    }

    public void FinalizeDay()
    {
        // The flag is set before any other work, so Tick cannot trigger a second finalization.
        dayFinalized = true;
        orders.Clear();
        ProgressionInput progressionInput = new ProgressionInput
        {
            averageFoodQuality = dailyLedger.AverageQuality,
            recipeDifficulty = ranking.CalculateAverageRecipeDifficulty(),
            consistency = ranking.CalculateConsistency(),
            valueRating = dailyLedger.AverageSatisfaction,
            tasteAlignment = dailyLedger.AverageSatisfaction,
            serviceRating = ranking.CalculateServiceRating(),
            atmosphereRating = UnityEngine.Mathf.Clamp01(0.5f + contentCatalog.balance.cleaningAtmosphereBonus * staff.GetStaffRoleStrength(StaffRole.Cleaner))
        };
        ProgressionResult progression = ProgressionCalculator.Calculate(progressionInput);
        // Owned upgrades adjust the progression result before it is applied to the profile.
        upgrades.ApplyOwnedUpgradeBonuses(progression);
        // The day number is captured before the profile is updated by ApplyDayResult.
        int completedDay = profile.currentDay;

        RestaurantEconomy.ApplyDayResult(profile, dailyLedger, progression, 0.2f);
        ranking.AdvanceDay(completedDay);
        // Saving happens after economy and ranking updates, so the saved profile includes this
        // day's results.
        persistence.Save();
        businessDay.PublishResults();
        OrdersCleared?.Invoke();
        Completed?.Invoke(new DeliveryManager.OnDayCompletedEventArgs { ledger = dailyLedger, profile = profile, progression = progression });
    }
}

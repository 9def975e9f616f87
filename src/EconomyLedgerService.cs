/*
 * Holds the current day's ledger and prices ingredients with the Prep staff discount. BeginDay
 * replaces the ledger and records staff wages up front.
 */
using KitchenRivals.Simulation;

internal sealed class EconomyLedgerService
{
    readonly ProfilePersistenceService persistence;
    readonly StaffService staff;
    RestaurantProfile profile => persistence.Profile;
    GameContentCatalogSO contentCatalog => persistence.Catalog;
    public DayLedger Ledger { get; private set; }
    public EconomyLedgerService(ProfilePersistenceService persistence, StaffService staff)
    { this.persistence = persistence; this.staff = staff; }

    public void BeginDay()
    {
        Ledger = new DayLedger();
        Ledger.RecordWages(staff.DailyWages);
    }
    public int GetAdjustedIngredientCost(int baseCost)
    {
        // With prepCostReduction 0.2 and Prep strength 1.5, the reduction is 0.3, so a base cost
        // of 10 becomes 7. The clamp keeps the multiplier between 0 and 1.
        float reduction = UnityEngine.Mathf.Clamp01(
            contentCatalog.balance.prepCostReduction *
            staff.GetStaffRoleStrength(StaffRole.Prep));

        return UnityEngine.Mathf.Max(
            0,
            UnityEngine.Mathf.RoundToInt(baseCost * (1f - reduction)));
    }
}

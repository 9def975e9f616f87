/*
 * Declares the dashboard's contract with the restaurant. Three read-only properties expose the
 * profile, content catalog and staff limit, and three events announce staff, menu and progression
 * changes. Getters return presentation lists for the ranking, menu, hiring candidates and
 * upgrades, and the remaining methods act on a recipe, employee or upgrade by its string id.
 */
using System;
using System.Collections.Generic;
using KitchenRivals.Simulation;

/// <summary>
/// What the management dashboard needs from the restaurant: DeliveryManager in the game scene,
/// CityManagementAdapter in the city.
/// </summary>
public interface IRestaurantManagementFacade
{
    RestaurantProfile Profile { get; }
    GameContentCatalogSO ContentCatalog { get; }
    int MaximumStaff { get; }

    event EventHandler OnStaffChanged;
    event EventHandler OnMenuChanged;
    event EventHandler OnProgressionChanged;

    List<RankingEntry> GetRanking();
    List<DeliveryManager.MenuEntryPresentation> GetMenuEntries();
    bool UnlockRecipe(string recipeId);
    bool ToggleMenuItem(string recipeId);
    bool AdjustMenuPrice(string recipeId, int delta);
    List<DeliveryManager.EmployeePresentation> GetEmployeeCandidates();
    StaffManagementResult HireEmployee(string definitionId);
    StaffManagementResult AssignEmployeeRole(string instanceId, StaffRole role);
    List<DeliveryManager.UpgradePresentation> GetUpgrades();
    PurchaseResult BuyUpgrade(string upgradeId);
}

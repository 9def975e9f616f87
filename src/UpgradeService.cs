/*
 * Manages restaurant upgrades against the persisted profile. BuildCatalog copies upgrade
 * definitions from the content catalog, GetUpgrades reports whether each one is owned or
 * purchasable, and BuyUpgrade spends coins and saves. ApplyOwnedUpgradeBonuses adds owned bonuses
 * into a progression result. The other methods read only the built list, which stays empty until
 * BuildCatalog runs.
 */
using System;
using System.Collections.Generic;
using KitchenRivals.Simulation;
using UnityEngine;

internal sealed class UpgradeService
{
    private readonly ProfilePersistenceService persistence;
    /// <summary>
    /// Read through the persistence service on every access, so a replaced profile is seen at once.
    /// </summary>
    private RestaurantProfile profile { get { return persistence.Profile; } }
    private GameContentCatalogSO contentCatalog { get { return persistence.Catalog; } }
    public event Action Changed;
    private readonly List<UpgradeDefinition> upgradeCatalog = new List<UpgradeDefinition>();

    public UpgradeService(ProfilePersistenceService persistence)
    {
        this.persistence = persistence;
    }

    public void BuildCatalog()
    {
        // Cleared first so that repeated builds do not duplicate entries.
        upgradeCatalog.Clear();
        foreach (UpgradeDefinitionSO definition in contentCatalog.upgrades) upgradeCatalog.Add(definition.ToDefinition());
    }

    public List<DeliveryManager.UpgradePresentation> GetUpgrades()
    {
        var result = new List<DeliveryManager.UpgradePresentation>();
        foreach (UpgradeDefinition upgrade in upgradeCatalog)
        {
            bool owned = profile.ownedUpgradeIds.Contains(upgrade.id);
            // An empty or whitespace prerequisite means there is no prerequisite.
            bool unlocked = string.IsNullOrWhiteSpace(upgrade.prerequisiteId) || profile.ownedUpgradeIds.Contains(upgrade.prerequisiteId);
            // An upgrade is available only if it is not owned, its prerequisite is met and coins
            // are at least the price, so 100 coins can buy a 100-coin upgrade.
            result.Add(new DeliveryManager.UpgradePresentation
            {
                id = upgrade.id,
                displayName = upgrade.displayName,
                price = upgrade.price,
                culinaryBonus = upgrade.culinaryBonus,
                citizenBonus = upgrade.citizenBonus,
                owned = owned,
                available = !owned && unlocked && profile.coins >= upgrade.price,
            });
        }
        return result;
    }

    public PurchaseResult BuyUpgrade(string upgradeId)
    {
        UpgradeDefinition upgrade = upgradeCatalog.Find(item => item.id == upgradeId);
        // Unknown ids fail without touching the profile and report the current coins.
        if (upgrade == null) return new PurchaseResult { succeeded = false, reason = "Upgrade not found.", remainingCoins = profile.coins };
        PurchaseResult result = RestaurantEconomy.TryBuyUpgrade(profile, upgrade);
        if (result.succeeded)
        {
            // Saves and notifies only on success.
            persistence.Save();
            if (Changed != null) Changed();
        }
        return result;
    }

    public void ApplyOwnedUpgradeBonuses(ProgressionResult progression)
    {
        float culinary = 0f;
        float citizen = 0f;
        foreach (UpgradeDefinition upgrade in upgradeCatalog)
        {
            if (!profile.ownedUpgradeIds.Contains(upgrade.id)) continue;
            culinary += upgrade.culinaryBonus;
            citizen += upgrade.citizenBonus;
        }
        // Bonuses are added and each score is capped to the 0 to 1 range, so 0.8 plus 0.3 gives
        // 1.0.
        progression.culinaryPrestige = Mathf.Clamp01(progression.culinaryPrestige + culinary);
        progression.citizenPreference = Mathf.Clamp01(progression.citizenPreference + citizen);
        // The ranking is the mean of the two capped scores: (1.0 + 0.6) / 2 = 0.8.
        progression.rankingScore = (progression.culinaryPrestige + progression.citizenPreference) * 0.5f;
    }
}

/*
 * Keeps simulated rival restaurant states, the ranking built from them against the player's
 * profile, and ratios taken from the day ledger. BuildProgressionCatalog recreates the rivals from
 * catalog definitions and replays every completed day before the current one with the fixed rival
 * seed. AdvanceDay then steps one more day and rebuilds the ranking. Because the rival list starts
 * empty, BuildProgressionCatalog has to run first.
 */
using System.Collections.Generic;
using KitchenRivals.Simulation;
using KitchenRivals.Cloud;
using UnityEngine;

internal sealed class RivalRankingService
{
    private readonly ProfilePersistenceService persistence;
    private RestaurantProfile profile => persistence.Profile;
    private GameContentCatalogSO contentCatalog => persistence.Catalog;
    private RecipeListSO recipeListSO => contentCatalog.recipes;
    private readonly EconomyLedgerService economy;
    private DayLedger dailyLedger => economy.Ledger;
    private readonly List<RivalRestaurantState> rivals = new List<RivalRestaurantState>();
    private List<RankingEntry> currentRanking = new List<RankingEntry>();

    public RivalRankingService(ProfilePersistenceService persistence, EconomyLedgerService economy)
    {
        this.persistence = persistence;
        this.economy = economy;
    }

    public void AdvanceDay(int completedDay)
    {
        RivalRanking.AdvanceRivals(rivals, completedDay, contentCatalog.balance.rivalSeed);
        currentRanking = RivalRanking.Build(profile, rivals);
    }

    public void BuildProgressionCatalog()
    {
        rivals.Clear();
        foreach (var definition in contentCatalog.rivals) rivals.Add(definition.CreateState());
        // Replays days 1 through currentDay - 1 with the same seed as AdvanceDay, so reloading
        // rebuilds the same rival standings.
        for (int completedDay = 1; completedDay < profile.currentDay; completedDay++) RivalRanking.AdvanceRivals(rivals, completedDay, contentCatalog.balance.rivalSeed);
        currentRanking = RivalRanking.Build(profile, rivals);
    }

    /// <summary>
    /// Returns a copy, so callers cannot reorder or edit the cached ranking.
    /// </summary>
    public List<RankingEntry> GetRanking() => new List<RankingEntry>(currentRanking);

    public float CalculateAverageRecipeDifficulty()
    {
        if (recipeListSO == null || recipeListSO.recipeSOList == null || recipeListSO.recipeSOList.Count == 0) return 0f;
        float total = 0f;
        int count = 0;
        foreach (var recipe in recipeListSO.recipeSOList)
        {
            if (recipe == null) continue;
            // Each difficulty is clamped to 0..1 before averaging; null recipes are skipped and
            // not counted.
            total += Mathf.Clamp01(recipe.difficulty);
            count++;
        }
        return count == 0 ? 0f : total / count;
    }

    public float CalculateConsistency()
    {
        int attempts = dailyLedger.correctOrders + dailyLedger.incorrectOrders + dailyLedger.expiredOrders;
        // Share of today's settled orders that were correct, or 0 when none have been settled.
        // Example: 6 correct, 1 incorrect and 1 expired give 0.75.
        return attempts == 0 ? 0f : dailyLedger.correctOrders / (float)attempts;
    }

    public float CalculateServiceRating()
    {
        int attempts = dailyLedger.correctOrders + dailyLedger.incorrectOrders + dailyLedger.expiredOrders;
        // Same correct-over-settled ratio as the consistency figure, taken from the same ledger
        // counts.
        return attempts == 0 ? 0f : dailyLedger.correctOrders / (float)attempts;
    }
}

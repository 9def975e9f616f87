using System;

namespace KitchenRivals.Simulation
{
    /// <summary>
    /// One day's books. Wages are booked at day start; each served order adds its revenue and
    /// ingredient cost; a wrong plate adds its cost. Averages run over the orders served.
    /// </summary>
    public sealed class DayLedger
    {
        public int correctOrders, incorrectOrders, expiredOrders;
        public int grossRevenue, wages, costs;
        float qualityTotal, satisfactionTotal;

        public int TotalCosts => costs + wages;
        public int NetProfit => grossRevenue - TotalCosts;
        public float AverageQuality => correctOrders == 0 ? 0f : qualityTotal / correctOrders;
        public float AverageSatisfaction => correctOrders == 0 ? 0f : satisfactionTotal / correctOrders;

        public void RecordWages(int amount) => wages += amount;

        public void RecordOrder(int revenue, int ingredientCost, float quality, float satisfaction)
        {
            correctOrders++;
            grossRevenue += revenue;
            costs += ingredientCost;
            qualityTotal += quality;
            satisfactionTotal += satisfaction;
        }

        public void RecordExpiredOrder() => expiredOrders++;

        public void RecordIncorrectOrder(int cost)
        {
            incorrectOrders++;
            costs += cost;
        }
    }

    /// <summary>The day's ratings, each 0..1.</summary>
    public sealed class ProgressionInput
    {
        public float averageFoodQuality, recipeDifficulty, consistency;
        public float valueRating, tasteAlignment, serviceRating, atmosphereRating;
    }

    /// <summary>A class, so upgrade bonuses can be folded into it in place.</summary>
    public sealed class ProgressionResult
    {
        public float culinaryPrestige, citizenPreference, rankingScore;
    }

    public static class ProgressionCalculator
    {
        /// <summary>
        /// Prestige is the mean of food quality, recipe difficulty and consistency; citizen
        /// preference the mean of value, taste, service and atmosphere; the ranking score is the
        /// mean of the two (as for rivals, RivalRanking.ScoreFor).
        /// </summary>
        public static ProgressionResult Calculate(ProgressionInput input)
        {
            float prestige = (Clamp01(input.averageFoodQuality) + Clamp01(input.recipeDifficulty) + Clamp01(input.consistency)) / 3f;
            float preference = (Clamp01(input.valueRating) + Clamp01(input.tasteAlignment) + Clamp01(input.serviceRating) + Clamp01(input.atmosphereRating)) / 4f;
            return new ProgressionResult { culinaryPrestige = prestige, citizenPreference = preference, rankingScore = RivalRanking.ScoreFor(prestige, preference) };
        }

        internal static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public sealed class PurchaseResult
    {
        public bool succeeded;
        public string reason;
        public int remainingCoins;
    }

    public sealed class UpgradeDefinition
    {
        public string id, displayName, prerequisiteId;
        public int price;
        public float culinaryBonus, citizenBonus;

        /// <summary>Repeats the asset's Min and Range limits.</summary>
        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(displayName) || price < 0 ||
                culinaryBonus < 0f || culinaryBonus > 1f || citizenBonus < 0f || citizenBonus > 1f)
                throw new InvalidOperationException(id + ": invalid upgrade definition.");
        }
    }

    public static class RestaurantEconomy
    {
        /// <summary>
        /// Refused when owned, when a prerequisite (non-blank) is not owned, or when coins fall
        /// short; otherwise the price is paid and the upgrade owned.
        /// </summary>
        public static PurchaseResult TryBuyUpgrade(RestaurantProfile profile, UpgradeDefinition upgrade)
        {
            string refusal =
                profile.ownedUpgradeIds.Contains(upgrade.id) ? "Already owned." :
                !string.IsNullOrWhiteSpace(upgrade.prerequisiteId) && !profile.ownedUpgradeIds.Contains(upgrade.prerequisiteId) ? "Buy the upgrade it builds on first." :
                profile.coins < upgrade.price ? "Not enough coins." : null;
            if (refusal != null) return new PurchaseResult { succeeded = false, reason = refusal, remainingCoins = profile.coins };

            profile.coins -= upgrade.price;
            profile.ownedUpgradeIds.Add(upgrade.id);
            return new PurchaseResult { succeeded = true, reason = upgrade.displayName + " bought.", remainingCoins = profile.coins };
        }

        /// <summary>
        /// Books the day: net profit into coins, the next day, and prestige and preference moved by
        /// the blend fraction toward the day's result (blend 0.2 from 0.5 toward 1.0 gives 0.6).
        /// </summary>
        public static void ApplyDayResult(RestaurantProfile profile, DayLedger ledger, ProgressionResult progression, float blend)
        {
            float t = ProgressionCalculator.Clamp01(blend);
            profile.coins += ledger.NetProfit;
            profile.currentDay++;
            profile.culinaryPrestige += (progression.culinaryPrestige - profile.culinaryPrestige) * t;
            profile.citizenPreference += (progression.citizenPreference - profile.citizenPreference) * t;
        }
    }
}

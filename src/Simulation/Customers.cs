using System;
using System.Collections.Generic;

namespace KitchenRivals.Simulation
{
    public enum PreparationState { Cooked }

    public sealed class IngredientRequirement
    {
        public string ingredientId;
        public PreparationState requiredState;
        public int amount;
    }

    public sealed class RecipeDefinition
    {
        public string id, displayName;
        public int basePrice, ingredientCost;
        public float difficulty, patienceSeconds;
        public List<string> cuisineTags = new List<string>();
        public List<IngredientRequirement> ingredients = new List<IngredientRequirement>();
    }

    public sealed class CityTrend
    {
        public string id, displayName, favoredTag;
        public float demandMultiplier;

        /// <summary>Repeats the asset's Range limit (1 to 3).</summary>
        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(id) || demandMultiplier < 1f || demandMultiplier > 3f)
                throw new InvalidOperationException(id + ": invalid city trend.");
        }
    }

    public sealed class CustomerEvaluation
    {
        /// <summary>How much the customer wants the dish: satisfaction, times the trend's boost.</summary>
        public float demandScore;
        public float satisfaction;
        /// <summary>Most telling first; never null.</summary>
        public List<string> reasons = new List<string>();
    }

    public static class CustomerDemandEvaluator
    {
        /// <summary>
        /// Satisfaction is the mean of four 0..1 parts: the expected food quality; taste (0.5, +0.5
        /// when a liked tag is on the dish, -0.5 when a disliked one is); value (1, less
        /// valueSensitivity times the share the price runs over the budget); and atmosphere
        /// (1 - atmospherePreference * (1 - atmosphere)). Demand is satisfaction times the trend's
        /// demandMultiplier when the dish carries the trend's favoured tag.
        /// </summary>
        public static CustomerEvaluation Evaluate(CustomerArchetype customer, RecipeDefinition recipe, int offeredPrice, CityTrend trend,
            float expectedQuality, float atmosphere)
        {
            var evaluation = new CustomerEvaluation();
            string liked = FirstShared(customer.likedTags, recipe.cuisineTags);
            string disliked = FirstShared(customer.dislikedTags, recipe.cuisineTags);
            float taste = ProgressionCalculator.Clamp01(0.5f + (liked != null ? 0.5f : 0f) - (disliked != null ? 0.5f : 0f));

            float overBudget = Math.Max(0, offeredPrice - customer.budget) / (float)Math.Max(1, customer.budget);
            float value = ProgressionCalculator.Clamp01(1f - customer.valueSensitivity * overBudget);
            float ambience = ProgressionCalculator.Clamp01(1f - customer.atmospherePreference * (1f - ProgressionCalculator.Clamp01(atmosphere)));
            evaluation.satisfaction = (ProgressionCalculator.Clamp01(expectedQuality) + taste + value + ambience) / 4f;

            bool trending = trend != null && !string.IsNullOrEmpty(trend.favoredTag) && recipe.cuisineTags.Contains(trend.favoredTag);
            evaluation.demandScore = evaluation.satisfaction * (trending ? trend.demandMultiplier : 1f);

            if (disliked != null) evaluation.reasons.Add("Not a fan of " + disliked);
            if (overBudget > 0f) evaluation.reasons.Add("Over budget");
            if (liked != null) evaluation.reasons.Add("Loves " + liked);
            if (trending) evaluation.reasons.Add("On trend: " + trend.displayName);
            return evaluation;
        }

        static string FirstShared(List<string> tags, List<string> recipeTags)
        {
            if (tags == null || recipeTags == null) return null;
            foreach (var tag in tags) if (recipeTags.Contains(tag)) return tag;
            return null;
        }
    }

    [Serializable]
    public sealed class RushWaveConfig
    {
        public float startTimeNormalized, durationSeconds, orderRateMultiplier;
    }

    /// <summary>In the order of the apron textures: Classic, Urban, Casual, Sporty, Formal.</summary>
    public enum NpcClothingStyle { Classic, Urban, Casual, Sporty, Formal }

    public enum NpcTendency { Neutral }
}

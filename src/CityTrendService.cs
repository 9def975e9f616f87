/*
 * Chooses each day's city trend, keeps the list of customer archetypes and picks which enabled
 * menu recipe a customer orders. It also converts recipe assets into simulation definitions and
 * builds short text for hints and feedback. BeginDay sets CurrentTrend, and each later
 * SelectRecipeForCustomer call scores every candidate against that trend with
 * CustomerDemandEvaluator. If BeginDay has not run, CurrentTrend is still null when scoring
 * happens. Menu enablement and prices come from MenuService. Recipes, customers and trends come
 * from the catalog held by ProfilePersistenceService.
 */
using System.Collections.Generic;
using KitchenRivals.Simulation;
using UnityEngine;

internal sealed class CityTrendService
{
    readonly ProfilePersistenceService persistence;
    readonly MenuService menu;
    RestaurantProfile profile => persistence.Profile;
    GameContentCatalogSO contentCatalog => persistence.Catalog;
    RecipeListSO recipeListSO => contentCatalog.recipes;

    public CityTrend CurrentTrend { get; private set; }
    public readonly List<CustomerArchetype> Customers = new List<CustomerArchetype>();

    public CityTrendService(ProfilePersistenceService persistence, MenuService menu)
    { this.persistence = persistence; this.menu = menu; }

    public void BeginDay(int day) { CurrentTrend = CreateTrendForDay(day); }

    public void BuildCustomerCatalog()
    {
        Customers.Clear();
        // Clearing first lets a repeated call rebuild the list instead of appending duplicate
        // archetypes.
        foreach (var customer in contentCatalog.customers) Customers.Add(customer.ToDefinition());
    }

    public CityTrend CreateTrendForDay(int day)
    {
        // Trends cycle by day, starting at index 0 for day 1, and days below 1 clamp to index 0.
        // With three trends, day 5 gives (5 - 1) % 3 = 1. The trends list needs at least one entry
        // for the modulo.
        return contentCatalog.trends[Mathf.Max(0, day - 1) % contentCatalog.trends.Count].ToDefinition();
    }

    // Utility-weighted draw over every enabled recipe, each weighted by its demand score.
    // A customer with favourites only draws among those; if none of them is on the menu,
    // the customer orders nothing rather than being handed some other dish.
    public RecipeSO SelectRecipeForCustomer(CustomerArchetype customer, out CustomerEvaluation selectedEvaluation)
    {
        selectedEvaluation = null;
        // The two lists are parallel: evaluations[i] scores recipes[i], and NarrowToFavourites
        // keeps that pairing when it filters them.
        List<RecipeSO> recipes = new List<RecipeSO>();
        List<CustomerEvaluation> evaluations = new List<CustomerEvaluation>();
        for (int i = 0; i < recipeListSO.recipeSOList.Count; i++)
        {
            RecipeSO candidate = recipeListSO.recipeSOList[i];
            // Null slots and recipes the menu has disabled never become candidates.
            if (candidate == null || !menu.IsRecipeEnabled(candidate.StableId))
            {
                continue;
            }

            // Each candidate is scored at the price the menu currently charges, not at the
            // recipe's standard price.
            int offered = menu.GetMenuPrice(candidate);
            CustomerEvaluation evaluation = CustomerDemandEvaluator.Evaluate(
                customer, ToRecipeDefinition(candidate), offered, CurrentTrend, 0.75f, 0.5f);
            recipes.Add(candidate);
            evaluations.Add(evaluation);
        }

        // Having no favourites at all is told apart from having favourites none of which is on the
        // menu. Only the second case refuses to order.
        bool favouritesRequested = customer.preferredRecipeIds != null && customer.preferredRecipeIds.Count > 0;
        bool narrowed = NarrowToFavourites(customer, recipes, evaluations);
        if (favouritesRequested && !narrowed)
        {
            return null;
        }

        // An empty menu also yields null, with selectedEvaluation left null.
        if (recipes.Count == 0)
        {
            return null;
        }

        float totalWeight = 0f;
        for (int i = 0; i < recipes.Count; i++)
        {
            totalWeight += WeightFor(customer, evaluations[i], narrowed);
        }

        // Roulette draw. With weights 0.5, 1.5 and 2.0 the total is 4.0. A value of 0.3 gives a
        // roll of 1.2, which drops to 0.7 after the first weight and to -0.8 after the second, so
        // the second recipe is chosen.
        float roll = UnityEngine.Random.value * totalWeight;
        for (int i = 0; i < recipes.Count; i++)
        {
            roll -= WeightFor(customer, evaluations[i], narrowed);
            if (roll <= 0f)
            {
                selectedEvaluation = evaluations[i];
                return recipes[i];
            }
        }

        // If float rounding leaves the roll just above zero after every weight is subtracted, the
        // last candidate is returned.
        selectedEvaluation = evaluations[evaluations.Count - 1];
        return recipes[recipes.Count - 1];
    }

    // Restricts the candidates to the customer's preferred recipes. Returns false and leaves
    // both lists untouched when the customer has no favourites or none of them is available.
    static bool NarrowToFavourites(CustomerArchetype customer, List<RecipeSO> recipes,
        List<CustomerEvaluation> evaluations)
    {
        if (customer.preferredRecipeIds == null || customer.preferredRecipeIds.Count == 0)
        {
            return false;
        }

        List<RecipeSO> favRecipes = new List<RecipeSO>();
        List<CustomerEvaluation> favEvaluations = new List<CustomerEvaluation>();
        for (int i = 0; i < recipes.Count; i++)
        {
            // Matching is by StableId, and the favourites keep the order they had in the recipe
            // list.
            if (customer.preferredRecipeIds.Contains(recipes[i].StableId))
            {
                favRecipes.Add(recipes[i]);
                favEvaluations.Add(evaluations[i]);
            }
        }

        if (favRecipes.Count == 0)
        {
            return false;
        }

        // Both lists are changed in place, so the caller's lists now hold only the favourites.
        recipes.Clear();
        recipes.AddRange(favRecipes);
        evaluations.Clear();
        evaluations.AddRange(favEvaluations);
        return true;
    }

    // How strongly one scored option counts toward the weighted draw: its demand score, at
    // least 0.05. Among favourites, the customer's predictability lerps the weight from a
    // flat 1.0 (predictability 0) to that score (predictability 1).
    static float WeightFor(CustomerArchetype customer, CustomerEvaluation evaluation, bool narrowedToFavourites)
    {
        // The 0.05 floor keeps every candidate drawable even when its demand score is zero or
        // negative.
        float score = Mathf.Max(0.05f, evaluation.demandScore);
        if (!narrowedToFavourites)
        {
            return score;
        }

        // With predictability 0.5 and score 0.2, the weight is Lerp(1, 0.2, 0.5) = 0.6.
        return Mathf.Lerp(1f, score, Mathf.Clamp01(customer.predictability));
    }

    public static RecipeDefinition ToRecipeDefinition(RecipeSO recipe)
    {
        // The price is rounded to an integer, so 12.4 becomes 12. Negative ingredient cost becomes
        // 0, difficulty is clamped to 0..1, and patience is the cooking time but never under 10
        // seconds.
        RecipeDefinition result = new RecipeDefinition
        {
            id = recipe.StableId,
            displayName = recipe.recipeName,
            basePrice = Mathf.RoundToInt(recipe.standardPrice),
            ingredientCost = Mathf.Max(0, recipe.ingredientCost),
            difficulty = Mathf.Clamp01(recipe.difficulty),
            patienceSeconds = Mathf.Max(10f, recipe.cookingTime),
            cuisineTags = recipe.cuisineTags == null ? new List<string>() : new List<string>(recipe.cuisineTags)
        };
        for (int i = 0; i < recipe.kitchenObjectSOList.Count; i++)
        {
            KitchenObjectSO ingredient = recipe.kitchenObjectSOList[i];
            result.ingredients.Add(
                new IngredientRequirement
                {
                    ingredientId = ingredient != null ? (ingredient.name + i) : ("ingredient" + i),
                    requiredState = PreparationState.Cooked,
                    amount = 1
                });
        }

        return result;
    }

    public static string BuildPreferenceHint(CustomerArchetype customer)
    {
        // Only the first liked tag is shown, and "variety" is used when the customer has none.
        string liked = customer.likedTags.Count > 0 ? customer.likedTags[0] : "variety";
        return string.Format("likes {0} • budget {1}", liked, customer.budget);
    }

    public static string BuildFeedback(CustomerEvaluation evaluation, float remainingRatio)
    {
        string reason = evaluation.reasons.Count > 0 ? evaluation.reasons[0] : "Meal completed";
        // A remaining ratio of 0.2 adds "Slow service" and 0.8 adds "Fast service". Values from
        // 0.25 to 0.65 return the reason alone.
        if (remainingRatio < 0.25f) return reason + " • Slow service";
        if (remainingRatio > 0.65f) return reason + " • Fast service";
        return reason;
    }
}

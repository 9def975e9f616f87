/*
 * Keeps the player's menu in the saved profile in step with the recipe catalog. InitializeMenu
 * adds unlock and price/enabled state for each recipe. The toggle, price and unlock methods check
 * against that state and the balance limits, and each success goes through SaveMenuChanges, which
 * saves the profile and raises Changed. GetMenuEntries merges catalog recipes with the stored menu
 * state for display. Toggling and pricing return false for a recipe with no stored state, so
 * InitializeMenu has to run before them.
 */
using System;
using System.Collections.Generic;
using KitchenRivals.Simulation;
using KitchenRivals.Persistence;
using UnityEngine;

internal sealed class MenuService
{
    private readonly ProfilePersistenceService persistence;
    private RestaurantProfile profile => persistence.Profile;
    private GameContentCatalogSO contentCatalog => persistence.Catalog;
    private RecipeListSO recipeListSO => contentCatalog.recipes;

    public MenuService(ProfilePersistenceService persistence)
    {
        this.persistence = persistence;
    }

    /// <summary>
    /// Raised after each successful toggle, price change or unlock, once the profile has been
    /// saved.
    /// </summary>
    public event Action Changed;

    public List<DeliveryManager.MenuEntryPresentation> GetMenuEntries()
    {
        var entries = new List<DeliveryManager.MenuEntryPresentation>();
        if (recipeListSO == null || recipeListSO.recipeSOList == null) return entries;
        for (int i = 0; i < recipeListSO.recipeSOList.Count; i++)
        {
            var recipe = recipeListSO.recipeSOList[i];
            if (recipe == null) continue;
            var state = FindMenuState(recipe.StableId);
            // Unlock cost grows with catalog position: index 0 costs 75 and index 2 costs 75 +
            // 2*50 = 175. A recipe with no stored state shows its rounded standard price and is
            // reported disabled.
            entries.Add(new DeliveryManager.MenuEntryPresentation
            {
                recipe = recipe,
                recipeId = recipe.StableId,
                price = state != null ? state.price : Mathf.RoundToInt(recipe.standardPrice),
                ingredientCost = recipe.ingredientCost,
                unlockCost = 75 + i * 50,
                unlocked = profile.unlockedRecipeIds.Contains(recipe.StableId),
                enabled = state != null && state.enabled
            });
        }
        return entries;
    }

    public bool ToggleMenuItem(string recipeId)
    {
        var state = FindMenuState(recipeId);
        if (state == null || !profile.unlockedRecipeIds.Contains(recipeId)) return false;

        int activeItems = CountEnabledMenuItems();
        // At least one item always stays enabled and the count never exceeds the balance maximum.
        // Turning off the last enabled item, or enabling one past the cap, is refused without
        // saving.
        if (state.enabled && activeItems <= 1) return false;
        if (!state.enabled && activeItems >= contentCatalog.balance.maximumMenuItems) return false;
        state.enabled = !state.enabled;
        SaveMenuChanges();
        return true;
    }

    public bool AdjustMenuPrice(string recipeId, int delta)
    {
        var state = FindMenuState(recipeId);
        var recipe = FindRecipe(recipeId);
        if (state == null || recipe == null || !profile.unlockedRecipeIds.Contains(recipeId)) return false;

        // The floor is the ingredient cost but at least 1, and the ceiling is three times the
        // larger of the rounded standard price and the floor. Example: cost 4 and standard 10.4
        // give a floor of 4 and a ceiling of 30, so a price of 28 with delta +5 clamps to 30.
        int floor = Mathf.Max(1, recipe.ingredientCost);
        int ceiling = Mathf.Max(Mathf.RoundToInt(recipe.standardPrice), floor) * 3;
        state.price = Mathf.Clamp(state.price + delta, floor, ceiling);
        SaveMenuChanges();
        return true;
    }

    public bool UnlockRecipe(string recipeId)
    {
        // An already unlocked recipe counts as success and costs nothing.
        if (profile.unlockedRecipeIds.Contains(recipeId)) return true;
        // The cost comes from GetMenuEntries, so it matches the displayed cost. An id that is not
        // in the catalog finds no entry and the unlock fails.
        var entry = GetMenuEntries().Find(item => item.recipeId == recipeId);
        if (entry == null || profile.coins < entry.unlockCost) return false;

        profile.coins -= entry.unlockCost;
        profile.unlockedRecipeIds.Add(recipeId);
        SaveMenuChanges();
        return true;
    }

    public void InitializeMenu()
    {
        if (recipeListSO == null || recipeListSO.recipeSOList == null) return;
        bool modified = false;
        // The first N catalog positions, where N is the lesser of the menu cap and the list size,
        // are auto-unlocked and start enabled. Null slots still use up a position.
        int initiallyEnabled = Mathf.Min(contentCatalog.balance.maximumMenuItems, recipeListSO.recipeSOList.Count);
        for (int i = 0; i < recipeListSO.recipeSOList.Count; i++)
        {
            var recipe = recipeListSO.recipeSOList[i];
            if (recipe == null) continue;
            string recipeId = recipe.StableId;
            if (i < initiallyEnabled && !profile.unlockedRecipeIds.Contains(recipeId))
            {
                profile.unlockedRecipeIds.Add(recipeId);
                modified = true;
            }
            // Existing menu state is left alone, so saved prices and toggles survive; only missing
            // entries are added.
            if (FindMenuState(recipeId) == null)
            {
                profile.menu.Add(new MenuItemState
                {
                    recipeId = recipeId,
                    price = Mathf.RoundToInt(recipe.standardPrice),
                    enabled = i < initiallyEnabled
                });
                modified = true;
            }
        }
        // Saves directly without raising Changed.
        if (modified) persistence.Save();
    }

    public void SaveMenuChanges()
    {
        persistence.Save();
        Changed?.Invoke();
    }

    public MenuItemState FindMenuState(string recipeId) => profile.menu.Find(item => item != null && item.recipeId == recipeId);

    public RecipeSO FindRecipe(string recipeId) => recipeListSO.recipeSOList.Find(recipe => recipe != null && recipe.StableId == recipeId);

    public bool IsRecipeEnabled(string recipeId)
    {
        var state = FindMenuState(recipeId);
        return state != null && state.enabled && profile.unlockedRecipeIds.Contains(recipeId);
    }

    public int GetMenuPrice(RecipeSO recipe)
    {
        var state = FindMenuState(recipe.StableId);
        return state == null ? Mathf.RoundToInt(recipe.standardPrice) : state.price;
    }

    public int CountEnabledMenuItems()
    {
        int enabled = 0;
        foreach (var item in profile.menu)
        {
            // Counts only items whose recipe is also unlocked, the same test IsRecipeEnabled uses.
            if (item != null && item.enabled && profile.unlockedRecipeIds.Contains(item.recipeId)) enabled++;
        }
        return enabled;
    }
}

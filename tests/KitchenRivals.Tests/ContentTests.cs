using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ContentTests
{
    /// <summary>
    /// The shipped content passes the catalog's own validation, and every recipe can be cooked with
    /// the counters it ships: ingredients from the crates, cut on the cutting board or fried on the
    /// stove, put on a plate from the plates counter, giving a plate that matches the recipe.
    /// </summary>
    [Fact]
    public void CatalogIsValidAndEveryRecipeCanBeCooked()
    {
        StandIn.Reset();
        DefaultContent content = DefaultContent.Build();
        content.catalog.ValidateContent();

        List<ContainerCounter> crates = content.crates.ConvertAll(Object.Instantiate);
        CuttingCounter cutting = Object.Instantiate(content.cuttingCounter);
        StoveCounter stove = Object.Instantiate(content.stoveCounter);
        PlatesCounter plates = Object.Instantiate(content.platesCounter);
        ClearCounter table = Object.Instantiate(content.clearCounter);
        TrashCounter trash = Object.Instantiate(content.trashCounter);
        GameObject chef = new GameObject("Chef");
        chef.SetActive(false);
        Player player = chef.AddComponent<Player>();

        foreach (RecipeSO recipe in content.catalog.recipes.recipeSOList)
        {
            for (int i = 0; i < 50 && !player.HasKitchenObject(); i++)
            {
                StandIn.Frame(0.1f);
                plates.Interact(player);
            }
            table.Interact(player);
            foreach (KitchenObjectSO ingredient in recipe.kitchenObjectSOList)
            {
                Assert.True(Fetch(ingredient, crates, cutting, stove, trash, player), recipe.recipeName + ": no way to make " + ingredient.name);
                table.Interact(player);
            }
            table.Interact(player);
            Assert.True(player.GetKitchenObject().TryGetPlate(out PlateKitchenObject plate));
            Assert.True(OrderService.PlateMatchesRecipe(recipe, plate), recipe.recipeName);
            trash.Interact(player);
        }
    }

    // Tries each crate as it comes, then cut, then fried, until the chef holds the ingredient.
    private static bool Fetch(KitchenObjectSO wanted, List<ContainerCounter> crates, CuttingCounter cutting, StoveCounter stove, TrashCounter trash, Player player)
    {
        foreach (ContainerCounter crate in crates)
        {
            crate.Interact(player);
            KitchenObjectSO raw = player.GetKitchenObject().GetKitchenObjectSO();
            if (raw != wanted)
            {
                cutting.Interact(player);
                if (!player.HasKitchenObject())
                {
                    for (int i = 0; i < 10; i++) cutting.InteractAlternative(player);
                    cutting.Interact(player);
                }
                else
                {
                    stove.Interact(player);
                    for (int i = 0; i < 300 && !player.HasKitchenObject() && stove.GetKitchenObject().GetKitchenObjectSO() == raw; i++) StandIn.Frame(0.1f);
                    if (!player.HasKitchenObject()) stove.Interact(player);
                }
            }
            if (player.GetKitchenObject().GetKitchenObjectSO() == wanted) return true;
            trash.Interact(player);
        }
        return false;
    }
}

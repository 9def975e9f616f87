/*
 * Turns an ingredient into its cut form over several alternate interactions. Interact accepts only
 * items that match a recipe in cuttingRecipies and resets progress. It also lets the player take
 * the item back or move it onto a held plate. InteractAlternative advances progress and raises a
 * per-counter cut event, a static cut event and a normalized progress update. Once progress
 * reaches the recipe's maximum, it swaps the item for the recipe output.
 */
using System;
using UnityEngine;

public class CuttingCounter : BaseCounter, IHasProgress
{
    public event EventHandler<IHasProgress.OnProgressChangeEventArgs> OnProgressChange;
    public static event EventHandler OnAnyCut;
    public event EventHandler OnCutting;

    [SerializeField] private CuttingRecipeSO[] cuttingRecipies;

    /// <summary>
    /// Cut count for the item now on the counter. Set to 0 whenever an item is placed here.
    /// </summary>
    private int cuttingProgress;
    

    public override void Interact(Player player)
    {
        if (!HasKitchenObject())
        {
            if (player.HasKitchenObject())
            {
                if (HasRecipeWithInput(player.GetKitchenObject().GetKitchenObjectSO()))
                {
                    player.GetKitchenObject().SetKitchenObjectParent(this);
                    // Reset before the progress event so the bar starts empty for the new item.
                    cuttingProgress = 0;

                    CuttingRecipeSO cuttingRecipeSO = GetCuttingRecipeSOWithInput(GetKitchenObject().GetKitchenObjectSO());
                    // Progress is sent as a 0..1 fraction. The float cast avoids integer division,
                    // which would give 0 for every partial value.
                    OnProgressChange?.Invoke(this, new IHasProgress.OnProgressChangeEventArgs
                    {
                        progressNormalized = (float)cuttingProgress / cuttingRecipeSO.cuttingProgressMax
                    });
                }
            }
        }
        else
        {
            if (!player.HasKitchenObject())
            {
                GetKitchenObject().SetKitchenObjectParent(player);
            }
            else
            {
                // Unlike ClearCounter, there is no branch where a plate on this counter takes the
                // player's item.
                if (player.GetKitchenObject().TryGetPlate(out PlateKitchenObject plate))
                {
                    if (plate.TryAddIngredient(GetKitchenObject().GetKitchenObjectSO()))
                    {
                        GetKitchenObject().DestroySelf();
                    }
                }
            }
        }
    }

    private KitchenObjectSO GetOutputFromInput(KitchenObjectSO inputKitchenObjectSO)
    {
        CuttingRecipeSO cuttingRecipeSO = GetCuttingRecipeSOWithInput(inputKitchenObjectSO);
        if (cuttingRecipeSO != null)
        {
            return cuttingRecipeSO.output;
        }
        else
        {
            return null;
        }
    }

    private bool HasRecipeWithInput(KitchenObjectSO inputKitchenObjectSO)
    {
        if (GetCuttingRecipeSOWithInput(inputKitchenObjectSO) != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Linear search by reference. Returns the first matching recipe, or null when none matches.
    /// </summary>
    private CuttingRecipeSO GetCuttingRecipeSOWithInput(KitchenObjectSO inputKitchenObjectSO)
    {
        foreach (CuttingRecipeSO cuttingRecipeSO in cuttingRecipies)
        {
            if (cuttingRecipeSO.input == inputKitchenObjectSO)
            {
                return cuttingRecipeSO;
            }
        }
        return null;
    }

    public override void InteractAlternative(Player player)
    {
        // Items without a matching recipe are ignored. If the output has no recipe of its own,
        // further cuts on it do nothing.
        if (HasKitchenObject() && HasRecipeWithInput(GetKitchenObject().GetKitchenObjectSO())) 
        {
            cuttingProgress++;
            OnCutting?.Invoke(this, EventArgs.Empty);
            OnAnyCut?.Invoke(this, EventArgs.Empty);
            CuttingRecipeSO cuttingRecipeSO = GetCuttingRecipeSOWithInput(GetKitchenObject().GetKitchenObjectSO());
            OnProgressChange?.Invoke(this, new IHasProgress.OnProgressChangeEventArgs
            {
                progressNormalized = (float)cuttingProgress / cuttingRecipeSO.cuttingProgressMax
            });

            // Example with cuttingProgressMax 3: the cuts report 1/3, 2/3, then 3/3, and the third
            // cut replaces the item with the output.
            if (cuttingProgress >= cuttingRecipeSO.cuttingProgressMax)
            {
                // Looked up before DestroySelf, while GetKitchenObject still returns the input.
                KitchenObjectSO outputKitchenObjectSO = GetOutputFromInput(GetKitchenObject().GetKitchenObjectSO());
                GetKitchenObject().DestroySelf();
                KitchenObject.SpawnKitchenObject(outputKitchenObjectSO, this);
            }
        }
    }
}

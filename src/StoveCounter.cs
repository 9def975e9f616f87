/*
 * Runs a stove that turns a placed ingredient into its fried output and then into its burned
 * output over time. Interact handles placing a cookable ingredient, taking the item back by hand,
 * or moving it onto a carried plate, and HandleFrying advances the timers each frame. Every state
 * change raises the fry-state event. Progress events report the share of the current timer used.
 */
using System;
using UnityEngine;

public class StoveCounter : BaseCounter, IHasProgress
{

    /// <summary>
    /// Raised on each fry-state change; the stove sound listens to this event.
    /// </summary>
    public event EventHandler<OnCurrentFryingStateChangeArgs> OnCurrentFryingStateChange;
    public event EventHandler<IHasProgress.OnProgressChangeEventArgs> OnProgressChange;
    public class OnCurrentFryingStateChangeArgs: EventArgs
    {
        public FryState fryState; 
    }
    

    /// <summary>
    /// Frying recipes are matched by input, and the first match in array order wins.
    /// </summary>
    [SerializeField] private StoveRecipeSO[] stoveRecipeSOArray;
    /// <summary>
    /// Burning recipes are looked up by the fried output once frying finishes.
    /// </summary>
    [SerializeField] private StoveBurningRecipeSO[] burnedStoveRecipeSOArray;
        

    public enum FryState
    {
        Idle,
        Frying,
        Fried,
        Burned
    }
    /// <summary>
    /// Only Frying and Fried advance timers in HandleFrying; Idle and Burned do nothing.
    /// </summary>
    private FryState currentfryingState;
    private float fryingTime;
    private float burningTime;
    private StoveRecipeSO stoveRecipeSO;
    private StoveBurningRecipeSO stoveBurningRecipeSO;

    private void Start()
    {
        currentfryingState = FryState.Idle;
    }
    private void Update()
    {
        HandleFrying();
    }



    public override void Interact(Player player)
    {

        if (!HasKitchenObject())
        {
            // Only ingredients with a frying recipe can be placed; anything else stays with the
            // player.
            if (player.HasKitchenObject() && HasRecipeWithInput(player.GetKitchenObject().GetKitchenObjectSO()))
            {
                player.GetKitchenObject().SetKitchenObjectParent(this);

                // The recipe is looked up after the move, from the object now on the counter.
                stoveRecipeSO = GetStoveRecipeSOWithInput(GetKitchenObject().GetKitchenObjectSO());
                currentfryingState = FryState.Frying;
                // The timer restarts at zero, so the first progress event reports 0.
                fryingTime = 0f;

                OnCurrentFryingStateChange?.Invoke(this, new OnCurrentFryingStateChangeArgs
                {
                    fryState = currentfryingState
                });

                OnProgressChange?.Invoke(this, new IHasProgress.OnProgressChangeEventArgs 
                {progressNormalized = fryingTime / stoveRecipeSO.fryingTimerMax});
            }
        }
        else
        {
            if (!player.HasKitchenObject())
            {
                // Taking the item by hand resets the state to Idle and the progress to 0, whatever
                // its cooking stage.
                GetKitchenObject().SetKitchenObjectParent(player);
                currentfryingState = FryState.Idle;

                OnCurrentFryingStateChange?.Invoke(this, new OnCurrentFryingStateChangeArgs
                {
                    fryState = currentfryingState
                });

                OnProgressChange?.Invoke(this, new IHasProgress.OnProgressChangeEventArgs { progressNormalized = 0 });
            }
            else
            {
                // With a plate in hand, the item moves only if the plate accepts the ingredient;
                // otherwise nothing changes.
                if (player.GetKitchenObject().TryGetPlate(out PlateKitchenObject plateKitchenObject))
                {
                    if (plateKitchenObject.TryAddIngredient(GetKitchenObject().GetKitchenObjectSO()))
                    {
                        GetKitchenObject().DestroySelf();
                        currentfryingState = FryState.Idle;

                        OnCurrentFryingStateChange?.Invoke(this, new OnCurrentFryingStateChangeArgs
                        {
                            fryState = currentfryingState
                        });
                        OnProgressChange?.Invoke(this, new IHasProgress.OnProgressChangeEventArgs { progressNormalized = 0 });
                    }
                }

            }
        }
    }


    private KitchenObjectSO GetOutputFromInput(KitchenObjectSO inputKitchenObjectSO)
    {
        StoveRecipeSO stoveRecipeSO = GetStoveRecipeSOWithInput(inputKitchenObjectSO);

        if (stoveRecipeSO != null)
        {
            return stoveRecipeSO.output;
        }
        else
        {
            return null;
        }
    }

    private bool HasRecipeWithInput(KitchenObjectSO inputKitchenObjectSO)
    {
        StoveRecipeSO stoveRecipeSO = GetStoveRecipeSOWithInput(inputKitchenObjectSO);
        if (stoveRecipeSO != null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }



    private StoveRecipeSO GetStoveRecipeSOWithInput(KitchenObjectSO inputKitchenObjectSO)
    {
        // Scans the array in order and returns null when no recipe takes this input.
        foreach (StoveRecipeSO stoveRecipeSO in stoveRecipeSOArray)
        {
            if (stoveRecipeSO.input == inputKitchenObjectSO)
            {
                return stoveRecipeSO;
            }
        }

        return null;
    }

    private StoveBurningRecipeSO GetStoveBurningRecipeSOWithInput(KitchenObjectSO inputKitchenObjectSO)
    {
        foreach (StoveBurningRecipeSO burningStoveRecipeSO in burnedStoveRecipeSOArray)
        {
            if (burningStoveRecipeSO.input == inputKitchenObjectSO)
            {
                return burningStoveRecipeSO;
            }
        }

        return null;
    }



    private void HandleFrying()
    {
        // Nothing advances while the counter is empty.
        if (HasKitchenObject())
        {

            switch (currentfryingState)
            {
                case FryState.Idle:
                    break;
                case FryState.Frying:
                    fryingTime += Time.deltaTime;

                    // Progress is elapsed time over the maximum, so 2.5 of 5 seconds reports 0.5.
                    OnProgressChange?.Invoke(this, new IHasProgress.OnProgressChangeEventArgs
                    { progressNormalized = fryingTime / stoveRecipeSO.fryingTimerMax });



                    // The check is strictly greater than, so the output spawns on the first frame
                    // after the timer passes its maximum.
                    if (fryingTime > stoveRecipeSO.fryingTimerMax)
                    {
                        // The ingredient is replaced by the recipe output in place on this
                        // counter.
                        GetKitchenObject().DestroySelf();

                        KitchenObject.SpawnKitchenObject(stoveRecipeSO.output, this);

                        currentfryingState = FryState.Fried;
                        burningTime = 0f;

                        OnCurrentFryingStateChange?.Invoke(this, new OnCurrentFryingStateChangeArgs
                        {
                            fryState = currentfryingState
                        });

                        // The burning recipe is found from the fried output now on the counter,
                        // after the spawn above.
                        stoveBurningRecipeSO = GetStoveBurningRecipeSOWithInput(GetKitchenObject().GetKitchenObjectSO());
                    }

                    break;

                case FryState.Fried:
                    burningTime += Time.deltaTime;

                    OnProgressChange?.Invoke(this, new IHasProgress.OnProgressChangeEventArgs
                    { progressNormalized = burningTime / stoveBurningRecipeSO.burningTimerMax });

                    // Once burning time passes its maximum, the fried item is swapped for the
                    // burned output, and the stove returns to Idle with progress 0.
                    if (burningTime > stoveBurningRecipeSO.burningTimerMax)
                    {
                        GetKitchenObject().DestroySelf();

                        KitchenObject.SpawnKitchenObject(stoveBurningRecipeSO.output, this);

                        currentfryingState = FryState.Burned;

                        currentfryingState = FryState.Idle;

                        OnCurrentFryingStateChange?.Invoke(this, new OnCurrentFryingStateChangeArgs
                        {
                            fryState = currentfryingState
                        });

                        OnProgressChange?.Invoke(this, new IHasProgress.OnProgressChangeEventArgs { progressNormalized = 0 });
                    }
                    break;

                case FryState.Burned:
                    break;
            }
        }
    }

}

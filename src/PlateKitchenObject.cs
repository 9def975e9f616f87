/*
 * Collects the distinct ingredients placed on a plate, accepting only those in an inspector-set
 * allowed list, and raises OnIngredientAdded for each accepted one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlateKitchenObject : KitchenObject
{
    public event EventHandler<OnIngredientAddedEventArgs> OnIngredientAdded;
    public class OnIngredientAddedEventArgs : EventArgs
        { public KitchenObjectSO kitchenObjectSO; }

    [SerializeField] private List<KitchenObjectSO> validKitchenSOsList;
    private List<KitchenObjectSO> kitchenObjectSOs;
    private void Awake()
    {
        kitchenObjectSOs = new List<KitchenObjectSO>();
    }

    /// <summary>
    /// Returns false, without raising the event, for an ingredient outside the allowed list or one
    /// already on the plate; the list is created in Awake, so Awake must run first.
    /// </summary>
    public bool TryAddIngredient(KitchenObjectSO kitchenObjectSO) 
    {
        if (!validKitchenSOsList.Contains(kitchenObjectSO)) 
        {
            return false;
        }

        if (kitchenObjectSOs.Contains(kitchenObjectSO)) 
        { 
            return false;
        }

        kitchenObjectSOs.Add(kitchenObjectSO);
        OnIngredientAdded?.Invoke(this, new OnIngredientAddedEventArgs
        {
            kitchenObjectSO = kitchenObjectSO
        });
        return true;
    }

    /// <summary>
    /// Hands out the plate's own list, not a copy.
    /// </summary>
    public List<KitchenObjectSO> GetKitchenObjectSOsList()
    {
        return kitchenObjectSOs;
    }

}

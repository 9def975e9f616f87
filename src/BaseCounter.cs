/*
 * Base class for counters that hold at most one kitchen object at a spawn point. Subclasses
 * override Interact and InteractAlternative, which do nothing here. Placing a non-null object
 * raises a static event shared by every counter type.
 */
using System;
using UnityEngine;

public class BaseCounter : MonoBehaviour, IKitchenObjectParent
{
    public static event EventHandler OnAnyObjectPlacedHere;

    [SerializeField] private EquipmentDefinitionSO equipmentDefinition;
    /// <summary>
    /// Point where a held object is placed. GetKitchenObjectFollowTransform returns it.
    /// </summary>
    [SerializeField] private Transform spownIngIngredientsPoint;
    private KitchenObject kitchenObject;

    public EquipmentDefinitionSO EquipmentDefinition => equipmentDefinition;

    public virtual void Interact(Player player)
    {
    }

    public virtual void InteractAlternative(Player player)
    {
    }

    public Transform GetKitchenObjectFollowTransform()
    {
        return spownIngIngredientsPoint;
    }

    public void SetKitchenObject(KitchenObject kitchenObject)
    {
        this.kitchenObject = kitchenObject;

        if (kitchenObject != null)
        {
            // The event is static, so listeners hear placements on any counter. Clearing the slot
            // or setting null raises nothing.
            OnAnyObjectPlacedHere?.Invoke(this, EventArgs.Empty);
        }
    }

    public KitchenObject GetKitchenObject()
    {
        return kitchenObject;
    }

    public void ClearKitchenObject()
    {
        kitchenObject = null;
    }

    public bool HasKitchenObject()
    {
        return kitchenObject != null;
    }
}

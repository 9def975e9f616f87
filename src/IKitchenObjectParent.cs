using UnityEngine;

/// <summary>Anything that holds at most one KitchenObject: a counter or the player.</summary>
public interface IKitchenObjectParent
{
    /// <summary>The anchor a held object is parented to.</summary>
    Transform GetKitchenObjectFollowTransform();

    void SetKitchenObject(KitchenObject kitchenObject);

    void ClearKitchenObject();

    bool HasKitchenObject();
}

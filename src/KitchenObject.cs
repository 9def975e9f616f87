using UnityEngine;

/// <summary>
/// Base MonoBehaviour for any physical food item placed in the kitchen world.
/// Owns a reference to its ScriptableObject definition and tracks its current parent.
/// </summary>
public class KitchenObject : MonoBehaviour {

    [SerializeField] private KitchenObjectSO kitchenObjectSO;
    private IKitchenObjectParent kitchenObjectParent;

    public KitchenObjectSO GetKitchenObjectSO() {
        return kitchenObjectSO;
    }

    /// <summary>
    /// Transfers ownership of this item to a new parent, placing it on the new parent's follow transform.
    /// Logs a message if the new parent already holds an item.
    /// </summary>
    public void SetKitchenObjectParent(IKitchenObjectParent kitchenObjectParent) {
        // The previous parent is cleared first so the item is never held by two parents at once.
        if (this.kitchenObjectParent != null) {
            this.kitchenObjectParent.ClearKitchenObject();
        }

        this.kitchenObjectParent = kitchenObjectParent;

        // The new parent is expected to be empty; if it is not, its item is overwritten on the
        // next call with only a log entry.
        if (kitchenObjectParent.HasKitchenObject()) {
            Debug.Log("This should never hapend!!!!");
        }
  
        kitchenObjectParent.SetKitchenObject(this);

        // Reparenting to the follow transform and zeroing local position snaps the item onto that
        // anchor.
        transform.parent = kitchenObjectParent.GetKitchenObjectFollowTransform();
        transform.localPosition = Vector3.zero;
    }

    public IKitchenObjectParent GetKitchenObjectParent() {
        return kitchenObjectParent;
    }

    /// <summary>
    /// Removes this item from its parent and destroys the GameObject.
    /// </summary>
    public void DestroySelf() {
        // Requires a parent; an item that was never assigned one throws here.
        kitchenObjectParent.ClearKitchenObject();
        Destroy(gameObject);
    }

    /// <summary>
    /// Instantiates a prefab for the given definition and assigns it to the supplied parent.
    /// Returns the new KitchenObject so callers can react without requiring a GetComponent call.
    /// </summary>
    public static KitchenObject SpawnKitchenObject(KitchenObjectSO kitchenObjectSO, IKitchenObjectParent kitchenObjectParent) {
        // The prefab must carry a KitchenObject component, or the call that follows fails on null.
        KitchenObject kitchenObject = Instantiate(kitchenObjectSO.prefab).GetComponent<KitchenObject>();
        kitchenObject.SetKitchenObjectParent(kitchenObjectParent);
        return kitchenObject;
    }

    /// <summary>
    /// Convenience cast — returns true if this item is a PlateKitchenObject, otherwise false.
    /// </summary>
    public bool TryGetPlate(out PlateKitchenObject plateKitchenObject) {
        if (this is PlateKitchenObject) {
            plateKitchenObject = this as PlateKitchenObject;
            return true;
        } else {
            plateKitchenObject = null;
            return false;
        }
    }
}

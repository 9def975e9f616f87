using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Carries a serialized equipment identifier and requests purchase from scene-owned arrangement.
/// </summary>
public sealed class LayoutCatalogButton : MonoBehaviour
{
    [SerializeField] private string equipmentId;
    [SerializeField] private Button button;
    [SerializeField] private TextMeshProUGUI label;
    private Action<string> purchase;

    /// <summary>Stable equipment identifier rendered from serialized scene markup.</summary>
    public string EquipmentId => equipmentId;
    /// <summary>True when both equipment identity and visual references are present.</summary>
    public bool IsConfigured =>
        !string.IsNullOrEmpty(equipmentId) && button != null && label != null;

    /// <summary>Supplies the sole catalog definition and automation-stable delegate.</summary>
    public void Bind(RestaurantLayoutManager.EquipmentView item, Action<string> onPurchase)
    {
        // Unbinding first keeps repeated Bind calls from stacking click listeners.
        Unbind();
        purchase = onPurchase;
        // A null item or a price of 0 leaves the button non-interactable. Price 0 is shown as
        // REQUIRED.
        button.interactable = item != null && item.purchasePrice > 0;
        if (item == null)
        {
            label.text = equipmentId + "\nUnavailable";
            Debug.LogError("No Layout Mode catalog definition for " + equipmentId, this);
            return;
        }
        label.text = item.displayName + (item.purchasePrice == 0 ? "\n<size=70%>REQUIRED</size>" :
            "\n<size=70%>" + item.purchasePrice + " COINS</size>");
        // The listener is added only when a definition exists; with a null item the delegate is
        // stored but never reached.
        button.onClick.AddListener(Purchase);
    }

    /// <summary>Removes the callback before the row is hidden or reused.</summary>
    public void Unbind()
    {
        if (button != null) button.onClick.RemoveListener(Purchase);
        purchase = null;
    }

    /// <summary>
    /// Passes the serialized equipmentId, not any id from the bound item.
    /// </summary>
    private void Purchase() => purchase?.Invoke(equipmentId);
}

/*
 * Renders the delivery manager's current city trend into one text label each time Refresh is
 * called.
 */
using KitchenRivals.UI;
using TMPro;
using UnityEngine;

public sealed class CityTrendView : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI trendText;

    public void Refresh()
    {
        if (trendText == null || DeliveryManager.Instance == null || DeliveryManager.Instance.CurrentTrend == null) return;
        var trend = DeliveryManager.Instance.CurrentTrend;
        // Converts the multiplier to a signed percent: 1.15 gives 15 and 0.9 gives -10.
        int bonus = Mathf.RoundToInt((trend.demandMultiplier - 1f) * 100f);
        trendText.text = HudTextFormatter.FormatTrend(trend.displayName, bonus);
    }
}

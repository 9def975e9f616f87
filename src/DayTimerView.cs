/*
 * Writes the day label, the remaining service time and a fill bar each time Tick is called.
 * Outside service, it shows the previous day as done.
 */
using KitchenRivals.Simulation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class DayTimerView : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI dayTimerText;
    [SerializeField] private Image dayTimerFill;

    public void Tick()
    {
        if (dayTimerText == null || DeliveryManager.Instance == null) return;
        // Rounds up so the label reads 00:00 only at zero: 125.2 seconds gives 126, shown as
        // 02:06.
        var seconds = Mathf.CeilToInt(DeliveryManager.Instance.RemainingServiceSeconds);
        var day = DeliveryManager.Instance.Profile != null ? DeliveryManager.Instance.Profile.currentDay : 1;
        var inService = DeliveryManager.Instance.DayPhase == BusinessDayPhase.Service;
        dayTimerText.text = inService ? string.Format("DAY {0}\n{1:00}:{2:00}", day, seconds / 60, seconds % 60) : string.Format("DAY {0}\nDONE", Mathf.Max(1, day - 1));
        // The fill is the share of service time left, so 30 of 120 seconds gives 0.25; outside
        // service the bar is empty.
        if (dayTimerFill != null) dayTimerFill.fillAmount = inService ? Mathf.Clamp01(DeliveryManager.Instance.RemainingServiceSeconds / DeliveryManager.Instance.ServiceDurationSeconds) : 0f;
    }
}

/*
 * Builds and shows the end-of-day results panel from a day ledger and a restaurant profile, with a
 * button that runs the action given to Initialize. Tick polls the delivery manager each frame and
 * shows the panel during the Results phase while no gameplay modal is open. The text is built once
 * per day; Clear hides the panel and allows the next build.
 */
using KitchenRivals.Simulation;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public sealed class DayResultsView : MonoBehaviour
{
    [SerializeField] private GameObject resultsPanel;
    [SerializeField] private TextMeshProUGUI resultsText;
    [SerializeField] private Button nextDayButton;
    private bool resultsPopulated;
    private UnityAction continueAction;

    public void Initialize(UnityAction action)
    {
        continueAction = action;
        // The action is kept in a field so that OnDestroy can remove this exact listener.
        nextDayButton.onClick.AddListener(continueAction);
        Clear();
    }

    public void Clear()
    {
        resultsPanel.SetActive(false);
        resultsPopulated = false;
    }

    public void Tick()
    {
        if (DeliveryManager.Instance.DayPhase == BusinessDayPhase.Results && !GameplayModalPause.IsModalOpen)
            Show(DeliveryManager.Instance.DailyLedger, DeliveryManager.Instance.Profile);
    }

    private void OnDestroy()
    {
        if (nextDayButton != null && continueAction != null) nextDayButton.onClick.RemoveListener(continueAction);
    }

    public void Show(DayLedger ledger, RestaurantProfile profile)
    {
        if (resultsPanel == null || resultsText == null || ledger == null || profile == null) return;
        // Show runs every frame through Tick, so this flag keeps the text from being rebuilt on
        // each call.
        if (!resultsPopulated)
        {
            // Labels the previous day, floored at 1: currentDay 4 reads DAY 3, and currentDay 1
            // reads DAY 1.
            var day = Mathf.Max(1, profile.currentDay - 1);
            // Missed / wrong adds expired and incorrect orders, so 2 expired and 1 incorrect show
            // 3. The rank line gets a banner only at rank 1.
            resultsText.text = string.Format("DAY {0} RESULTS\n\n", day) +
                string.Format("Orders served     {0}\n", ledger.correctOrders) +
                string.Format("Missed / wrong    {0}\n", ledger.expiredOrders + ledger.incorrectOrders) +
                string.Format("Revenue           {0}\n", ledger.grossRevenue) +
                string.Format("Costs             {0}\n", ledger.TotalCosts) +
                string.Format("  Staff wages     {0}\n", ledger.wages) +
                string.Format("Net profit        {0}\n\n", ledger.NetProfit) +
                string.Format("Coins             {0}\n", profile.coins) +
                string.Format("Culinary prestige {0:0.00}\n", profile.culinaryPrestige) +
                string.Format("Citizen appeal    {0:0.00}\n", profile.citizenPreference) +
                string.Format("Neighborhood rank  #{0}", profile.neighborhoodRank) +
                (profile.neighborhoodRank == 1 ? "\n\nYOU ARE THE #1 RESTAURANT!" : "");

            if (nextDayButton != null)
            {
                TextMeshProUGUI buttonText = nextDayButton.GetComponentInChildren<TextMeshProUGUI>(true);
                if (buttonText != null) buttonText.text = "RETURN TO CITY";
            }
            resultsPopulated = true;
        }

        // The panel is activated and raised on every call, even after its text is built.
        resultsPanel.SetActive(true);
        resultsPanel.transform.SetAsLastSibling();
    }
}

/*
 * Connects the delivery manager's events to the gameplay views: order tickets, daily stats, day
 * timer, city trend, feedback popup and day results. Start checks every view reference, subscribes
 * to the manager and syncs once by running the day-start handler. Update ticks the timer, feedback
 * and results views each frame. The results button returns to the city scene only during the
 * Results phase.
 */
using System;
using KitchenRivals.Simulation;
using UnityEngine;

public class DeliveryManagerVisual : MonoBehaviour
{
    [SerializeField] private OrderTicketsView orders;
    [SerializeField] private DailyStatsView stats;
    [SerializeField] private DayTimerView timer;
    [SerializeField] private CityTrendView trend;
    [SerializeField] private CustomerFeedbackView feedback;
    [SerializeField] private DayResultsView results;
    [SerializeField] private KitchenRatTutorial tutorial;
    private DeliveryManager manager;
    private void Start()
    {
        if (orders == null || stats == null || timer == null || trend == null || feedback == null || results == null || tutorial == null)
        {
            Debug.LogError("DeliveryManagerVisual requires serialized gameplay views. Run Kitchen Rivals/Gameplay UI/Extract Serialized Views.", this);
            // Disabling the component stops Update. The manager also stays null, so OnDestroy
            // skips unsubscribing.
            enabled = false;
            return;
        }
        manager = DeliveryManager.Instance;
        // The ticket view is initialized before any refresh below reaches it.
        orders.Initialize();
        results.Initialize(OpenProgression);
        manager.OnRecipeRequested += RecipeChanged;
        manager.OnRecipeDelivered += RecipeChanged;
        manager.OnRecipeSuccess += RecipeSuccess;
        manager.OnRecipeFailed += RecipeFailed;
        manager.OnRecipeExpired += RecipeExpired;
        manager.OnDayCompleted += DayCompleted;
        manager.OnDayStarted += DayStarted;
        // Runs the day-start reset once here so the views match the current day without waiting
        // for the next event.
        DayStarted(this, EventArgs.Empty);
    }

    private void Update()
    {
        if (manager == null) return;
        timer.Tick();
        feedback.Tick();
        results.Tick();
    }

    private void RecipeChanged(object sender, EventArgs e) { orders.Refresh(); }
    private void RecipeSuccess(object sender, DeliveryManager.OnRecipeDeliverEventArgs e)
    {
        stats.Success(e);
        feedback.Show(e.isLiked ? "HAPPY CUSTOMER" : "MIXED REVIEW", e.customerName + ": " + e.feedback,
            e.isLiked ? new Color(.063f, .725f, .506f) : new Color(.961f, .620f, .071f));
    }
    private void RecipeFailed(object sender, DeliveryManager.OnRecipeDeliverEventArgs e)
    {
        stats.Failure();
        feedback.Show("WRONG ORDER", "No waiting customer wanted that plate.", new Color(.937f, .267f, .267f));
    }
    private void RecipeExpired(object sender, DeliveryManager.OnRecipeDeliverEventArgs e)
    {
        stats.Failure(); feedback.Show("CUSTOMER LEFT", e.customerName + ": " + e.feedback, new Color(.937f,.267f,.267f)); orders.Refresh();
    }
    private void DayCompleted(object sender, DeliveryManager.OnDayCompletedEventArgs e) { feedback.Hide(); results.Show(e.ledger, e.profile); }
    /// <summary>
    /// Hides the results panel and rebuilds the ticket list from empty before the new day is shown.
    /// </summary>
    private void DayStarted(object sender, EventArgs e) { results.Clear(); feedback.Hide(); trend.Refresh(); orders.Clear(); stats.Clear(); orders.Refresh(); }
    /// <summary>
    /// Ignored outside the Results phase, so a click during service does not leave the kitchen
    /// scene.
    /// </summary>
    private void OpenProgression() { if (manager != null && manager.DayPhase == BusinessDayPhase.Results) SceneLoader.LoadScene("CityScene"); }
    private void OnDestroy()
    {
        if (manager == null) return;
        // Unsubscribes every handler added in Start so the manager's events stop calling into this
        // destroyed view.
        manager.OnRecipeRequested -= RecipeChanged; manager.OnRecipeDelivered -= RecipeChanged; manager.OnRecipeSuccess -= RecipeSuccess; manager.OnRecipeFailed -= RecipeFailed; manager.OnRecipeExpired -= RecipeExpired; manager.OnDayCompleted -= DayCompleted; manager.OnDayStarted -= DayStarted;
    }
}

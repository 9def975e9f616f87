/*
 * Tallies one day's reward total, likes and dislikes, and rewrites all three labels after every
 * change; Clear resets the tallies at day start.
 */
using TMPro;
using UnityEngine;

public sealed class DailyStatsView : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI dailyRewardAmountText, dailyLikesText, dailyDislikesText;
    private float dailyRewardAmount;
    private int dailyLikesAmount, dailyDislikesAmount;

    public void Clear()
    {
        dailyRewardAmount = 0f; dailyLikesAmount = 0; dailyDislikesAmount = 0;
        UpdateStatsText();
    }

    public void Success(DeliveryManager.OnRecipeDeliverEventArgs e)
    {
        dailyRewardAmount += e.rewardAmount;
        // A successful delivery still counts as a dislike when the customer did not like it.
        if (e.isLiked) dailyLikesAmount++; else dailyDislikesAmount++;
        UpdateStatsText();
    }

    /// <summary>
    /// Any failure counts as a dislike and adds no reward.
    /// </summary>
    public void Failure() { dailyDislikesAmount++; UpdateStatsText(); }

    private void UpdateStatsText()
    {
        dailyRewardAmountText.text = dailyRewardAmount.ToString("0.00");
        dailyLikesText.text = dailyLikesAmount.ToString();
        dailyDislikesText.text = dailyDislikesAmount.ToString();
    }
}

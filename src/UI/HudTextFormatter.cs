namespace KitchenRivals.UI
{
    /// <summary>Text for the service HUD: order tickets and the day's trend.</summary>
    public static class HudTextFormatter
    {
        /// <summary>Example: ("Burger", 12, "Ana") gives "Burger  $12\nfor Ana".</summary>
        public static string FormatOrder(string recipeName, int menuPrice, string customerName)
        {
            string text = recipeName + "  $" + menuPrice;
            return string.IsNullOrWhiteSpace(customerName) ? text : text + "\nfor " + customerName;
        }

        /// <summary>Example: ("Spicy Week", 25) gives "TREND: Spicy Week +25%"; -10 gives "-10%".</summary>
        public static string FormatTrend(string trendName, int bonusPercent) =>
            "TREND: " + trendName + " " + (bonusPercent >= 0 ? "+" : "") + bonusPercent + "%";
    }
}

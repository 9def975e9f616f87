namespace KitchenRivals.UI
{
    /// <summary>Which of the two singleplayer moments the city scene is in: the map, or one restaurant.</summary>
    public enum CitySceneMode
    {
        /// <summary>The map; the default and the value every reset returns to.</summary>
        City = 0,
        Restaurant = 1,
    }
}

namespace KitchenRivals.UI
{
    /// <summary>The city camera's two views. The map comes first, so it is the value before any switch.</summary>
    public enum CityCameraPerspective
    {
        ZoomOutMap = 0,
        ZoomInRestaurant = 1,
    }
}

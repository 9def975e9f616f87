namespace KitchenRivals.UI
{
    /// <summary>The pure state behind CitySceneContext: the current mode and the one before it.</summary>
    public sealed class CitySceneState
    {
        public CitySceneMode Current { get; private set; } = CitySceneMode.City;

        public CitySceneMode Previous { get; private set; } = CitySceneMode.City;

        public bool IsCity => Current == CitySceneMode.City;

        public bool IsRestaurant => Current == CitySceneMode.Restaurant;

        /// <summary>Moves to the mode; a call that would not change it returns false and changes nothing.</summary>
        public bool TrySet(CitySceneMode mode)
        {
            if (mode == Current) return false;
            Previous = Current;
            Current = mode;
            return true;
        }

        public void Reset()
        {
            Current = CitySceneMode.City;
            Previous = CitySceneMode.City;
        }
    }
}

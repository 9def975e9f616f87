using KitchenRivals.Simulation;

namespace KitchenRivals.Persistence
{
    /// <summary>Where the restaurant profile is kept between sessions.</summary>
    public interface IProfileRepository
    {
        /// <summary>The saved profile, or a new one (not written) when there is no usable save.</summary>
        RestaurantProfile LoadOrCreate();

        /// <summary>Writes the profile and raises ProfileService.Saved.</summary>
        void Save(RestaurantProfile profile);

        /// <summary>The profile as the save stores it.</summary>
        string ExportJson(RestaurantProfile profile);
    }
}

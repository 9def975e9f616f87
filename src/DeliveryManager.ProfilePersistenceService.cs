/*
 * Holds the loaded restaurant profile and the content catalog that the other services read, and
 * writes the profile through the repository. On construction it refreshes the selected location's
 * perk snapshot when the snapshot is missing, belongs to another location, or has an older
 * definition revision, and it saves at once.
 */
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;

internal sealed class ProfilePersistenceService
{
    public RestaurantProfile Profile { get; }
    public GameContentCatalogSO Catalog { get; }
    private readonly IProfileRepository repository;

    public ProfilePersistenceService(GameContentCatalogSO catalog, IProfileRepository repository, RestaurantProfile profile = null)
    {
        Catalog = catalog;
        this.repository = repository;
        // A supplied profile is used as it is and skips the repository load.
        Profile = profile ?? repository.LoadOrCreate();
        if (!string.IsNullOrEmpty(Profile.selectedLocationId))
        {
            EstablishmentLocationSO location = catalog != null
                ? catalog.locations?.Find(item => item != null && item.id == Profile.selectedLocationId)
                : null;
            if (location != null && (Profile.locationPerks == null ||
                Profile.locationPerks.locationId != Profile.selectedLocationId ||
                Profile.locationPerks.definitionRevision != location.definitionRevision))
            {
                Profile.locationPerks = location.CreatePerksSnapshot();
                Save();
            }
        }
    }

    public void Save() => repository.Save(Profile);

    public void DisableTutorial()
    {
        Profile.settings ??= new GameSettingsState();
        Profile.settings.tutorialEnabled = false;
        Save();
    }
}

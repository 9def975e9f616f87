using System;
using System.Collections.Generic;

namespace KitchenRivals.Simulation
{
    /// <summary>
    /// The saved restaurant: everything that survives between sessions. GameBalanceSO.CreateProfile
    /// sets only the starting coins, so every other default is given here.
    /// </summary>
    [Serializable]
    public class RestaurantProfile
    {
        private const string DefaultName = "My Restaurant";

        public int coins;
        // Day counting starts at 1; each finished day moves it on by one.
        public int currentDay = 1;
        // An unowned profile reports Rank #10 (CityManager's top bar tooltip); 1 wins the neighbourhood.
        public int neighborhoodRank = 10;
        public float culinaryPrestige;
        public float citizenPreference;
        public int michelinStars;

        // Empty means no property is owned.
        public string selectedLocationId = string.Empty;
        public LocationPerksState locationPerks;
        public GameSettingsState settings = new GameSettingsState();

        public List<string> unlockedRecipeIds = new List<string>();
        public List<MenuItemState> menu = new List<MenuItemState>();
        public List<string> ownedUpgradeIds = new List<string>();
        public List<EmployeeState> employees = new List<EmployeeState>();

        public List<PlacedEquipmentState> placedEquipment = new List<PlacedEquipmentState>();
        public List<string> ownedEquipmentIds = new List<string>();
        public int layoutGridVersion;
        // Painted floor zones (RestaurantZoning).
        public List<LayoutZoneCell> layoutZones = new List<LayoutZoneCell>();

        public List<string> completedTutorialSteps = new List<string>();

        public string restaurantName;
        public RestaurantBrandingState branding = new RestaurantBrandingState();

        public string DisplayName => string.IsNullOrWhiteSpace(restaurantName) ? DefaultName : restaurantName;
        public string BrandColorKey => RestaurantBranding.NormalizeKey(branding?.colorKey);
        public string BrandLogoKey => RestaurantBranding.NormalizeLogoKey(branding?.logoKey);
        public UnityEngine.Color BrandColor => RestaurantBranding.Color(BrandColorKey);
    }

    /// <summary>A hired employee: which catalog definition, and the role it works in.</summary>
    [Serializable]
    public class EmployeeState
    {
        public string instanceId;
        public string employeeDefinitionId;
        public StaffRole assignedRole;
    }

    [Serializable]
    public class MenuItemState
    {
        public string recipeId;
        public int price;
        public bool enabled;
    }

    /// <summary>A bought or scene counter on the layout grid. A class: the layout code edits entries in place.</summary>
    [Serializable]
    public class PlacedEquipmentState
    {
        public string instanceId;
        public string equipmentId;
        public int gridX;
        public int gridY;
        public int quarterTurns;
    }

    /// <summary>The owned location's perks, copied from its asset when bought (EstablishmentLocationSO.CreatePerksSnapshot).</summary>
    [Serializable]
    public class LocationPerksState
    {
        public string locationId;
        public string displayName;
        public string districtName;
        public int socialTier;
        public float populationMultiplier;
        public int maxConcurrentOrders;
        public float tipMultiplier;
        public float patienceMultiplier;
        public int definitionRevision;
        public List<LocationRushWaveState> rushWaves = new List<LocationRushWaveState>();
    }

    [Serializable]
    public class LocationRushWaveState
    {
        public float startTimeNormalized;
        public float durationSeconds;
        public float orderRateMultiplier;
    }
}

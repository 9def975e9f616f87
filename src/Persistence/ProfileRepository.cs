using System;
using System.IO;
using KitchenRivals.Simulation;
using UnityEngine;

namespace KitchenRivals.Persistence
{
    /// <summary>
    /// The profile saved as JSON in a file under Application.persistentDataPath.
    /// </summary>
    public class ProfileRepository : IProfileRepository
    {
        private const string FileName = "restaurant_profile.json";

        private readonly Func<RestaurantProfile> createProfile;

        public ProfileRepository(Func<RestaurantProfile> createProfile)
        {
            this.createProfile = createProfile;
        }

        /// <summary>The save file; the folder is read on each use.</summary>
        internal static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        public RestaurantProfile LoadOrCreate()
        {
            if (File.Exists(FilePath))
            {
                if (TryLoadJson(File.ReadAllText(FilePath), out var profile))
                {
                    return profile;
                }

                Debug.LogWarning($"The saved profile at {FilePath} did not pass the save checks; starting a new one.");
            }

            return createProfile();
        }

        public void Save(RestaurantProfile profile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, ExportJson(profile));
            // Saves made straight through the repository (DeliveryManager's services) reach the
            // cloud mirror too.
            ProfileService.RaiseSaved(profile);
        }

        public string ExportJson(RestaurantProfile profile) => JsonUtility.ToJson(profile);

        /// <summary>
        /// Reads a saved profile, refusing a copy that fails the save checks: it must parse to a
        /// profile, count its days from 1, and hold the lists the game reads without null checks.
        /// </summary>
        public static bool TryLoadJson(string json, out RestaurantProfile profile)
        {
            profile = null;
            if (string.IsNullOrWhiteSpace(json))
            {
                return false;
            }

            RestaurantProfile loaded;
            try
            {
                loaded = JsonUtility.FromJson<RestaurantProfile>(json);
            }
            catch (Exception)
            {
                return false;
            }

            if (loaded == null || loaded.currentDay < 1 || loaded.unlockedRecipeIds == null || loaded.menu == null ||
                loaded.ownedUpgradeIds == null || loaded.completedTutorialSteps == null)
            {
                return false;
            }

            profile = loaded;
            return true;
        }
    }
}

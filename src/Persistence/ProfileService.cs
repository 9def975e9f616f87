using System;
using System.IO;
using System.Reflection;
using KitchenRivals.Simulation;

namespace KitchenRivals.Persistence
{
    /// <summary>
    /// The one live restaurant profile, shared by every screen and service that was handed it.
    /// Read refreshes that object from the save, and Write and Save persist it, so a holder never
    /// keeps or writes back a stale copy.
    /// </summary>
    public static class ProfileService
    {
        private static Func<RestaurantProfile> factory;
        private static ProfileRepository repository;
        private static RestaurantProfile current;

        /// <summary>Raised after every save, whether made here or straight through the repository.</summary>
        public static event Action<RestaurantProfile> Saved;

        /// <summary>
        /// Sets how a new profile is built when there is no save. A null factory keeps the one
        /// already set.
        /// </summary>
        public static void Configure(Func<RestaurantProfile> createProfile)
        {
            if (createProfile != null)
            {
                factory = createProfile;
            }
        }

        public static IProfileRepository Repository => repository ??= new ProfileRepository(CreateProfile);

        /// <summary>The live profile: loaded from the save, or built new, on first use.</summary>
        public static RestaurantProfile Current => current ??= Repository.LoadOrCreate();

        /// <summary>True when a save file exists and passes the save checks.</summary>
        public static bool HasSavedProfile => File.Exists(ProfileRepository.FilePath)
            && ProfileRepository.TryLoadJson(File.ReadAllText(ProfileRepository.FilePath), out _);

        /// <summary>
        /// Loads the save, or builds a new profile without writing it, so HasSavedProfile stays
        /// false on a fresh install.
        /// </summary>
        public static RestaurantProfile Initialize(Func<RestaurantProfile> createProfile)
        {
            Configure(createProfile);
            Adopt(Repository.LoadOrCreate());
            return current;
        }

        /// <summary>Persists the profile as the live one.</summary>
        public static void Save(RestaurantProfile profile) => Write(Repository, profile);

        /// <summary>Fills a missing repository and a missing profile with the shared ones.</summary>
        public static void Attach(ref IProfileRepository repository, ref RestaurantProfile profile)
        {
            repository ??= Repository;
            profile ??= Current;
        }

        /// <summary>Refreshes the live profile from the save (when there is one) and returns it.</summary>
        public static RestaurantProfile Read(IProfileRepository repository)
        {
            if (current == null || HasSavedProfile)
            {
                Adopt((repository ?? Repository).LoadOrCreate());
            }
            return current;
        }

        /// <summary>Makes the profile the live one and saves it.</summary>
        public static void Write(IProfileRepository repository, RestaurantProfile profile)
        {
            Adopt(profile);
            (repository ?? Repository).Save(current);
        }

        internal static void RaiseSaved(RestaurantProfile profile) => Saved?.Invoke(profile);

        private static RestaurantProfile CreateProfile() => factory != null ? factory() : new RestaurantProfile();

        /// <summary>
        /// The first profile becomes the live one; later ones are copied into it, so every holder
        /// of the live object sees them.
        /// </summary>
        private static void Adopt(RestaurantProfile profile)
        {
            if (profile == null || ReferenceEquals(profile, current)) return;
            if (current == null)
            {
                current = profile;
                return;
            }

            foreach (FieldInfo field in typeof(RestaurantProfile).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                field.SetValue(current, field.GetValue(profile));
            }
        }
    }
}

using System;
using System.Threading.Tasks;
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using UnityEngine;

namespace KitchenRivals.Cloud
{
    /// <summary>
    /// Mirrors a player's restaurant to the cloud. The local save is always read and written first, so
    /// the game behaves exactly as before when the cloud is unreachable.
    ///
    /// At start-up the local profile is reconciled against the cloud, and afterwards every profile save
    /// is pushed as soon as it lands.
    /// </summary>
    public static class CloudProfileSync
    {
        // Every save queues the newest profile, and the loop keeps pushing until the queue drains,
        // so the last state a player saved is always the one that lands in the cloud.
        static bool installed;
        /// <summary>
        /// Set while a cloud profile is written locally, so that write is not echoed straight back
        /// to the cloud.
        /// </summary>
        static bool suppressPush;
        static bool pushing;
        static bool queued;
        static RestaurantProfile queuedProfile;
        /// <summary>
        /// Zero means no day submitted yet this session, so the first push always posts a score
        /// unless the profile's current day is also zero.
        /// </summary>
        static int lastSubmittedDay;

        /// <summary>True once a reconcile pass has given this session a final word on the profile.</summary>
        public static bool Reconciled { get; private set; }

        /// <summary>
        /// How long the splash screen will wait for the cloud before opening on the local save. The
        /// handshake keeps going afterwards.
        /// </summary>
        public static readonly TimeSpan SplashBudget = TimeSpan.FromSeconds(12);

        /// <summary>
        /// Subscribes to every profile save so it can be mirrored to the cloud. Safe to call more than
        /// once per session.
        /// </summary>
        public static void Install()
        {
            if (installed)
            {
                return;
            }

            ProfileService.Saved += OnSaved;
            installed = true;
        }

        /// <summary>
        /// Brings the local profile and the cloud in line. When this device already has a saved profile
        /// it is pushed to the cloud; otherwise the stored cloud copy is adopted locally. A stored copy
        /// that fails the save checks is ignored.
        /// </summary>
        public static async Task ReconcileAsync()
        {
            Install();

            // The bounded wait keeps the splash screen moving; every exit path still sets
            // Reconciled so the screen never waits forever.
            if (!await CloudIdentity.EnsureAsync(SplashBudget))
            {
                Reconciled = true;
                return;
            }

            try
            {
                // A local save always wins over the cloud copy; the cloud copy is only adopted on
                // an install that has no save of its own.
                if (ProfileService.HasSavedProfile)
                {
                    await PushOnceAsync(ProfileService.Current);
                    Reconciled = true;
                    return;
                }

                var stored = await CloudProfileStore.PullAsync();
                if (string.IsNullOrEmpty(stored))
                {
                    Reconciled = true;
                    return;
                }

                // A copy that fails the repository's checks must never overwrite the local state,
                // so it is dropped and the local profile stands.
                if (!ProfileRepository.TryLoadJson(stored, out var profile) || profile == null)
                {
                    Debug.LogWarning("[CLOUD] The stored profile did not pass the save checks, keeping the local one.");
                    Reconciled = true;
                    return;
                }

                // The finally block resets the flag even if the save throws, so later saves are
                // still mirrored.
                suppressPush = true;
                try
                {
                    ProfileService.Save(profile);
                }
                finally
                {
                    suppressPush = false;
                }

                Reconciled = true;
            }
            catch (Exception exception)
            {
                Debug.LogWarning($"[CLOUD] Could not reconcile the profile: {exception.Message}");
                Reconciled = true;
            }
        }

        static void OnSaved(RestaurantProfile profile)
        {
            if (suppressPush || profile == null)
            {
                return;
            }

            Push(profile);
        }

        /// <summary>
        /// Fire-and-forget from the save event; exceptions are caught here because an async void
        /// would otherwise surface them unobserved.
        /// </summary>
        static async void Push(RestaurantProfile profile)
        {
            // Always overwritten first, so a push already in flight picks up the newest profile on
            // its next pass and in-between saves are skipped.
            queuedProfile = profile;
            if (pushing)
            {
                queued = true;
                return;
            }

            pushing = true;
            try
            {
                do
                {
                    // Cleared before the await so a save arriving during the push sets it again
                    // and forces one more pass.
                    queued = false;
                    await PushOnceAsync(queuedProfile);
                }
                while (queued);
            }
            catch (Exception exception)
            {
                Debug.LogWarning($"[CLOUD] Background profile push failed: {exception.Message}");
            }
            finally
            {
                pushing = false;
            }
        }

        /// <summary>
        /// The push itself, shared by the save hook and the reconcile pass.
        /// </summary>
        static async Task PushOnceAsync(RestaurantProfile profile)
        {
            if (profile == null)
            {
                return;
            }

            if (!await CloudIdentity.EnsureAsync())
            {
                return;
            }

            // The local save has already happened by now, so a failed cloud write only leaves the
            // cloud one save behind.
            await CloudProfileStore.PushAsync(ProfileService.Repository.ExportJson(profile));

            // Submit the score only when the day has changed, however often the profile is saved.
            if (profile.currentDay != lastSubmittedDay)
            {
                await CloudRankings.SubmitAsync(profile);
                lastSubmittedDay = profile.currentDay;
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            if (installed)
            {
                // Unsubscribed before the flags reset, so a play session without a domain reload
                // does not leave a second handler attached.
                ProfileService.Saved -= OnSaved;
            }

            installed = false;
            suppressPush = false;
            pushing = false;
            queued = false;
            queuedProfile = null;
            lastSubmittedDay = 0;
            Reconciled = false;
        }
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Services.CloudSave;
using Unity.Services.CloudSave.Models;
using Unity.Services.CloudSave.Models.Data.Player;
using UnityEngine;

namespace KitchenRivals.Cloud
{
    /// <summary>
    /// The private cloud copy of one restaurant, kept with optimistic concurrency: every save carries
    /// the write lock returned by the previous one, and a conflict is healed by re-reading the lock and
    /// retrying once.
    /// </summary>
    public static class CloudProfileStore
    {
        public const string ProfileKey = "profile";

        /// <summary>
        /// The lock from the last read or write; null means writing with no lock, which the service
        /// accepts for a key that does not exist yet.
        /// </summary>
        static string writeLock;

        /// <summary>The stored profile, or null when the player has none (a new player).</summary>
        public static async Task<string> PullAsync()
        {
            var keys = new HashSet<string> { ProfileKey };
            var items = await CloudSaveService.Instance.Data.Player.LoadAsync(
                keys,
                new LoadOptions());

            // A missing key clears the lock, so the next write goes out as a first write.
            if (items == null || !items.TryGetValue(ProfileKey, out var item) || item?.Value == null)
            {
                writeLock = null;
                return null;
            }

            writeLock = item.WriteLock;
            return item.Value.GetAsString();
        }

        /// <summary>
        /// Writes the profile, healing one write-lock conflict by re-reading the server copy first and
        /// writing with the winning lock. A second conflict is left for the next save.
        /// </summary>
        public static async Task<bool> PushAsync(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return false;
            }

            if (await SaveAsync(json))
            {
                return true;
            }

            // The device came back out of step with the server. Adopt the server's lock and try once
            // more; prefer this device's copy since it carries the newest save.
            if (await PullAsync() == null)
            {
                // The server copy vanished, so the retry goes out without a lock, as for a new
                // player.
                writeLock = null;
            }

            return await SaveAsync(json);
        }

        static async Task<bool> SaveAsync(string json)
        {
            // Carries the lock the previous save returned; a stale lock makes the service reject
            // the write with a conflict.
            var data = new Dictionary<string, SaveItem> { { ProfileKey, new SaveItem(json, writeLock) } };

            try
            {
                var written = await CloudSaveService.Instance.Data.Player.SaveAsync(
                    data,
                    new SaveOptions());
                if (written != null && written.TryGetValue(ProfileKey, out var stamp))
                {
                    writeLock = stamp;
                }

                return true;
            }
            catch (CloudSaveConflictException)
            {
                // A conflict is reported as false with no log, because PushAsync retries it once.
                return false;
            }
            catch (System.Exception exception)
            {
                Debug.LogWarning($"[CLOUD] Could not store the restaurant profile: {exception.Message}");
                return false;
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() => writeLock = null;
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using UnityEngine;

namespace KitchenRivals.Cloud
{
    /// <summary>One standing on the neighbourhood wall.</summary>
    public sealed class CloudRankingEntry
    {
        public int rank;
        public string playerId;
        public string displayName;

        /// <summary>Ranking score in [0, 1], the same scale rivals are ranked on.</summary>
        public float rankingScore;
        public bool isPlayer;
    }

    /// <summary>The optional name a restaurant puts on its leaderboard entry.</summary>
    [Serializable]
    public sealed class ScoreMetadata
    {
        public string name;
    }

    /// <summary>
    /// The cross-player restaurant race: every restaurant submits its end-of-day ranking score to the
    /// leaderboard for its star tier and the neighbourhood is read back from it. Ranking scores live on
    /// a 0-1 scale and are stored as whole ten-thousandths of a point.
    /// </summary>
    public static class CloudRankings
    {
        public const string LeaderboardId = "restaurant_rankings";
        public const int MaxStars = 5;
        public const double ScoreScale = 10000.0;

        const int PageLimit = 100;

        static readonly List<CloudRankingEntry> entries = new List<CloudRankingEntry>();

        static Task refresh;
        static bool refreshing;
        static int reads;

        /// <summary>
        /// The leaderboard for a star tier; restaurants without stars use the base board.
        /// </summary>
        public static string LeaderboardIdFor(int michelinStars)
        {
            // Star counts are clamped to 0..5, so -2 uses the base board and 7 uses the 5-star
            // board.
            var stars = Math.Max(0, Math.Min(MaxStars, michelinStars));
            if (stars != 0)
            {
                // For example, 3 stars gives "restaurant_rankings_3star"; every tier board has to
                // exist on the service under this pattern.
                return "restaurant_rankings_" + stars + "star";
            }

            return LeaderboardId;
        }

        /// <summary>The top of the neighbourhood as last read, best standing first.</summary>
        public static IReadOnlyList<CloudRankingEntry> Entries => entries;

        /// <summary>True once the wall has been read successfully at least once.</summary>
        public static bool HasEntries => entries.Count > 0;

        /// <summary>True while a read of the neighbourhood is in flight.</summary>
        public static bool IsRefreshing => refreshing;

        /// <summary>Raised after a read changes <see cref="Entries"/>.</summary>
        public static event Action Changed;

        /// <summary>
        /// The score is clamped to [0, 1] and rounded to whole ten-thousandths, so 0.87654 is
        /// stored as 8765 and 1.3 as 10000.
        /// </summary>
        public static double Encode(float rankingScore) =>
            Math.Round(Math.Max(0f, Math.Min(1f, rankingScore)) * ScoreScale);

        /// <summary>
        /// The inverse of Encode up to rounding: 8765 reads back as 0.8765.
        /// </summary>
        public static float Decode(double score) => (float)(score / ScoreScale);

        /// <summary>
        /// Publishes this restaurant's ranking score to the board for its star tier.
        /// </summary>
        public static async Task SubmitAsync(RestaurantProfile profile)
        {
            if (profile == null)
            {
                return;
            }

            if (!await CloudIdentity.EnsureAsync())
            {
                return;
            }

            try
            {
                var options = new AddPlayerScoreOptions
                {
                    Metadata = new ScoreMetadata { name = profile.DisplayName }
                };
                // Board and score both come from the profile as it stands, so a star change sends
                // later scores to the new tier's board.
                await LeaderboardsService.Instance.AddPlayerScoreAsync(
                    LeaderboardIdFor(profile.michelinStars),
                    Encode(RivalRanking.ScoreFor(profile.culinaryPrestige, profile.citizenPreference)),
                    options);
            }
            catch (Exception exception)
            {
                Debug.LogWarning($"[CLOUD] Could not publish the restaurant score: {exception.Message}");
            }
        }

        /// <summary>
        /// Reads the top of the neighbourhood. Concurrent calls share one read; a forced read after a
        /// fresh submission replaces a read already in flight.
        /// </summary>
        public static Task RefreshAsync(bool force = false)
        {
            // A forced call starts a new read without cancelling the old one; only the newest read
            // writes the shared list, so an older one finishing last cannot bring stale standings back.
            if (refresh != null && !refresh.IsCompleted && !force)
            {
                return refresh;
            }

            refresh = RefreshOnceAsync();
            return refresh;
        }

        static async Task RefreshOnceAsync()
        {
            // Only the newest read writes the list and clears the shared flag, so an older read
            // finishing first leaves it set while the forced read is still running.
            var read = ++reads;
            refreshing = true;
            try
            {
                if (!await CloudIdentity.EnsureAsync())
                {
                    return;
                }

                var current = ProfileService.Current;
                // Reads the board for the current tier, the same one SubmitAsync writes to; with
                // no profile it falls back to the base board.
                var boardId = LeaderboardIdFor(current != null ? current.michelinStars : 0);
                var options = new GetScoresOptions { Limit = PageLimit, IncludeMetadata = true };
                var page = await LeaderboardsService.Instance.GetScoresAsync(boardId, options);
                if (read != reads)
                {
                    return;
                }

                // Cleared only after the page arrives, so a failed read keeps the previous
                // standings in place.
                entries.Clear();
                var myId = CloudIdentity.PlayerId;
                var myRank = 0;

                if (page?.Results != null)
                {
                    foreach (var entry in page.Results)
                    {
                        if (entry == null)
                        {
                            continue;
                        }

                        var isPlayer = !string.IsNullOrEmpty(myId) && entry.PlayerId == myId;
                        // The service ranks from 0; standings are shown and saved from 1.
                        if (isPlayer)
                        {
                            myRank = entry.Rank + 1;
                        }

                        entries.Add(new CloudRankingEntry
                        {
                            rank = entry.Rank + 1,
                            playerId = entry.PlayerId,
                            displayName = ReadName(entry.Metadata),
                            rankingScore = Decode(entry.Score),
                            isPlayer = isPlayer
                        });
                    }
                }

                // Rank stays 0 when the player is not in the first 100 entries, and then the saved
                // neighbourhood rank is left alone.
                if (myRank > 0 && ProfileService.Current != null)
                {
                    ProfileService.Current.neighborhoodRank = myRank;
                }

                Changed?.Invoke();
            }
            catch (Exception exception)
            {
                Debug.LogWarning($"[CLOUD] Could not read the neighbourhood standings: {exception.Message}");
            }
            finally
            {
                if (read == reads)
                {
                    refreshing = false;
                }
            }
        }

        static string ReadName(string metadata)
        {
            if (string.IsNullOrEmpty(metadata))
            {
                return null;
            }

            try
            {
                var parsed = JsonUtility.FromJson<ScoreMetadata>(metadata);
                // Metadata that is blank, whitespace or not valid JSON gives a null name, so the
                // UI decides what to show for unnamed entries.
                return string.IsNullOrWhiteSpace(parsed?.name) ? null : parsed.name.Trim();
            }
            catch (Exception)
            {
                return null;
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            entries.Clear();
            refresh = null;
            refreshing = false;
            // Drops every subscriber, because listeners from a previous play session would
            // otherwise stay attached when there is no domain reload.
            Changed = null;
        }
    }
}

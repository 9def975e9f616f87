using System;
using System.Collections.Generic;
using System.Linq;

namespace KitchenRivals.Simulation
{
    public sealed class RivalRestaurantState
    {
        public string id, displayName;
        public float culinaryPrestige, citizenPreference, dailyGrowth;
    }

    public sealed class RankingEntry
    {
        public int rank;
        public string displayName;
        public float rankingScore;
        public bool isPlayer;
    }

    public static class RivalRanking
    {
        /// <summary>
        /// Grows each rival's prestige and preference by its daily growth times a factor in [0, 2)
        /// drawn from the seed and the day, so replaying days 1..n from fresh states gives the
        /// same rivals as advancing them day by day.
        /// </summary>
        public static void AdvanceRivals(List<RivalRestaurantState> rivals, int completedDay, int seed)
        {
            var draw = new System.Random(unchecked(seed * 397 ^ completedDay));
            foreach (var rival in rivals)
            {
                rival.culinaryPrestige = ProgressionCalculator.Clamp01(rival.culinaryPrestige + rival.dailyGrowth * (float)(draw.NextDouble() * 2.0));
                rival.citizenPreference = ProgressionCalculator.Clamp01(rival.citizenPreference + rival.dailyGrowth * (float)(draw.NextDouble() * 2.0));
            }
        }

        /// <summary>
        /// The player among the rivals, best score first and ranked from 1; on a tie the rival
        /// stays ahead. Writes the player's rank into profile.neighborhoodRank.
        /// </summary>
        public static List<RankingEntry> Build(RestaurantProfile profile, List<RivalRestaurantState> rivals)
        {
            var entries = new List<RankingEntry>();
            foreach (var rival in rivals)
                entries.Add(new RankingEntry { displayName = rival.displayName, rankingScore = ScoreFor(rival.culinaryPrestige, rival.citizenPreference) });
            entries.Add(new RankingEntry { displayName = profile.DisplayName, rankingScore = ScoreFor(profile.culinaryPrestige, profile.citizenPreference), isPlayer = true });

            var ranked = entries.OrderByDescending(entry => entry.rankingScore).ToList();
            for (int i = 0; i < ranked.Count; i++)
            {
                ranked[i].rank = i + 1;
                if (ranked[i].isPlayer) profile.neighborhoodRank = i + 1;
            }
            return ranked;
        }

        /// <summary>The ranking score: the mean of prestige and preference.</summary>
        public static float ScoreFor(float culinaryPrestige, float citizenPreference) => (culinaryPrestige + citizenPreference) * 0.5f;
    }

    public enum GameRunState { MainMenu, Running, Paused, Championship, Bankrupt }

    public static class RunOutcome
    {
        /// <summary>Rank 1 wins the championship; otherwise coins below zero end the run bankrupt.</summary>
        public static GameRunState Evaluate(RestaurantProfile profile) =>
            profile.neighborhoodRank == 1 ? GameRunState.Championship :
            profile.coins < 0 ? GameRunState.Bankrupt : GameRunState.Running;
    }
}

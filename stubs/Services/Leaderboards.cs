// Stand-in for Unity Gaming Services Leaderboards (Unity.Services.Leaderboards): scores per board.
// Each board lives in <KR_SERVICES_DIR>/leaderboards/<boardId>.json, one score per player (the latest
// submitted). Reads return the entries ranked from 0 by descending score; equal scores keep the order
// in which they were first submitted.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Leaderboards.Models;

namespace Unity.Services.Leaderboards
{
    public sealed class AddPlayerScoreOptions
    {
        public object Metadata { get; set; }
    }

    public sealed class GetScoresOptions
    {
        public int? Limit { get; set; }

        public bool IncludeMetadata { get; set; }
    }

    public sealed class LeaderboardsService
    {
        public static LeaderboardsService Instance { get; } = new LeaderboardsService();

        sealed class StoredScore
        {
            public string playerId;
            public double score;
            public string metadata;
        }

        static string FileName(string leaderboardId) => "leaderboards/" + ServicesData.SafeName(leaderboardId);

        /// <summary>
        /// Each call overwrites the player's stored score with the new one, whether it is higher or
        /// lower. A real board applies its configured update type, which can keep the best score
        /// instead.
        /// </summary>
        public Task AddPlayerScoreAsync(string leaderboardId, double score, AddPlayerScoreOptions options) => ServicesData.Answer(() =>
        {
            var playerId = AuthenticationService.RequirePlayerId();
            var board = ServicesData.Read<List<StoredScore>>(FileName(leaderboardId));
            var entry = board.FirstOrDefault(e => e.playerId == playerId);
            if (entry == null)
            {
                entry = new StoredScore { playerId = playerId };
                board.Add(entry);
            }

            entry.score = score;
            entry.metadata = options?.Metadata == null ? null : JsonConvert.SerializeObject(options.Metadata);
            ServicesData.Write(FileName(leaderboardId), board);
        });

        public Task<LeaderboardScoresPage> GetScoresAsync(string leaderboardId, GetScoresOptions options) => ServicesData.Answer(() =>
        {
            AuthenticationService.RequirePlayerId();
            var board = ServicesData.Read<List<StoredScore>>(FileName(leaderboardId));
            // The order here is always descending, while a real board can be configured to rank
            // ascending scores first.
            var ranked = board.OrderByDescending(e => e.score).ToList(); // stable: ties keep submission order
            var page = new LeaderboardScoresPage();
            var limit = options?.Limit ?? ranked.Count;
            for (var i = 0; i < ranked.Count && i < limit; i++)
            {
                page.Results.Add(new LeaderboardEntry
                {
                    PlayerId = ranked[i].playerId,
                    Rank = i,
                    Score = ranked[i].score,
                    Metadata = options != null && options.IncludeMetadata ? ranked[i].metadata : null
                });
            }

            return page;
        });
    }
}

namespace Unity.Services.Leaderboards.Models
{
    public sealed class LeaderboardEntry
    {
        public string PlayerId { get; set; }

        public int Rank { get; set; }

        public double Score { get; set; }

        public string Metadata { get; set; }
    }

    public sealed class LeaderboardScoresPage
    {
        public List<LeaderboardEntry> Results { get; } = new List<LeaderboardEntry>();
    }
}

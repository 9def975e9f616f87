// Stand-in for Unity Gaming Services Authentication (Unity.Services.Authentication): anonymous sign-in.
// The anonymous player id is kept in <KR_SERVICES_DIR>/authentication.json, so a later run signs in as the
// same player. The signed-in state lasts for the process, as a session does.
using System;
using System.Threading.Tasks;
using Unity.Services.Core;

namespace Unity.Services.Authentication
{
    public sealed class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();

        sealed class Account
        {
            public string playerId;
        }

        public bool IsSignedIn { get; private set; }

        public string PlayerId { get; private set; }

        public Task SignInAnonymouslyAsync() => ServicesData.Answer(() =>
        {
            var account = ServicesData.Read<Account>("authentication");
            if (string.IsNullOrEmpty(account.playerId))
            {
                account.playerId = Guid.NewGuid().ToString("N");
                ServicesData.Write("authentication", account);
            }

            PlayerId = account.playerId;
            IsSignedIn = true;
        });

        /// <summary>The signed-in player, for the other services stand-ins.</summary>
        internal static string RequirePlayerId()
        {
            if (!Instance.IsSignedIn)
            {
                throw new InvalidOperationException("The player is not signed in.");
            }

            return Instance.PlayerId;
        }
    }
}

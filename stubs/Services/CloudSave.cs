// Stand-in for Unity Gaming Services Cloud Save (Unity.Services.CloudSave): player data with write locks.
// Each player's items live in <KR_SERVICES_DIR>/cloudsave/<playerId>.json. Every saved item gets a new
// write lock; a save whose lock differs from the stored one (null matches only a key not yet stored)
// is refused with CloudSaveConflictException and writes nothing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.Services.Authentication;
using Unity.Services.CloudSave.Models;
using Unity.Services.CloudSave.Models.Data.Player;
using Unity.Services.Core;

namespace Unity.Services.CloudSave
{
    public sealed class CloudSaveService
    {
        public static CloudSaveService Instance { get; } = new CloudSaveService();

        public DataService Data { get; } = new DataService();
    }

    public sealed class DataService
    {
        public PlayerDataService Player { get; } = new PlayerDataService();
    }

    public sealed class PlayerDataService
    {
        sealed class StoredItem
        {
            public JToken value;
            public string writeLock;
        }

        static string FileName() => "cloudsave/" + ServicesData.SafeName(AuthenticationService.RequirePlayerId());

        /// <summary>
        /// The options argument is ignored here, so every key is read from and saved to the one
        /// per-player file; in the real service the options choose an access class with its own
        /// data.
        /// </summary>
        public Task<Dictionary<string, Item>> LoadAsync(ISet<string> keys, LoadOptions options) => ServicesData.Answer(() =>
        {
            var stored = ServicesData.Read<Dictionary<string, StoredItem>>(FileName());
            var result = new Dictionary<string, Item>();
            foreach (var key in keys)
            {
                if (stored.TryGetValue(key, out var item))
                {
                    result[key] = new Item(new StoredValue(item.value), item.writeLock);
                }
            }

            return result;
        });

        public Task<Dictionary<string, string>> SaveAsync(IDictionary<string, SaveItem> data, SaveOptions options) => ServicesData.Answer(() =>
        {
            var file = FileName();
            var stored = ServicesData.Read<Dictionary<string, StoredItem>>(file);
            foreach (var pair in data)
            {
                stored.TryGetValue(pair.Key, out var current);
                // A null lock is refused here when the key is already stored, whereas the real
                // service overwrites unconditionally when no write lock is given.
                if (pair.Value.WriteLock != current?.writeLock)
                {
                    throw new CloudSaveConflictException($"Write lock mismatch for key '{pair.Key}'.");
                }
            }

            var locks = new Dictionary<string, string>();
            foreach (var pair in data)
            {
                var value = pair.Value.Value == null ? JValue.CreateNull() : JToken.FromObject(pair.Value.Value);
                var writeLock = Guid.NewGuid().ToString("N");
                stored[pair.Key] = new StoredItem { value = value, writeLock = writeLock };
                locks[pair.Key] = writeLock;
            }

            ServicesData.Write(file, stored);
            return locks;
        });

        sealed class StoredValue : IDeserializable
        {
            readonly JToken token;

            public StoredValue(JToken token) => this.token = token;

            public string GetAsString() =>
                token == null || token.Type == JTokenType.Null ? null
                : token.Type == JTokenType.String ? (string)token
                : token.ToString(Formatting.None);
        }
    }

    /// <summary>A save refused because its write lock is not the stored one.</summary>
    public class CloudSaveConflictException : Exception
    {
        public CloudSaveConflictException(string message) : base(message)
        {
        }
    }
}

namespace Unity.Services.CloudSave.Models
{
    /// <summary>A stored value, read back in the form asked for.</summary>
    public interface IDeserializable
    {
        /// <summary>
        /// The real interface also offers GetAs&lt;T&gt;; this stub only gives the raw string.
        /// </summary>
        string GetAsString();
    }

    public sealed class Item
    {
        internal Item(IDeserializable value, string writeLock)
        {
            Value = value;
            WriteLock = writeLock;
        }

        public IDeserializable Value { get; }

        public string WriteLock { get; }
    }

    public sealed class SaveItem
    {
        public SaveItem(object value, string writeLock)
        {
            Value = value;
            WriteLock = writeLock;
        }

        public object Value { get; }

        public string WriteLock { get; }
    }
}

namespace Unity.Services.CloudSave.Models.Data.Player
{
    public sealed class LoadOptions
    {
    }

    public sealed class SaveOptions
    {
    }
}

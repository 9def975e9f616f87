// Stand-in for Unity Gaming Services Core (Unity.Services.Core): initialisation (the environment name is not kept).
// Also holds the data folder shared by the services stand-ins:
//   KR_SERVICES_DIR        folder of the JSON files (default <temp>/KitchenRivals/services), read on each call
//   KR_SERVICES_OFFLINE=1  every service call fails as unreachable (HttpRequestException)
// Every call answers as a server would: later, at the start of the next frame (run by the engine stand-in).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Unity.Services.Core
{
    public class InitializationOptions
    {
    }

    public static class UnityServices
    {
        public static Task InitializeAsync(InitializationOptions options) => ServicesData.Answer(() => { });
    }

    /// <summary>The JSON files behind the services stand-ins; read fresh on every call.</summary>
    internal static class ServicesData
    {
        static string Folder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("KR_SERVICES_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "KitchenRivals", "services") : dir;
            }
        }

        static List<Action> pending = new List<Action>();

        [ModuleInitializer]
        internal static void Install()
        {
            UnityEngine.Engine.FrameStarting += () =>
            {
                var answers = pending;
                pending = new List<Action>();
                answers.ForEach(answer => answer());
            };
            UnityEngine.Engine.Resetting += () => pending.Clear();
        }

        /// <summary>The call's answer: the work runs at the start of the next frame (or fails when offline).</summary>
        internal static Task<T> Answer<T>(Func<T> work)
        {
            var answer = new TaskCompletionSource<T>();
            pending.Add(() =>
            {
                try
                {
                    if (Environment.GetEnvironmentVariable("KR_SERVICES_OFFLINE") == "1")
                    {
                        throw new HttpRequestException("Unity Gaming Services are unreachable (KR_SERVICES_OFFLINE=1).");
                    }

                    answer.SetResult(work());
                }
                catch (Exception exception)
                {
                    answer.SetException(exception);
                }
            });
            return answer.Task;
        }

        internal static Task Answer(Action work) => Answer<object>(() => { work(); return null; });

        internal static T Read<T>(string name) where T : new()
        {
            var path = Path.Combine(Folder, name + ".json");
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T() : new T();
        }

        internal static void Write(string name, object data)
        {
            var path = Path.Combine(Folder, name + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(data, Formatting.Indented));
        }

        /// <summary>A file name safe for any board id or player id.</summary>
        internal static string SafeName(string id)
        {
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                id = id.Replace(c, '_');
            }

            return id;
        }
    }
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsOptionsExtensions
    {
        public static InitializationOptions SetEnvironmentName(this InitializationOptions options, string environmentName)
        {
            return options;
        }
    }
}

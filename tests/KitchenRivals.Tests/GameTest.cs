using System;
using System.IO;
using System.Linq;
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// A test on an empty engine with its own temp folder: KR_DATA_DIR is its "data" subfolder, KR_SERVICES_DIR
/// its "services" subfolder, the services are reachable. Dispose empties the engine, puts the variables back
/// and deletes the folder. Also the helpers the scene tests share.
/// </summary>
public abstract class GameTest : IDisposable
{
    static readonly string[] Variables = { "KR_DATA_DIR", "KR_SERVICES_DIR", "KR_SERVICES_OFFLINE" };
    readonly string[] previous = Array.ConvertAll(Variables, Environment.GetEnvironmentVariable);
    readonly string root = Path.Combine(Path.GetTempPath(), "kr-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        UseDataDir("data");
        Environment.SetEnvironmentVariable("KR_SERVICES_DIR", Path.Combine(root, "services"));
        Environment.SetEnvironmentVariable("KR_SERVICES_OFFLINE", null);
        StandIn.Reset();
    }

    public void Dispose()
    {
        StandIn.Reset();
        for (var i = 0; i < Variables.Length; i++) Environment.SetEnvironmentVariable(Variables[i], previous[i]);
        if (Directory.Exists(root)) Directory.Delete(root, true);
    }

    /// <summary>Points KR_DATA_DIR at another subfolder of the test's folder (another device's save folder).</summary>
    protected void UseDataDir(string folder) => Environment.SetEnvironmentVariable("KR_DATA_DIR", Path.Combine(root, folder));

    /// <summary>The profile in the save file; null when nothing is saved.</summary>
    protected static RestaurantProfile Saved() => new ProfileRepository(() => null).LoadOrCreate();

    /// <summary>Runs that many frames.</summary>
    protected static void Frames(int count) { for (var i = 0; i < count; i++) StandIn.Frame(); }

    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    /// <summary>The first active object with that name, or whose path ends with it ("parent/child"); else null.</summary>
    protected static GameObject Find(string name) => StandIn.AllGameObjects()
        .FirstOrDefault(go => go.activeInHierarchy && (go.name == name || PathOf(go.transform).EndsWith("/" + name)));

    /// <summary>The text of the named object's TMP_Text.</summary>
    protected static string Text(string name) => Find(name).GetComponent<TMP_Text>().text;

    /// <summary>Clicks the named object (failing when nothing takes the click), then runs a frame.</summary>
    protected static void Click(string name) { Assert.True(InputStandIn.Click(Find(name)), name); Frames(1); }

    /// <summary>Holds the keys down for that many frames, then runs one frame with them released.</summary>
    protected static void Hold(int frames, params Key[] keys)
    {
        foreach (var key in keys) InputStandIn.SetKey(key, true);
        Frames(frames);
        foreach (var key in keys) InputStandIn.SetKey(key, false);
        Frames(1);
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using KitchenRivals.Cloud;
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using UnityEngine;

// Runs once, while the splash is on screen. By the time it finishes, everything the rest of
// the game would otherwise do lazily (loading the save, building a default profile, reading
// settings) has already happened, so the next scene appears fully formed instead of painting
// its own values first.
[DisallowMultipleComponent]
public sealed class GameBootstrap : MonoBehaviour
{
    [SerializeField] private GameContentCatalogSO contentCatalog;

    /// <summary>
    /// Run executes the steps in the order Awake adds them; ApplyAudioSettings normalises whichever
    /// profile the earlier steps left.
    /// </summary>
    private readonly List<Step> steps = new List<Step>();

    /// <summary>0 to 1, monotonic. Driven by step weight, not wall clock time.</summary>
    public float Progress { get; private set; }

    /// <summary>Human readable label for the current step, for the splash screen to show.</summary>
    public string Status { get; private set; } = "Preparing kitchen...";

    public bool IsComplete { get; private set; }

    /// <summary>True when a save existed before this bootstrap ran. Captured before
    /// LoadProfile, which would otherwise make this always true by the time anything asked.</summary>
    public bool HasSavedProfile { get; private set; }

    /// <summary>True only once the content catalog's validation has run without error.</summary>
    public bool ContentValid { get; private set; }

    /// <summary>The profile this bootstrap loaded or built.</summary>
    public RestaurantProfile Profile { get; private set; }

    public GameObject LoadingScreenPrefab { get; private set; }

    private void Awake()
    {
        // The weights sum to 1.0 (0.12 + 0.3 + 0.18 + 0.28 + 0.12), so each weight is directly
        // that step's share of the bar.
        steps.Add(new Step
        {
            Label = "Preparing kitchen...",
            Weight = 0.12f,
            Action = WarmRuntime,
        });
        steps.Add(new Step
        {
            Label = "Reading restaurant profile...",
            Weight = 0.3f,
            Action = LoadProfile,
        });
        steps.Add(new Step
        {
            Label = "Syncing with the restaurant network...",
            Weight = 0.18f,
            Async = SyncProfile,
        });
        steps.Add(new Step
        {
            Label = "Validating content database...",
            Weight = 0.28f,
            Action = ValidateContent,
        });
        steps.Add(new Step
        {
            Label = "Applying audio settings...",
            Weight = 0.12f,
            Action = ApplyAudioSettings,
        });
    }

    public IEnumerator Run()
    {
        Progress = 0f;
        IsComplete = false;

        var total = 0f;
        foreach (var step in steps)
        {
            total += step.Weight;
        }

        // Guards the division below when there are no steps or only zero weights.
        if (total <= 0f)
        {
            total = 1f;
        }

        var completed = 0f;

        foreach (var step in steps)
        {
            Status = step.Label;
            yield return null; // Let the label render before potentially slow work.

            if (step.Async != null)
            {
                // Async work is polled one frame at a time, so the splash keeps rendering while it
                // runs.
                yield return WaitFor(step);
                completed += step.Weight;
                // For example, after the first three steps completed is 0.6, so the bar reads 0.6.
                Progress = Mathf.Clamp01(completed / total);
                yield return null;
                continue;
            }

            RunStep(step);
            completed += step.Weight;
            Progress = Mathf.Clamp01(completed / total);
            yield return null;
        }

        // Forced to exactly 1 regardless of float rounding in the sum.
        Progress = 1f;
        IsComplete = true;
        Status = "Ready!";
    }

    private void RunStep(Step step)
    {
        // A throwing step is logged and skipped, so the remaining steps still run and IsComplete
        // is always reached.
        try
        {
            step.Action?.Invoke();
        }
        catch (Exception exception)
        {
            Debug.LogError($"GameBootstrap step '{step.Label}' failed: {exception.Message}", this);
        }
    }

    private IEnumerator WaitFor(Step step)
    {
        Task pending = null;
        try
        {
            // A delegate that throws before returning a task is logged here; a task that faults is
            // logged after polling.
            pending = step.Async();
        }
        catch (Exception exception)
        {
            Debug.LogError(
                $"GameBootstrap step '{step.Label}' failed: {exception.Message}",
                this);
        }

        while (pending != null && !pending.IsCompleted) yield return null;
        if (pending != null && pending.IsFaulted)
        {
            Debug.LogError(
                $"GameBootstrap step '{step.Label}' failed: {pending.Exception?.GetBaseException().Message}",
                this);
        }
    }

    private async Task SyncProfile()
    {
        await CloudProfileSync.ReconcileAsync();
        // The profile is re-read because reconciliation may change what ProfileService holds;
        // HasSavedProfile keeps what LoadProfile captured before this bootstrap wrote anything.
        Profile = ProfileService.Current;
    }

    private void WarmRuntime()
    {
        // Reduce first touch cost for the scene we are about to load immediately after.
        Directory.CreateDirectory(Application.persistentDataPath);
        // Resources.Load returns null when the asset is absent, so users of this prefab must
        // handle null.
        LoadingScreenPrefab = Resources.Load<GameObject>("UI/LoadingScreen");
    }

    private void LoadProfile()
    {
        Func<RestaurantProfile> createProfile = null;
        if (contentCatalog != null && contentCatalog.balance != null)
        {
            createProfile = contentCatalog.balance.CreateProfile;
        }

        HasSavedProfile = ProfileService.HasSavedProfile;

        Profile = ProfileService.Initialize(createProfile);
    }

    private void ValidateContent()
    {
        if (contentCatalog == null)
        {
            ContentValid = false;
            Debug.LogError(
                "GameBootstrap has no content catalog assigned, so the splash cannot validate the database.",
                this);
            return;
        }

        contentCatalog.ValidateContent();
        // Only set when ValidateContent returns; a throw leaves it false, and RunStep logs it.
        ContentValid = true;
    }

    private void ApplyAudioSettings()
    {
        // Normalize() is defensive against corrupt or hand-edited settings.
        Profile?.settings?.Normalize();
    }

    /// <summary>
    /// A step sets either Action or Async; when both are set, Run uses only Async.
    /// </summary>
    private struct Step
    {
        public string Label;
        public float Weight;
        public Action Action;
        public Func<Task> Async;
    }
}

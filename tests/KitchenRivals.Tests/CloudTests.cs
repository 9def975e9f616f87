using System;
using System.IO;
using System.Threading.Tasks;
using KitchenRivals.Cloud;
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using UnityEngine;
using Xunit;

/// <summary>
/// The cloud jobs of part 002 against the Unity Gaming Services stand-in. Each test has its own services
/// folder (KR_SERVICES_DIR) and one save folder (KR_DATA_DIR) per device it launches.
/// </summary>
public class CloudTests : GameTest
{
    public CloudTests() { Launch("device-a"); }

    /// <summary>A new play session on a device with its own save folder; the live profile is read from it.</summary>
    void Launch(string device)
    {
        UseDataDir(device);
        StandIn.Reset();
        ProfileService.Initialize(null);
    }

    /// <summary>The splash as the game runs it: load the save, reconcile with the cloud, validate, apply settings.</summary>
    static RestaurantProfile Boot()
    {
        var boot = SceneKit.Add<GameBootstrap>("GameBootstrap").Set("contentCatalog", DefaultContent.Build().catalog);
        boot.StartCoroutine(boot.Run());
        for (int i = 0; i < 100 && !boot.IsComplete; i++) StandIn.Frame();
        Assert.True(boot.IsComplete && CloudProfileSync.Reconciled);
        return boot.Profile;
    }

    /// <summary>Runs frames until what is in flight has landed: the services answer in a later frame.</summary>
    static void Settle()
    {
        for (int i = 0; i < 30; i++) StandIn.Frame();
    }

    static RestaurantProfile CloudCopy()
    {
        Settle();
        Task<string> pull = CloudProfileStore.PullAsync();
        Settle();
        Assert.True(ProfileRepository.TryLoadJson(pull.Result, out var profile));
        return profile;
    }

    [Fact]
    public void ASaveMadeThroughTheRepositoryReachesCloudSave()
    {
        RestaurantProfile profile = Boot();
        profile.coins = 321;
        ProfileService.Repository.Save(profile);
        // The next save carries the write lock the previous one returned.
        profile.coins = 654;
        ProfileService.Repository.Save(profile);

        Assert.Equal(654, CloudCopy().coins);
    }

    [Fact]
    public void AFreshInstallAdoptsTheCloudCopyAndALocalSaveIsPushedOverIt()
    {
        RestaurantProfile first = Boot();
        first.coins = 777;
        first.restaurantName = "Blue Fig";
        ProfileService.Save(first);
        Settle();

        Launch("device-b");
        Assert.False(ProfileService.HasSavedProfile);
        RestaurantProfile adopted = Boot();
        Assert.Equal(777, adopted.coins);
        Assert.False(UnityEngine.Object.FindAnyObjectByType<GameBootstrap>().HasSavedProfile); // none before the splash ran
        Assert.Equal("Blue Fig", ProfileService.Repository.LoadOrCreate().DisplayName);

        // A device with a save of its own keeps it and overwrites the cloud copy (from another session,
        // so its first write holds no lock and has to heal the conflict).
        Launch("device-c");
        ProfileService.Current.coins = 5;
        ProfileService.Save(ProfileService.Current);
        Assert.Equal(5, Boot().coins);
        Assert.Equal(5, CloudCopy().coins);
    }

    [Fact]
    public void ADamagedSaveIsNoSaveSoTheCloudCopyIsAdoptedElseNothingIsOfferedToContinue()
    {
        File.WriteAllText(ProfileRepository.FilePath, "{ not a profile");
        Boot();
        Assert.False(ProfileService.HasSavedProfile); // what Continue asks

        Launch("device-b");
        RestaurantProfile other = Boot();
        (other.restaurantName, other.currentDay, other.coins) = ("Blue Fig", 3, 777);
        ProfileService.Save(other);
        Settle();

        Launch("device-a");
        RestaurantProfile adopted = Boot();
        Assert.Equal(("Blue Fig", 3, 777), (adopted.restaurantName, adopted.currentDay, adopted.coins));
        Assert.Equal(777, CloudCopy().coins);
    }

    [Fact]
    public void TheDaysScoreIsSubmittedOncePerDayAndTheStandingsRankThePlayer()
    {
        RestaurantProfile profile = Boot();
        profile.restaurantName = "Blue Fig";
        profile.culinaryPrestige = 0.6f;
        profile.citizenPreference = 0.8f;
        ProfileService.Save(profile);
        Settle();
        // Saved again on the same day: the score posted for the day stands.
        profile.culinaryPrestige = 0.2f;
        ProfileService.Save(profile);

        Settle();
        CloudRankings.RefreshAsync(true);
        Settle();
        CloudRankingEntry entry = Assert.Single(CloudRankings.Entries);
        Assert.Equal((1, "Blue Fig", true), (entry.rank, entry.displayName, entry.isPlayer));
        Assert.Equal(0.7f, entry.rankingScore, 4);
        Assert.Equal(1, profile.neighborhoodRank);

        profile.currentDay = 2;
        ProfileService.Save(profile);
        Settle();
        CloudRankings.RefreshAsync(true);
        Settle();
        Assert.Equal(0.5f, Assert.Single(CloudRankings.Entries).rankingScore, 4);
    }

    [Fact]
    public void AnUnreachableServiceKeepsTheLocalSaveAndTheNextSaveSignsInAgain()
    {
        ProfileService.Current.coins = 5;
        ProfileService.Save(ProfileService.Current);
        Environment.SetEnvironmentVariable("KR_SERVICES_OFFLINE", "1");

        RestaurantProfile profile = Boot();
        Assert.Equal(5, profile.coins);
        Assert.False(CloudIdentity.IsReady);

        // Back online: the failed sign-in left the door open, so the next save reaches the cloud.
        Environment.SetEnvironmentVariable("KR_SERVICES_OFFLINE", null);
        profile.coins = 6;
        ProfileService.Save(profile);
        Assert.Equal(6, CloudCopy().coins);
    }
}

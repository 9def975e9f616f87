/*
 * Checks ProfileService and ProfileRepository against a save folder that starts empty. It covers a
 * full profile surviving a save and a read, save copies the checks refuse, and the fallback to a
 * balance factory when nothing is saved. It also covers audio settings kept across a restart, and
 * a held profile keeping a purchase that another caller wrote. A restart is played by calling
 * Initialize again on the same folder after the live profile has been changed in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using UnityEngine;
using Xunit;

public class PersistenceTests : GameTest
{
    public PersistenceTests()
    {
        // A fresh install in an empty folder: the live profile starts over.
        ProfileService.Initialize(null);
    }

    [Fact]
    public void ASavedProfileReadsBackWithEveryField()
    {
        // Every field has a non-default value, so a field lost in the round trip shows up in the
        // JSON comparison.
        var saved = new RestaurantProfile
        {
            coins = 1234, currentDay = 7, neighborhoodRank = 3, culinaryPrestige = 0.4f, citizenPreference = 0.6f, michelinStars = 2,
            selectedLocationId = "harbor",
            locationPerks = new LocationPerksState
            {
                locationId = "harbor", displayName = "Harbor", districtName = "Docks", socialTier = 2, populationMultiplier = 1.2f,
                maxConcurrentOrders = 4, tipMultiplier = 1.5f, patienceMultiplier = 0.9f, definitionRevision = 3,
                rushWaves = { new LocationRushWaveState { startTimeNormalized = 0.25f, durationSeconds = 60f, orderRateMultiplier = 2f } }
            },
            settings = new GameSettingsState { masterVolume = 0.5f, musicVolume = 0.25f, soundEffectsVolume = 0.75f, tutorialEnabled = false },
            unlockedRecipeIds = { "soup" },
            menu = { new MenuItemState { recipeId = "soup", price = 12, enabled = true } },
            ownedUpgradeIds = { "oven" },
            employees = { new EmployeeState { instanceId = "e1", employeeDefinitionId = "ana", assignedRole = StaffRole.Maitre } },
            placedEquipment = { new PlacedEquipmentState { instanceId = "stove-1", equipmentId = "stove", gridX = 2, gridY = 3, quarterTurns = 1 } },
            ownedEquipmentIds = { "stove" },
            layoutGridVersion = 3,
            layoutZones = { new LayoutZoneCell { x = 1, y = 2, type = LayoutZoneType.Queue } },
            completedTutorialSteps = { "city-welcome" },
            restaurantName = "Blue Fig",
            branding = new RestaurantBrandingState { colorKey = "ocean", logoKey = "logo4" },
        };
        // The export is taken before saving and serves as the reference the read-back copy must
        // match.
        string expected = ProfileService.Repository.ExportJson(saved);

        ProfileService.Save(saved);
        // Unsaved edits on the live profile, which the next read replaces with the save.
        RestaurantProfile live = ProfileService.Current;
        live.coins = 0;
        live.menu = new List<MenuItemState>();
        live.settings = null;
        RestaurantProfile read = ProfileService.Read(ProfileService.Repository);

        // Read fills the live profile in place instead of handing out a new object, so anyone
        // holding Current sees the save.
        Assert.Same(live, read);
        Assert.True(ProfileService.HasSavedProfile);
        Assert.Equal(expected, ProfileService.Repository.ExportJson(read));
        // The enums are checked by value as well as through the JSON.
        Assert.Equal(StaffRole.Maitre, read.employees[0].assignedRole);
        Assert.Equal(LayoutZoneType.Queue, read.layoutZones[0].type);
    }

    [Theory]
    [InlineData("")]
    [InlineData("{ not json")]
    [InlineData("null")]
    [InlineData("{\"coins\":10,\"currentDay\":0}")]
    [InlineData("{\"coins\":10,\"menu\":null}")]
    public void ACopyFailingTheSaveChecksIsRefused(string json)
    {
        // A refused copy yields no profile at all, not a partial one.
        Assert.False(ProfileRepository.TryLoadJson(json, out RestaurantProfile refused));
        Assert.Null(refused);

        // The same copy as the save on disk: the game starts a new profile instead.
        var balance = ScriptableObject.CreateInstance<GameBalanceSO>();
        File.WriteAllText(ProfileRepository.FilePath, json);
        // Initialize refuses the same text on disk and falls back to the factory, so the coins are
        // the balance's starting amount.
        RestaurantProfile started = ProfileService.Initialize(balance.CreateProfile);
        Assert.Equal(balance.startingCoins, started.coins);
    }

    [Fact]
    public void AFreshInstallBuildsTheBalanceProfileWithoutWritingIt()
    {
        var balance = ScriptableObject.CreateInstance<GameBalanceSO>();
        ProfileService.Configure(balance.CreateProfile);
        // AudioMixerService configures null when it has no catalog; the factory must stay.
        ProfileService.Configure(null);

        // A null argument uses the factory configured earlier; the coins show it survived
        // Configure(null), and HasSavedProfile shows the new profile was not written.
        RestaurantProfile profile = ProfileService.Initialize(null);

        Assert.Equal(balance.startingCoins, profile.coins);
        Assert.False(ProfileService.HasSavedProfile);
    }

    [Fact]
    public void AudioSettingsChangedInTheMenuSurviveARestart()
    {
        ProfileService.Save(new RestaurantProfile { coins = 40 });
        var audio = new GameObject("Audio").AddComponent<AudioMixerService>();
        // The effects volume of 2 comes back as 1 after the restart.
        audio.SetVolumes(0.5f, 0.25f, 2f);
        audio.Save();

        // A restart: the in-memory settings are gone and the bootstrap loads the save again.
        ProfileService.Current.settings = new GameSettingsState();
        // The profile read back holds both the coins saved before and the volumes written by the
        // audio service.
        RestaurantProfile restarted = ProfileService.Initialize(null);

        Assert.Equal(40, restarted.coins);
        Assert.Equal(0.5f, restarted.settings.masterVolume);
        Assert.Equal(0.25f, restarted.settings.musicVolume);
        Assert.Equal(1f, restarted.settings.soundEffectsVolume);
    }

    [Fact]
    public void AScreenHoldingTheProfileKeepsAPurchaseCommittedElsewhere()
    {
        // The management adapter holds the live profile and saves it straight through the repository.
        var adapterPersistence = new ProfilePersistenceService(null, ProfileService.Repository, ProfileService.Current);
        var savedEvents = new List<RestaurantProfile>();
        // Saved is a static event, so the handler is removed in the finally block to keep later
        // saves out of this list.
        Action<RestaurantProfile> onSaved = savedEvents.Add;
        ProfileService.Saved += onSaved;
        try
        {
            // CityManager.CommitProfile writes a staged copy after a purchase.
            var staged = JsonUtility.FromJson<RestaurantProfile>(JsonUtility.ToJson(ProfileService.Current));
            staged.selectedLocationId = "harbor";
            ProfileService.Write(ProfileService.Repository, staged);
            // The adapter saves the profile it holds after the staged copy was written; the
            // asserts show this keeps the harbor selection.
            adapterPersistence.Save();
        }
        finally
        {
            ProfileService.Saved -= onSaved;
        }

        Assert.Equal("harbor", adapterPersistence.Profile.selectedLocationId);
        Assert.Equal("harbor", ProfileService.Read(ProfileService.Repository).selectedLocationId);
        // One event comes from the staged write and one from the adapter's save, and the second
        // carries the adapter's own profile.
        Assert.Equal(2, savedEvents.Count);
        Assert.Same(adapterPersistence.Profile, savedEvents[1]);
    }
}

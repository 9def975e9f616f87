/*
 * Holds the player's volume settings and pushes them into the AudioMixer as decibel values. The
 * settings live on the delivery manager's profile when one is loaded; otherwise they live on a
 * menu profile that ProfileService attaches, using the catalog's profile factory. SetVolumes
 * stores and normalizes the values, marks them dirty and applies them at once. Save writes only
 * when dirty, and it runs on pause, quit and disable.
 */
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using UnityEngine;
using UnityEngine.Audio;

public sealed class AudioMixerService : MonoBehaviour
{
    [SerializeField] private AudioMixer mixer;
    [SerializeField] private DeliveryManager deliveryManager;
    [SerializeField] private GameContentCatalogSO contentCatalog;

    private RestaurantProfile menuProfile;
    private IProfileRepository repository;
    private bool dirty;

    /// <summary>
    /// A profile without settings gets a default GameSettingsState on first access, so later reads
    /// and writes all share that one object.
    /// </summary>
    public GameSettingsState Settings => Profile.settings ??= new GameSettingsState();

    private RestaurantProfile Profile
    {
        get
        {
            if (deliveryManager != null && deliveryManager.Profile != null)
            {
                return deliveryManager.Profile;
            }

            // The factory is null when the catalog or its balance is missing.
            ProfileService.Configure(contentCatalog != null && contentCatalog.balance != null
                ? contentCatalog.balance.CreateProfile
                : null);
            // Attach fills repository and menuProfile by reference, and later Save calls reuse
            // that repository.
            ProfileService.Attach(ref repository, ref menuProfile);
            return menuProfile;
        }
    }

    private void Start()
    {
        Apply();
    }

    public void SetVolumes(float master, float music, float effects)
    {
        Settings.masterVolume = master;
        Settings.musicVolume = music;
        Settings.soundEffectsVolume = effects;
        Settings.Normalize();
        dirty = true;
        Apply();
    }

    public void Apply()
    {
        Settings.Normalize();
        // Settings are still normalized when no mixer is assigned, so Save persists clamped values
        // either way.
        if (mixer == null) return;

        // The three names must match parameters exposed on the mixer asset.
        mixer.SetFloat(
            "MasterVolume",
            AudioVolume.ToDecibels(Settings.masterVolume));
        mixer.SetFloat(
            "MusicVolume",
            AudioVolume.ToDecibels(Settings.musicVolume));
        mixer.SetFloat(
            "SFXVolume",
            AudioVolume.ToDecibels(Settings.soundEffectsVolume));
    }

    public void Save()
    {
        if (!dirty) return;

        if (deliveryManager != null && deliveryManager.Profile != null)
        {
            ProfileService.Save(deliveryManager.Profile);
            dirty = false;
            return;
        }

        // The JSON round trip makes a separate settings object, so the profile that is written
        // does not share it with the live Settings.
        var settings = JsonUtility.FromJson<GameSettingsState>(
            JsonUtility.ToJson(Settings));
        // Re-reading the stored profile changes only the settings and keeps every other saved
        // field as stored.
        var profile = ProfileService.Read(repository);
        profile.settings = settings;
        ProfileService.Write(repository, profile);
        menuProfile = profile;
        dirty = false;
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused) Save();
    }

    private void OnApplicationQuit()
    {
        Save();
    }

    private void OnDisable()
    {
        Save();
    }
}

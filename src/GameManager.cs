/*
 * Runs one run's state: main menu, running, paused, or a result. Start picks the initial state
 * from mainMenuScene, hands itself to the menu, and subscribes to pause input and day completion.
 * An outcome from a completed day is parked in pendingResult. LateUpdate shows it once the result
 * modal can be opened. Every scene change saves the audio settings, closes both modal ids and
 * restores timeScale before loading.
 */
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using System;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    [SerializeField] private bool mainMenuScene;
    [SerializeField] private GameContentCatalogSO contentCatalog;
    [SerializeField] private DeliveryManager deliveryManager;
    [SerializeField] private GameInput input;
    [SerializeField] private RunMenuUI menu;
    [SerializeField] private AudioMixerService audioSettings;

    public GameRunState State { get; private set; }
    public bool CanContinue => ProfileService.HasSavedProfile;

    /// <summary>
    /// Holds a finished run's outcome until the result modal can claim the modal slot.
    /// </summary>
    private GameRunState? pendingResult;
    private const string PauseId = "PauseMenu";
    private const string ResultId = "RunEnd";

    private void Start()
    {
        State = mainMenuScene ? GameRunState.MainMenu : GameRunState.Running;
        if (mainMenuScene)
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
        menu.Initialize(this, audioSettings, mainMenuScene);
        if (input != null) input.OnPauseAction += Pause;
        if (deliveryManager != null) deliveryManager.OnDayCompleted += DayCompleted;
    }

    private void DayCompleted(object sender, DeliveryManager.OnDayCompletedEventArgs e)
    {
        // Evaluate returning Running means the run goes on, so only a result that ends the run is
        // stored.
        var outcome = RunOutcome.Evaluate(e.profile);
        if (outcome != GameRunState.Running)
        {
            pendingResult = outcome;
        }
    }

    private void LateUpdate()
    {
        // TryOpen fails while another modal, such as pause, is open. The result then waits and is
        // retried every frame.
        if (!pendingResult.HasValue || !GameplayModalPause.TryOpen(ResultId)) return;

        State = pendingResult.Value;
        pendingResult = null;
        menu.ShowResult(State, deliveryManager.Profile);
    }

    private void Pause(object sender, EventArgs e)
    {
        // While paused, the first press closes the settings panel if it is open, and the next
        // press resumes.
        if (State == GameRunState.Paused)
        {
            if (menu.SettingsOpen) menu.CloseSettings();
            else Resume();
            return;
        }
        else if (State == GameRunState.Running && !pendingResult.HasValue && GameplayModalPause.TryOpen(PauseId))
        {
            State = GameRunState.Paused;
            menu.ShowPause();
        }
    }

    public void ToggleMenu()
    {
        // Input during a scene load is ignored.
        if (SceneLoader.IsLoading) return;
        Pause(this, EventArgs.Empty);
    }

    /// <summary>Closes the menu directly from its own button, instead of routing through the pause event.</summary>
    public void Resume()
    {
        if (State != GameRunState.Paused) return;
        menu.Hide();
        GameplayModalPause.Close(PauseId);
        State = GameRunState.Running;
    }

    public void Continue()
    {
        if (CanContinue) LoadScene("CityScene");
    }

    public void NewGame()
    {
        // The current settings are saved to the existing profile before a new default profile
        // replaces it.
        audioSettings.Save();
        var profile = contentCatalog.balance.CreateProfile();

        // CreateProfile() hands back a fresh default, so the player's slider values are
        // copied in before the new profile is saved.
        profile.settings = JsonUtility.FromJson<GameSettingsState>(
            JsonUtility.ToJson(audioSettings.Settings));

        ProfileService.Save(profile);
        LoadScene("CityScene");
    }

    public void MainMenu()
    {
        MainMenuShortcut.ReturnToMainMenu();
    }

    private void LoadScene(string scene)
    {
        audioSettings.Save();
        GameplayModalPause.Close(PauseId);
        GameplayModalPause.Close(ResultId);
        // Time scale goes back to 1 so the next scene does not start on a stopped or scaled clock.
        Time.timeScale = 1f;
        SceneLoader.LoadScene(scene);
    }

    public void Quit()
    {
        audioSettings.Save();
        Application.Quit();
    }

    private void OnDestroy()
    {
        if (input != null) input.OnPauseAction -= Pause;
        if (deliveryManager != null) deliveryManager.OnDayCompleted -= DayCompleted;
        // Both ids are released here, so a destroyed manager leaves no modal of its own marked
        // open.
        GameplayModalPause.Close(PauseId);
        GameplayModalPause.Close(ResultId);
    }
}

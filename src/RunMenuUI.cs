/*
 * Drives a single menu panel used as main menu, pause menu and end-of-run result screen.
 * Initialize routes the buttons to the game manager, and three flags in Show pick which buttons
 * appear. The settings panel replaces this panel while open and restores it through a callback.
 */
using KitchenRivals.Simulation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class RunMenuUI : MonoBehaviour
{
    [SerializeField] private GameObject panel;
    [SerializeField] private TMP_Text title, detail;
    [SerializeField] private Button continueButton, newGameButton, resumeButton, settingsButton, mainMenuButton, quitButton;
    [SerializeField] private SettingsPanel settings;
    private GameManager manager;
    private AudioMixerService audioSettings;

    public bool SettingsOpen => settings.gameObject.activeSelf;

    public void Initialize(GameManager owner, AudioMixerService audio, bool mainMenu)
    {
        manager = owner; audioSettings = audio;
        // Listeners are added on each call, so Initialize is meant to run once per panel.
        continueButton.onClick.AddListener(manager.Continue);
        newGameButton.onClick.AddListener(manager.NewGame);
        resumeButton.onClick.AddListener(manager.Resume);
        mainMenuButton.onClick.AddListener(manager.MainMenu);
        quitButton.onClick.AddListener(manager.Quit);
        settingsButton.onClick.AddListener(OpenSettings);
        settings.gameObject.SetActive(false);
        if (mainMenu)
        {
            Show("KITCHEN RIVALS", "Cook. Build. Grow your restaurant.", true, false, false);
            // Continue is greyed out when there is nothing to continue, and focus goes to Continue
            // or New Game.
            continueButton.interactable = manager.CanContinue;
            (manager.CanContinue ? continueButton : newGameButton).Select();
        }
        else Hide();
    }

    private void Show(string heading, string description, bool main, bool paused, bool result)
    {
        title.text = heading; detail.text = description;
        // Main menu shows Continue, New Game, Settings and Quit; pause shows Resume, Settings,
        // Main Menu and Quit; result shows New Game and Main Menu.
        continueButton.gameObject.SetActive(main); newGameButton.gameObject.SetActive(main || result);
        resumeButton.gameObject.SetActive(paused); settingsButton.gameObject.SetActive(!result);
        mainMenuButton.gameObject.SetActive(!main); quitButton.gameObject.SetActive(!result); panel.SetActive(true);
    }
    public void ShowPause() { Show("PAUSED", "Your kitchen will wait.", false, true, false); resumeButton.Select(); }
    public void ShowResult(GameRunState state, RestaurantProfile profile)
    {
        Show(state == GameRunState.Championship ? "#1 IN THE NEIGHBORHOOD!" : "BANKRUPT",
            $"Day {Mathf.Max(1, profile.currentDay - 1)}  •  Rank #{profile.neighborhoodRank}\nCoins: {profile.coins}", false, false, true);
        newGameButton.Select();
    }
    private void OpenSettings()
    {
        panel.SetActive(false);
        // The back callback reopens this panel and returns focus to the Settings button.
        settings.Open(audioSettings, () => { panel.SetActive(true); settingsButton.Select(); });
    }
    public void CloseSettings() => settings.Close();
    public void Hide() => panel.SetActive(false);
}

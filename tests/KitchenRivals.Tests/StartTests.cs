/*
 * Runs the game from the splash scene to the main menu and checks the bootstrap's progress and
 * result, with the services reachable and unreachable. It also checks the Continue and New Game
 * buttons, and the settings and quit actions in the menu. Each call to Start loads the splash
 * again on the same save folder, so a second call plays a restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KitchenRivals.Persistence;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The start as the host runs it: the splash bootstrap, then the main menu.</summary>
public class StartTests : GameTest
{
    /// <summary>Starts the game as the host does and runs the splash until the main menu is up.</summary>
    static GameBootstrap Start(List<float> progress = null)
    {
        Scenes.Register();
        SceneManager.LoadScene(Scenes.Splash);
        Frames(1);
        var bootstrap = UnityEngine.Object.FindAnyObjectByType<GameBootstrap>();
        // Progress is recorded before each frame, and the loop stops once the main menu is active;
        // if 120 frames are not enough, the assert below fails.
        for (var i = 0; i < 120 && SceneManager.GetActiveScene().name != "MainMenuScene"; i++)
        {
            progress?.Add(bootstrap.Progress);
            StandIn.Frame();
        }
        Assert.Equal("MainMenuScene", SceneManager.GetActiveScene().name);
        // One more frame lets the menu run before its buttons are looked up.
        Frames(1);
        return bootstrap;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheSplashRunsEveryStepToReadyThenLoadsTheMainMenu(bool servicesUnreachable)
    {
        // "1" marks the services unreachable; the bootstrap must reach Ready either way.
        Environment.SetEnvironmentVariable("KR_SERVICES_OFFLINE", servicesUnreachable ? "1" : null);
        var progress = new List<float>();

        var bootstrap = Start(progress);

        Assert.True(bootstrap.IsComplete);
        Assert.Equal("Ready!", bootstrap.Status);
        Assert.Equal(1f, bootstrap.Progress);
        // Progress never moves backwards.
        Assert.Equal(progress.OrderBy(p => p), progress);
        Assert.Equal(6, progress.Distinct().Count()); // 0 and the end of each of the five steps
        Assert.True(bootstrap.ContentValid);
        Assert.False(bootstrap.HasSavedProfile);
        Assert.Same(ProfileService.Current, bootstrap.Profile);
        Assert.Equal(1, bootstrap.Profile.currentDay);
    }

    [Fact]
    public void ContinueIsOfferedOnlyOnceNewGameHasSavedAndOpensTheCity()
    {
        Start();
        // With nothing saved yet, Continue is disabled.
        Assert.False(Find("continueButton").GetComponent<Button>().interactable);

        Click("newGameButton");
        Assert.Equal("CityScene", SceneManager.GetActiveScene().name);
        Assert.True(ProfileService.HasSavedProfile);

        Start();
        Assert.True(Find("continueButton").GetComponent<Button>().interactable);
        Click("continueButton");
        Assert.Equal("CityScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void VolumesSetInSettingsSurviveARestartAndQuitEndsTheGame()
    {
        Start();
        Click("settingsButton");
        Find("musicSlider").GetComponent<Slider>().value = 0.3f;
        Click("backButton");

        Start();
        Click("settingsButton");
        // The value is compared to 3 decimals, and the label shows it as a percentage.
        Assert.Equal(0.3f, Find("musicSlider").GetComponent<Slider>().value, 3);
        Assert.Equal("30%", Text("musicValue"));
        Click("backButton");

        Click("quitButton");
        Assert.True(StandIn.QuitRequested);
    }
}

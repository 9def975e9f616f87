/*
 * Drives CityScene through InputStandIn, clicks on named objects and counted frames, then checks
 * on-screen text, transforms, cameras and the profile read back with Saved(). Each test starts
 * with Open, which writes a profile through ProfileService with the tutorial switch and an
 * optional owned location, saves it, loads the scene and runs two frames. The tests then go
 * through the prelude and tips, the map camera, buying and branding, switching between city and
 * restaurant, the dashboard, the layout editor, traffic and music, starting a day and pausing.
 * Open can run again inside a test to start over from a new saved profile.
 */
using System.Linq;
using KitchenRivals.Cloud;
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The city jobs in CityScene as the host builds it, driven by clicks, keys and the mouse.</summary>
public class CitySceneTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this runs before each one, ahead of any
    /// LoadScene by name.
    /// </summary>
    public CitySceneTests() { Scenes.Register(); }

    // ---- the scene as the main menu's New Game leaves it (tips off unless asked), optionally owning a property ----

    static void Open(bool tutorial = false, string owned = null)
    {
        // Initialize gets the balance's CreateProfile as its factory, and the profile it returns
        // is edited here before anything is saved.
        var profile = ProfileService.Initialize(Scenes.Catalog.balance.CreateProfile);
        profile.settings.tutorialEnabled = tutorial;
        // The id must match a catalog location, because First throws when none matches and the
        // test fails before the scene loads.
        if (owned != null)
        {
            profile.selectedLocationId = owned;
            // The perks are copied from that same catalog entry, so the owned location and its
            // perks always agree.
            profile.locationPerks = Scenes.Catalog.locations.First(l => l.id == owned).CreatePerksSnapshot();
        }
        // The profile is saved before LoadScene, so the scene starts from these settings and this
        // property.
        ProfileService.Save(profile);
        SceneManager.LoadScene("CityScene");
        // Two frames let the new scene's objects start and build their UI before the test searches
        // for them by name.
        Frames(2);
    }

    static bool Shown(string name) => Find(name) != null;

    /// <summary>A click on the layout grid cell (x, y) as the restaurant camera sees it.</summary>
    static void ClickCell(int x, int y, int button = 0)
    {
        // Cell (x, y) maps to screen pixel (660 + 60x, 360 + 60y), so cell (2, 2) is (780, 480)
        // and cell (8, 1) is (1140, 420).
        InputStandIn.SetMousePosition(new Vector2(660 + 60 * x, 360 + 60 * y));
        // Press and release fall in separate frames, so the scene reads a button going down and
        // then coming up.
        InputStandIn.SetMouseButton(button, true);
        Frames(1);
        InputStandIn.SetMouseButton(button, false);
        Frames(1);
    }

    static Transform MapCamera => Find("Map Camera").transform;

    /// <summary>
    /// The frame after the click lets the view switch take effect before the test checks the
    /// restaurant objects.
    /// </summary>
    static void EnterRestaurant() { Click("perspectiveToggleButton"); Frames(1); }

    // ---- jobs ----

    [Fact]
    public void ThePreludeRunsToItsEndThenTheTipsFollowTheirEvents()
    {
        Open(tutorial: true);
        Assert.Equal("1 / 4", Text("stepLabel"));
        // With tips on, the prelude opens on its first of four beats and holds time at zero until
        // it ends.
        Assert.Equal(0f, Time.timeScale);

        // Four advances step past the last beat, which closes the prelude and starts the city
        // tips.
        for (var beat = 0; beat < 4; beat++) Click("advanceButton");

        Assert.False(Shown("CityPrelude/panel"));
        Assert.Contains("Getting around Marisol", Text("CityTips/panel/titleText"));
        // Each tip waits for its own event: dismissing the welcome shows the property tip, and
        // selecting a location shows the buy tip.
        Click("dismissButton");
        Assert.Contains("Find a property", Text("CityTips/panel/titleText"));
        Click("maple-street");
        Assert.Contains("Buy your restaurant", Text("CityTips/panel/titleText"));
        // The buy tip is still open, so its step is not among the saved completed steps.
        Assert.Equal(new[] { "prelude-arrival", "prelude-rivals", "prelude-dream", "city-welcome", "city-select-location" },
            Saved().completedTutorialSteps);
    }

    [Fact]
    public void TheMapCameraFliesFramesAndFocusesOnALocation()
    {
        Open();
        var start = MapCamera.position;
        // Holding the right button lets the camera fly, and thirty frames of W must carry it more
        // than 10 units along its forward.
        InputStandIn.SetMouseButton(1, true);
        Hold(30, Key.W);
        InputStandIn.SetMouseButton(1, false);
        Frames(1);
        Assert.True(Vector3.Dot(MapCamera.position - start, MapCamera.forward) > 10f);

        // A look down that overshoots the pitch limit in one frame stops at the limit, still facing ahead.
        var ahead = MapCamera.forward;
        InputStandIn.SetMousePosition(new Vector2(960f, 540f));
        InputStandIn.SetMouseButton(1, true);
        Frames(1);
        // The mouse climbs 100 pixels a frame, from 440 to 40, which is more than the pitch limit
        // takes.
        for (var y = 440f; y >= 40f; y -= 100f) { InputStandIn.SetMousePosition(new Vector2(960f, y)); Frames(1); }
        InputStandIn.SetMouseButton(1, false);
        // A forward y below -0.98 means the camera looks almost straight down, and the positive
        // dot with the old forward shows it did not flip past vertical.
        Assert.True(MapCamera.forward.y < -0.98f && Vector3.Dot(MapCamera.forward, ahead) > 0f);

        Hold(1, Key.F);
        // F frames the world origin, so the view must point at it to within about 8 degrees.
        Assert.True(Vector3.Dot(MapCamera.forward, (Vector3.zero - MapCamera.position).normalized) > 0.99f);

        // A wheel notch toward the user dollies back along the view by 12% of the distance to the framed point.
        var framed = MapCamera.position;
        InputStandIn.Scroll(-1f);
        Frames(1);
        // The framed point is the origin, so the distance is framed.magnitude: at 50 units, one
        // notch backs the camera 6 units, a dot of -6 checked to two decimals.
        Assert.Equal(-0.12f * framed.magnitude, Vector3.Dot(MapCamera.position - framed, MapCamera.forward), 2);

        Click("maple-street");
        Assert.Equal("LOCATE ON MAP", Text("focusButton/Label"));
        Click("focusButton");
        // After 180 frames of flight the camera must be within one unit of (0, 26, -48), and the
        // dossier panel must be closed by then.
        Frames(180);
        Assert.True((MapCamera.position - new Vector3(0f, 26f, -48f)).magnitude < 1f);
        Assert.False(Shown("rootPanel"));
    }

    [Fact]
    public void APinOpensTheDossierWithPriceTierAndPerks()
    {
        Open();
        Click("harbor-view/LocationPin/PinCard");

        Assert.Equal("HARBOR VIEW", Text("rootPanel/titleText"));
        Assert.Equal("PURCHASE PRICE: $4000 COINS", Text("rootPanel/priceText"));
        Assert.Contains("Luxury Elite", Text("socialTierText"));
        Assert.Contains("Tips 2.0x | Delay Tolerance 0.6x", Text("tipsToleranceText"));
        // The fresh profile holds 2500 coins, less than the 4000 price, so the button names the
        // price and stays disabled.
        Assert.Equal("INSUFFICIENT COINS ($4000)", Text("buyButtonText"));
        Assert.False(Find("buyButton").GetComponent<Button>().interactable);
    }

    [Fact]
    public void BuyingIsRefusedWhileCoinsAreShortThenTheBoughtPropertyIsBrandedOnPinsAndHud()
    {
        Open();
        var city = UnityEngine.Object.FindAnyObjectByType<CityManager>();
        // Calling BuyLocation directly gets past the disabled button, and the refusal must leave
        // 2500 coins and no selected location.
        city.BuyLocation(Scenes.Catalog.locations.First(l => l.id == "harbor-view"));
        Assert.Equal(2500, Saved().coins);
        Assert.Equal("", Saved().selectedLocationId);

        Click("campus-corner");
        Click("buyButton");
        // The drop from 2500 to 1600 shows that campus-corner costs 900, and a successful buy
        // opens the branding modal.
        Assert.Equal(1600, Saved().coins);
        Assert.True(Shown("BrandingModal/panel"));
        InputStandIn.TypeText("Blue Fig Bistro");
        Click("Swatch_ocean");
        Click("Logo_logo4");
        // The preview glyph takes its letters from the typed name, and Enter confirms the modal.
        Assert.Equal("BF", Text("previewGlyph"));
        Hold(1, Key.Enter);

        var saved = Saved();
        Assert.Equal(("Blue Fig Bistro", "ocean", "logo4"), (saved.restaurantName, saved.branding.colorKey, saved.branding.logoKey));
        Assert.Equal("Blue Fig Bistro", Text("restaurantNameText"));
        Assert.Equal(RestaurantBranding.Color("ocean"), Find("restaurantNameText").GetComponent<TMP_Text>().color);
        // The apron colour is set through a MaterialPropertyBlock, so the test reads the
        // renderer's block and not its material.
        var apron = new MaterialPropertyBlock();
        Find("Apron").GetComponent<MeshRenderer>().GetPropertyBlock(apron);
        Assert.Equal(RestaurantBranding.Color("ocean"), apron.GetColor("_ClothesColor"));

        // Back on the map, the owned pin shows the brand name in capitals and OWNED where a price
        // would be.
        Click("perspectiveToggleButton");
        Assert.Equal("BLUE FIG BISTRO", Text("campus-corner/LocationPin/PinCard/NameText"));
        Assert.Equal("OWNED", Text("campus-corner/LocationPin/PinCard/PriceText"));
    }

    [Fact]
    public void EnteringTheRestaurantAndLeavingSwitchTheRootsAndTheHud()
    {
        Open(owned: "maple-street");
        // With a property owned, the scene opens on the city root and its overview HUD, and the
        // restaurant root and top bar stay hidden.
        Assert.True(Shown("City") && !Shown("Restaurant") && Shown("cityOverviewHud") && !Shown("topBarData"));
        Assert.Equal("ENTER RESTAURANT", Text("perspectiveButtonText"));

        Click("cityEnterRestaurantButton");
        Assert.True(!Shown("City") && Shown("Restaurant") && !Shown("cityOverviewHud") && Shown("topBarData") && Shown("managementDock"));
        Assert.Equal("CITY MAP", Text("perspectiveButtonText"));
        // Camera.main follows whichever of the two cameras the current view has turned on.
        Assert.Same(Find("Restaurant Camera").GetComponent<Camera>(), Camera.main);

        Click("perspectiveToggleButton");
        Assert.True(Shown("City") && !Shown("Restaurant") && Shown("cityOverviewHud") && !Shown("managementDock"));
        Assert.Same(Find("Map Camera").GetComponent<Camera>(), Camera.main);
    }

    [Fact]
    public void TheDashboardTabsActAndTheHubShowsOnePanelAtATime()
    {
        Open(owned: "maple-street");
        EnterRestaurant();
        Click("menuPricingButton");
        Assert.Equal("MENU PLANNING", Text("StaffManagement/panel/titleText"));
        // The menu spans pages, so NextPageRows moves to the next page and adds its first row,
        // which lets the mega burger be found on either page.
        Assert.Contains("MEGA BURGER", Text("Row0/details") + Text("Row1/details") + Text("Row2/details") + NextPageRows());

        Click("Tab_OVERVIEW");
        Assert.Contains("NEIGHBORHOOD STANDINGS", Text("Row1/details"));
        Assert.Contains("YOU", Text("Row1/details"));

        Click("Tab_STAFF");
        // The first click on the card hires into Chef, and a second click on the same card changes
        // the role.
        Click("StaffCard/actionButton");
        var hired = Assert.Single(Saved().employees).assignedRole;
        Assert.EndsWith(" hired as Chef.", Text("StaffManagement/panel/messageText"));
        Click("StaffCard/actionButton");
        Assert.NotEqual(hired, Saved().employees[0].assignedRole);
        Assert.StartsWith("Now working as ", Text("StaffManagement/panel/messageText"));
        // With one employee hired, the next card reports that staff capacity is reached.
        Assert.Equal("Staff capacity reached", Text("StaffCard_1/statusText"));

        Click("Tab_PROPERTIES");
        Assert.Contains("[OPERATING]", Text("Row1/details"));

        Click("Tab_UPGRADES");
        // Buying the first upgrade row adds better-pans to the saved upgrades.
        Click("Row0/primaryButton");
        Assert.Contains("better-pans", Saved().ownedUpgradeIds);
        Click("StaffManagement/panel/closeButton");

        Click("OpenStaffModal");
        Click("OpenUpgradesModal");
        // Opening the upgrades modal hides the staff modal, and the hub's coin text matches the
        // saved coins.
        Assert.True(Shown("CityManagementHub/upgradesModal") && !Shown("CityManagementHub/staffModal"));
        Assert.Equal("$" + Saved().coins, Text("CityManagementHub/coinsText"));
    }

    static string NextPageRows()
    {
        // This clicks the page button as a side effect, so NextPageRows must be called after the
        // first-page rows are read.
        Click("nextPageButton");
        return Text("Row0/details");
    }

    [Fact]
    public void TheTrendsBoardShowsTodaysTrendAndTheLeaderboardStandings()
    {
        Open(owned: "maple-street");
        // SubmitAsync is not awaited, so its result lands in later frames along with the
        // leaderboard refresh.
        CloudRankings.SubmitAsync(new RestaurantProfile { restaurantName = "Rival Diner", culinaryPrestige = 0.9f, citizenPreference = 0.9f });
        EnterRestaurant();
        Click("trendsRivalsButton");
        Assert.Equal("FRESH WAVE", Text("trendNameText"));
        Assert.Equal("+40% DEMAND", Text("trendBoostText"));
        Assert.Contains("3 menu item", Text("trendBodyText"));

        // The leaderboard answers in a later frame and the open board redraws.
        Frames(10);
        Assert.Equal("YOU ARE RANKED #1 OF 1", Text("playerRankText"));
        Assert.Contains("YOU", Text("standingsText"));
    }

    [Fact]
    public void TheLayoutEditorBuysMovesRotatesSellsAndPaintsAndTheSaveKeepsIt()
    {
        Open(owned: "maple-street");
        EnterRestaurant();
        Click("editLayoutButton");

        // Picking the stove from the catalog starts a placement, and each ClickCell after it tries
        // to put the stove down.
        Click("Catalog_stove/button");
        // Cell (2, 2) already holds the saved stove, so placing there is refused as an overlap.
        ClickCell(2, 2);
        Assert.Contains("overlaps", Text("messageText"));
        // Nothing goes on the crates, the plates or the trash (cell (x, y) stands at (-4.5 + 1.5x, -8 + 1.5y)).
        foreach (var name in Scenes.Content.crates.Select(c => c.name).Append("PlatesCounter").Append("TrashCounter"))
        {
            var at = Find(name + "_1").transform.position;
            // This inverts the cell formula, so a counter at x 3 and z -5 gives cell ((3 + 4.5) /
            // 1.5, (-5 + 8) / 1.5) = (5, 2).
            ClickCell(Mathf.RoundToInt((at.x + 4.5f) / 1.5f), Mathf.RoundToInt((at.z + 8f) / 1.5f));
            Assert.Contains("must fit inside the kitchen grid", Text("messageText"));
        }
        ClickCell(8, 1);
        // Cell (8, 1) is free and inside the grid, so the stove is bought and coins fall from 2500
        // to 2100.
        Assert.Equal(2100, Saved().coins);

        // Clicking (0, 2) picks up the counter there, R turns it one quarter, and clicking (8, 3)
        // drops it with quarterTurns 1.
        ClickCell(0, 2);
        Hold(1, Key.R);
        ClickCell(8, 3);
        Assert.Contains(Saved().placedEquipment, e => e.instanceId == "counter-scene-0" && e.gridX == 8 && e.gridY == 3 && e.quarterTurns == 1);

        ClickCell(6, 4);
        Click("sellButton");
        // The item at (6, 4) is required equipment, so selling it is refused with this message.
        Assert.Equal("This equipment is required for service.", Text("messageText"));
        ClickCell(5, 2);
        Click("sellButton");
        // Whatever stands at (5, 2) sells for 60, taking coins from 2100 to 2160.
        Assert.Equal(2160, Saved().coins);

        Click("paintDiningButton");
        ClickCell(9, 5);
        Assert.Contains(Saved().layoutZones, z => z.x == 9 && z.y == 5 && z.type == LayoutZoneType.Dining);

        // Reloading the scene rebuilds the restaurant from the save, so everything asserted below
        // comes from what the editor stored.
        SceneManager.LoadScene("CityScene");
        Frames(2);
        EnterRestaurant();
        Assert.True(Shown("Stove (Restored)"));
        // Cell (8, 3) is (-4.5 + 12, -8 + 4.5) = (7.5, -3.5), where the moved counter now stands,
        // and ClearCounter_2 is no longer built.
        Assert.Equal(new Vector3(-4.5f + 12f, 0f, -8f + 4.5f), Find("Kitchen/ClearCounter_1").transform.position);
        Assert.False(Shown("Kitchen/ClearCounter_2"));
    }

    [Fact]
    public void TrafficStopsAtTheRedSignalThenDrivesOnAndTheCityMusicLoops()
    {
        Open(owned: "maple-street");
        var car = Find("Car_1").transform;
        // After 8 * 60 frames the car must be waiting between x 50 and 52, while the crossing lens
        // glows with its red colour times 2.4.
        for (var i = 0; i < 8 * 60; i++) StandIn.Frame();
        Assert.InRange(car.position.x, 50f, 52f);
        var lens = new MaterialPropertyBlock();
        Find("Lens_X").GetComponent<MeshRenderer>().GetPropertyBlock(lens);
        Assert.Equal(new Color(1f, 0.13f, 0.13f, 1f) * 2.4f, lens.GetColor("_EmissionColor"));
        for (var i = 0; i < 8 * 60; i++) StandIn.Frame();
        // Another 8 * 60 frames must take the car past x 60 or z 61, whichever way it turns.
        Assert.True(car.position.x > 60f || car.position.z > 61f);

        var music = Find("CityMusic").GetComponent<AudioSource>();
        Assert.True(music.isPlaying && music.loop);
        Assert.Equal(Scenes.Content.audioClipRefs.cityMusic, music.clip);
        EnterRestaurant();
        Click("perspectiveToggleButton");
        // The city music keeps playing, and keeps looping, across a trip into the restaurant and
        // back.
        Assert.True(music.isPlaying);
    }

    [Fact]
    public void AServiceDayIsRefusedWithoutAPropertyElseTheGameSceneLoads()
    {
        Open();
        Assert.False(Find("perspectiveToggleButton").GetComponent<Button>().interactable);
        // Even with the restaurant view forced open, the day needs an owned property.
        UnityEngine.Object.FindAnyObjectByType<CityCameraController>().SetPerspective(KitchenRivals.UI.CityCameraPerspective.ZoomInRestaurant, Vector3.zero);
        UnityEngine.Object.FindAnyObjectByType<CityManager>().StartServiceDay();
        Frames(1);
        // A frame later the scene must still be CityScene, because no day starts without an owned
        // property.
        Assert.Equal("CityScene", SceneManager.GetActiveScene().name);

        // Open runs again in the same test and replaces the save with one that owns maple-street.
        Open(owned: "maple-street");
        EnterRestaurant();
        Click("openRestaurantButton");
        Frames(1);
        Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ThePauseMenuOpensAndResumesInTheCity()
    {
        Open();
        // Escape opens the run menu as a pause and stops time, and resuming hides it and restores
        // a time scale of 1.
        Hold(1, Key.Escape);
        Assert.Equal("PAUSED", Text("title"));
        Assert.Equal(0f, Time.timeScale);
        Click("resumeButton");
        Assert.False(Shown("RunMenu/panel"));
        Assert.Equal(1f, Time.timeScale);
    }
}

/*
 * Plays GameScene by key presses, clicks and stepped time: Open saves a profile that owns the
 * catalog's second location, with tips and any edits asked for, then loads the scene and runs one
 * frame. Use walks the chef to a counter, faces it and presses a key, while Seconds, RunUntil and
 * EndTheDay advance time and PlateFor puts a finished plate straight into the chef's hands. The
 * tests check movement and selection, cutting and frying, plate assembly, customer queues and
 * orders, the day clock and results, tips, pause, and the run's end screens against what the scene
 * shows, what is saved and which sounds played.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The kitchen and service jobs in GameScene as the host builds it, driven by keys and clicks.</summary>
public class GameSceneTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this runs before each one, ahead of the scene
    /// loads by name.
    /// </summary>
    public GameSceneTests() { Scenes.Register(); }

    // ---- the scene, as a player reaches it: a saved restaurant that owns a property ----

    static RestaurantProfile Open(bool tips = false, Action<RestaurantProfile> edit = null)
    {
        var profile = ProfileService.Initialize(Scenes.Catalog.balance.CreateProfile);
        var location = Scenes.Catalog.locations[1];
        profile.selectedLocationId = location.id;
        profile.locationPerks = location.CreatePerksSnapshot();
        profile.settings.tutorialEnabled = tips;
        // edit runs after the property is set and before the save, so a test can change the
        // layout, coins or staff the scene loads with.
        edit?.Invoke(profile);
        ProfileService.Save(profile);
        SceneManager.LoadScene("GameScene");
        StandIn.Frame();
        return profile;
    }

    static DeliveryManager Manager => DeliveryManager.Instance;
    static Player Chef => Player.Instance;

    static void Seconds(float seconds, float step = 1f / 60f)
    {
        // Time moves in slices of step seconds, so Seconds(3) with the default 1/60 runs about 180
        // frames.
        for (var t = 0f; t < seconds; t += step) StandIn.Frame(step);
    }

    static void RunUntil(Func<bool> done, float seconds = 60f)
    {
        // done is checked before every frame, and the limit counts 1/60 of a second per frame, so
        // a condition that never holds fails with "timed out".
        for (var t = 0f; t < seconds && !done(); t += 1f / 60f) StandIn.Frame();
        Assert.True(done(), "timed out");
    }

    static void EndTheDay()
    {
        // One second passes per frame while the day is in service, up to 400 frames, and the last
        // frame lets the results draw.
        for (var i = 0; i < 400 && Manager.DayPhase == BusinessDayPhase.Service; i++) StandIn.Frame(1f);
        StandIn.Frame();
    }

    static string[] Texts(string name) =>
        StandIn.AllGameObjects().Where(go => go.name == name && go.activeInHierarchy).Select(go => go.GetComponent<TMP_Text>().text).ToArray();

    static BaseCounter Counter(string name) => Find(name).GetComponent<BaseCounter>();
    /// <summary>
    /// A counter counts as selected when its Selected/Highlight child is active.
    /// </summary>
    static bool Highlighted(string counter) => Find(counter).transform.Find("Selected/Highlight").gameObject.activeSelf;
    static string Held() => Chef.GetKitchenObject()?.GetKitchenObjectSO().name;
    static string On(string counter) => Counter(counter).GetKitchenObject()?.GetKitchenObjectSO().name;
    /// <summary>
    /// A sound with no clip is listed as "-", so reading names never fails on a missing clip.
    /// </summary>
    static List<string> Sounds() => StandIn.PlayedSounds.Select(s => s.clip != null ? s.clip.name : "-").ToList();

    /// <summary>Walks up to the counter (the work row from the north, the back wall from the south, the delivery
    /// counter from the west), faces it, and presses the key.</summary>
    static void Use(string counter, Key key = Key.E)
    {
        var at = Counter(counter).transform.position;
        // The stand point depends on the counter's z: for example, the stove at (6, 0, -6.5) gives
        // a stand point of (6, 0, -3.5) and the S key, since -6.5 is below -4.
        var (stand, face) = at.z < -4f ? (new Vector3(at.x, 0f, -3.5f), Key.S)
            : at.z > 0f ? (new Vector3(at.x, 0f, at.z - 1.5f), Key.W) : (new Vector3(at.x - 1.5f, 0f, at.z), Key.D);
        Chef.transform.position = stand;
        Hold(1, face);
        // The highlight is checked before the action key, so a missed approach fails here and not
        // on the interaction that follows.
        Assert.True(Highlighted(counter));
        Hold(1, key);
    }

    static PlateKitchenObject PlateFor(RecipeSO recipe)
    {
        var plate = (PlateKitchenObject)KitchenObject.SpawnKitchenObject(Scenes.Content.plate, Chef);
        // The plate is spawned straight into the chef's hands and skips cooking, and each
        // ingredient must be accepted.
        foreach (var ingredient in recipe.kitchenObjectSOList) Assert.True(plate.TryAddIngredient(ingredient));
        return plate;
    }

    // ---- jobs ----

    [Fact]
    public void TheChefIsStoppedByACounterSlidesAlongItAndSelectsTheCounterItFaces()
    {
        Open();
        Chef.transform.position = new Vector3(-1.5f, 0f, -2f);
        // The chef starts at z -2 and walks south into the work row, stopping near z -3.5 and
        // facing the stove.
        Hold(30, Key.S);
        var z = Chef.transform.position.z;
        Assert.InRange(z, -3.56f, -3.4f);
        Assert.True(Highlighted("StoveCounter_1"));
        Assert.Contains(Sounds(), s => s.StartsWith("Footstep"));

        // Holding S and A slides the chef west along the counter with z unchanged to 3 decimals,
        // ending near x -3.
        Hold(13, Key.S, Key.A);
        Assert.Equal(z, Chef.transform.position.z, 3);
        Assert.InRange(Chef.transform.position.x, -3.2f, -2.8f);
        Hold(1, Key.S);
        Assert.True(Highlighted("CuttingCounter_1"));
        Assert.False(Highlighted("StoveCounter_1"));
    }

    [Fact]
    public void AnIngredientIsTakenPutDownPickedUpCutWithProgressAndTrashed()
    {
        Open();
        Use("TomatoCrate_1");
        Assert.Equal("Tomato", Held());
        Use("ClearCounter_1");
        Assert.Null(Held());
        Assert.Equal("Tomato", On("ClearCounter_1"));
        Use("ClearCounter_1");
        Assert.Equal("Tomato", Held());

        Use("CuttingCounter_1");
        var bar = Counter("CuttingCounter_1").transform.Find("ProgressBarUI/Bar").GetComponent<Image>();
        // Three presses of F cut the tomato: after the first the bar shows a third, and it hides
        // once the slices appear.
        Use("CuttingCounter_1", Key.F);
        Assert.True(bar.gameObject.activeInHierarchy);
        Assert.Equal(1f / 3f, bar.fillAmount, 2);
        Use("CuttingCounter_1", Key.F);
        Use("CuttingCounter_1", Key.F);
        Assert.Equal("TomatoSlices", On("CuttingCounter_1"));
        Assert.False(bar.gameObject.activeInHierarchy);

        Use("CuttingCounter_1");
        Use("TrashCounter_1");
        Assert.Null(Held());
        Assert.Null(Counter("TrashCounter_1").GetKitchenObject());
        var sounds = Sounds();
        Assert.Contains("ObjectPickup", sounds);
        Assert.Contains("ObjectDrop", sounds);
        // There is one chop sound per cut, three in all.
        Assert.Equal(3, sounds.Count(s => s.StartsWith("Chop")));
        Assert.Contains("Trash", sounds);
    }

    [Fact]
    public void APattyFriesThenBurnsAndABurgerIsAssembledOnAPlateFromTheStack()
    {
        Open();
        var stoveOn = Find("StoveCounter_1").transform.Find("StoveOnVisual").gameObject;
        var bar = Find("StoveCounter_1").transform.Find("ProgressBarUI/Bar").GetComponent<Image>();
        Use("MeatPattyUncookedCrate_1");
        Use("StoveCounter_1");
        Assert.True(stoveOn.activeSelf);
        Assert.Contains("StoveSizzle", Sounds()); // the sizzle loop of the stove
        // After about 3 seconds the bar is between half and 0.7, the patty is cooked by 5.5
        // seconds, and it has burned after 14 in all.
        Seconds(3f);
        Assert.InRange(bar.fillAmount, 0.5f, 0.7f);
        Seconds(2.5f);
        Assert.Equal("MeatPattyCooked", On("StoveCounter_1"));
        Seconds(8.5f);
        Assert.Equal("MeatPattyBurned", On("StoveCounter_1"));
        // Once the patty has burned the stove visual turns off and the bar hides.
        Assert.False(stoveOn.activeSelf);
        Assert.False(bar.gameObject.activeInHierarchy);
        Use("StoveCounter_1");
        Use("TrashCounter_1");

        Use("MeatPattyUncookedCrate_1");
        Use("StoveCounter_1");
        Seconds(5.5f);
        Use("PlatesCounter_1");
        Assert.Equal("Plate", Held());
        // The empty plate lifts the cooked patty off the stove, and the bread is then added while
        // the plate sits on ClearCounter_2 before the plate is picked up.
        Use("StoveCounter_1");
        Assert.Null(On("StoveCounter_1"));
        Use("ClearCounter_2");
        Use("BreadCrate_1");
        Use("ClearCounter_2");
        Use("ClearCounter_2");
        Assert.True(Chef.GetKitchenObject().TryGetPlate(out var plate));
        Assert.Equal(new[] { "MeatPattyCooked", "Bread" }, plate.GetKitchenObjectSOsList().Select(i => i.name));
        // One plate icon is active for each ingredient.
        Assert.Equal(2, plate.transform.Find("PlateIcons").Cast<Transform>().Count(icon => icon.gameObject.activeSelf));
    }

    [Fact]
    public void CustomersArriveQueueOrderWithATicketAndLeaveAngryWhenTheirOrderExpires()
    {
        Open();
        RunUntil(() => Manager.GetWaitingOrderPresentations().Count > 0, 20f);
        StandIn.Frame();
        var order = Manager.GetWaitingOrderPresentations()[0];
        // Single fails unless exactly one agent has ordered.
        var customer = UnityEngine.Object.FindObjectsByType<NpcAgent>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Single(a => a.HasOrdered);
        var counter = Counter("DeliveryCounter_1").transform.position;
        Assert.InRange(Vector3.Distance(customer.transform.position, counter), 1.5f, 3.5f);
        Assert.Contains(Texts("recipeNameText"), t => t.Contains(order.recipe.recipeName) && t.Contains(order.customerName));
        var mouth = customer.transform.Find("Head/Face/Mouth_C");
        Assert.True(mouth.localPosition.y < -0.15f); // delighted while the wait is fresh
        var patience = Find(order.id.ToString()).transform.Find("remainingTimeBar").GetComponent<Image>();
        // Waiting half the patience in 0.1-second steps leaves the patience bar near half full.
        Seconds(order.patienceSeconds / 2f, 0.1f);
        Assert.InRange(patience.fillAmount, 0.3f, 0.7f);

        RunUntil(() => !Manager.IsOrderWaiting(order.id), order.patienceSeconds);
        StandIn.Frame();
        Assert.StartsWith("CUSTOMER LEFT", Text("customerFeedbackText"));
        Assert.True(mouth.localPosition.y > -0.1f); // angry
        // The angry customer's object is destroyed within 10 seconds, and Unity's == treats a
        // destroyed object as null.
        RunUntil(() => customer == null, 10f);
    }

    [Fact]
    public void CustomersQueueOneBehindAnotherAlongTheLine()
    {
        Open();
        RunUntil(() => UnityEngine.Object.FindObjectsByType<NpcAgent>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Length >= 3, 30f);
        var spots = UnityEngine.Object.FindObjectsByType<NpcAgent>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Select(a => a.Target).ToArray();
        var counter = Counter("DeliveryCounter_1").transform.position;
        // Three agents hold three different spots, each 1.5 to 6 units east of the counter, and
        // the nearest spot is 1.6 to 1.8 away.
        Assert.Equal(3, spots.Distinct().Count());
        Assert.All(spots, spot => Assert.InRange(spot.x - counter.x, 1.5f, 6f));
        Assert.InRange(spots.Min(spot => Vector3.Distance(spot, counter)), 1.6f, 1.8f);
    }

    [Fact]
    public void TheCountersStandWhereTheSavedLayoutPutsThem()
    {
        Open();
        Assert.Contains(Saved().placedEquipment, state => state.instanceId == "stove-scene-0" && state.gridX == 2 && state.gridY == 2);

        // The second Open replaces the save: the cutting board moves to gridX 8 and a bought stove
        // is added at (7, 1).
        Open(edit: p =>
        {
            p.placedEquipment.Single(state => state.instanceId == "cutting-board-scene-0").gridX = 8;
            p.placedEquipment.Add(new PlacedEquipmentState { instanceId = "stove-bought", equipmentId = "stove", gridX = 7, gridY = 1 });
        });
        // From the cell formula (-4.5 + 1.5x, -8 + 1.5y), gridX 8 gives x 7.5, and cell (7, 1)
        // gives (6, -6.5).
        Assert.Equal(new Vector3(7.5f, 0f, -5f), Find("CuttingCounter_1").transform.position);
        var bought = Find("Stove (Restored)");
        Assert.Equal(new Vector3(6f, 0f, -6.5f), bought.transform.position);
        // The restored stove carries its own progress bar, just like the stove the scene builds.
        Assert.NotNull(bought.transform.Find("ProgressBarUI/Bar"));
    }

    [Fact]
    public void AMatchingPlateEarnsARewardAndFeedbackAndAWrongOneIsAWrongOrder()
    {
        Open();
        RunUntil(() => Manager.GetWaitingOrderPresentations().Count > 0, 20f);
        var order = Manager.GetWaitingOrderPresentations()[0];
        PlateFor(order.recipe);
        Use("DeliveryCounter_1");
        Assert.False(Manager.IsOrderWaiting(order.id));
        Assert.NotEqual("0.00", Text("dailyRewardAmountText"));
        // The delivery books exactly one like or one dislike.
        Assert.Equal(1, int.Parse(Text("dailyLikesText")) + int.Parse(Text("dailyDislikesText")));
        Assert.Matches("^(HAPPY CUSTOMER|MIXED REVIEW)\n<size=75%>" + order.customerName + ": ", Text("customerFeedbackText"));
        Assert.Contains("DeliverySuccess", Sounds());
        Assert.Equal(1, Manager.DailyLedger.correctOrders);

        var dislikes = int.Parse(Text("dailyDislikesText"));
        // A Mega Burger plate is expected not to match the waiting order, so it is booked as wrong
        // and the plate leaves the chef's hands.
        PlateFor(Scenes.Catalog.recipes.recipeSOList.Single(r => r.recipeName == "Mega Burger"));
        Use("DeliveryCounter_1");
        Assert.StartsWith("WRONG ORDER", Text("customerFeedbackText"));
        Assert.Equal(dislikes + 1, int.Parse(Text("dailyDislikesText")));
        Assert.Contains("DeliveryFail", Sounds());
        Assert.Null(Held());
    }

    [Fact]
    public void WhenTheDayClockRunsOutTheResultsShowAndReturnToCityLoadsTheCity()
    {
        Open();
        // The clock starts at 05:00 on day 1, and ending the day shows DONE and the results and
        // saves day 2.
        Assert.Equal("DAY 1\n05:00", Text("dayTimerText"));
        EndTheDay();
        Assert.Equal("DAY 1\nDONE", Text("dayTimerText"));
        Assert.StartsWith("DAY 1 RESULTS", Text("resultsText"));
        Assert.Equal("RETURN TO CITY", Find("nextDayButton").GetComponentInChildren<TMP_Text>().text);
        Assert.Equal(2, Saved().currentDay);

        // The results button returns to the city and loads CityScene.
        Click("nextDayButton");
        Assert.Equal("CityScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ClosingTheDashboardAfterTheDayStartsTheNextOne()
    {
        Open();
        // The dashboard button appears only after the day ends, and opening it keeps the phase at
        // Results.
        Assert.Null(Find("openButtonObject"));
        EndTheDay();
        Click("openButtonObject");
        Assert.Equal("HIRE YOUR CREW", Text("titleText"));
        Assert.Equal(BusinessDayPhase.Results, Manager.DayPhase);

        // Closing the dashboard in Results starts day 2 with a full clock and hides both the
        // results and the button.
        Click("closeButton");
        Assert.Equal(BusinessDayPhase.Service, Manager.DayPhase);
        Assert.Equal("DAY 2\n05:00", Text("dayTimerText"));
        Assert.Null(Find("resultsPanel"));
        Assert.Null(Find("openButtonObject"));
    }

    [Fact]
    public void KitchenTipsFollowTheirEventsAndCanBeSkippedAndTurnedOff()
    {
        Open(tips: true);
        Assert.Equal("GOT IT", Text("dismissLabel"));
        // The welcome tip stops time until it is dismissed, and after that tips show SKIP TIP and
        // time runs.
        Assert.Equal(0f, Time.timeScale);
        Click("dismissButton");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("SKIP TIP", Text("dismissLabel"));
        var tip = Text("titleText");

        RunUntil(() => Manager.GetWaitingOrderPresentations().Count > 0, 20f);
        Assert.NotEqual(tip, Text("titleText"));
        Assert.Equal(new[] { "welcome", "first-order" }, Saved().completedTutorialSteps);

        Click("dismissButton");
        // Dismissing the order tip records first-delivery as well and moves on to the KITCHEN RAT
        // tip.
        Assert.Equal(new[] { "welcome", "first-order", "first-delivery" }, Saved().completedTutorialSteps);
        Assert.StartsWith("KITCHEN RAT", Text("titleText"));
        // Turning tips off closes the panel and saves the setting.
        Click("disableButton");
        Assert.Null(Find("panel"));
        Assert.False(Saved().settings.tutorialEnabled);
    }

    [Fact]
    public void PauseOpensSettingsResumesAndLeavesForTheMainMenu()
    {
        Open();
        Hold(1, Key.Escape);
        Assert.Equal("PAUSED", Text("title"));
        Assert.Equal(0f, Time.timeScale);
        Click("settingsButton");
        Assert.NotNull(Find("Settings"));
        // Escape closes the settings first and leaves the pause menu open.
        Hold(1, Key.Escape);
        Assert.Null(Find("Settings"));
        Click("resumeButton");
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(Find("title"));

        Hold(1, Key.Escape);
        Click("mainMenuButton");
        Assert.Equal("MainMenuScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ABankruptOrChampionshipDayEndsTheRunOnItsScreen()
    {
        Open(edit: p =>
        {
            // With 10 coins and a chef whose wage is 40, the day ends bankrupt, and that screen
            // offers New Game and no Resume.
            p.coins = 10;
            p.employees.Add(new EmployeeState { instanceId = "marco-1", employeeDefinitionId = "chef-marco", assignedRole = StaffRole.Chef });
        });
        EndTheDay();
        Assert.Equal("BANKRUPT", Text("title"));
        Assert.NotNull(Find("newGameButton"));
        Assert.Null(Find("resumeButton"));

        // Top prestige and top preference end the day on the championship screen.
        Open(edit: p => { p.culinaryPrestige = 1f; p.citizenPreference = 1f; });
        EndTheDay();
        Assert.Equal("#1 IN THE NEIGHBORHOOD!", Text("title"));
    }

    [Fact]
    public void TheDiningCrowdWalksBetweenDiningSpots()
    {
        Open();
        // After 6 seconds three walkers are in the crowd.
        Seconds(6f);
        var crowd = UnityEngine.Object.FindObjectsByType<NpcAmbientWalker>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        Assert.Equal(3, crowd.Length);
        var before = crowd.Select(walker => walker.transform.position).ToArray();
        Seconds(8f);
        // After 8 more seconds at least one walker has moved, and every walker stays east of x 8.
        Assert.Contains(crowd, walker => walker.transform.position != before[Array.IndexOf(crowd, walker)]);
        Assert.All(crowd, walker => Assert.True(walker.transform.position.x > 8f));
        Assert.Contains("Music", Sounds());
    }
}

/*
 * Checks three pieces of UI state: city tips that record a step only on its own event and save
 * completed steps to the profile, a modal pause held by the first modal that opens, and a scene
 * context that refuses a no-change set and reports changes as previous then current.
 */
using System.Collections.Generic;
using KitchenRivals.Persistence;
using KitchenRivals.UI;
using UnityEngine;
using Xunit;

public class UiStateTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the profile service is initialized with null
    /// before every one.
    /// </summary>
    public UiStateTests() { ProfileService.Initialize(null); }

    [Fact]
    public void ACityTipCompletesOnlyOnItsOwnEventAndIsSaved()
    {
        var tips = SceneKit.Add<CityTips>("CityTips").Set("tips", DefaultContent.Build().cityTips);
        StandIn.Frame();

        tips.Notify("location-selected");
        // The first tip waits for acknowledge, so location-selected saves nothing yet.
        Assert.False(ProfileService.HasSavedProfile);

        tips.Notify("acknowledge");
        Assert.Equal(new[] { "city-welcome" }, Saved().completedTutorialSteps);

        tips.Notify("location-bought");
        tips.Notify("location-selected");
        Assert.Equal(new[] { "city-welcome", "city-select-location" }, Saved().completedTutorialSteps);
    }

    [Fact]
    public void ASecondModalCannotTakeThePauseFromTheFirst()
    {
        Assert.True(GameplayModalPause.TryOpen("layout-management"));
        Assert.False(GameplayModalPause.TryOpen("staff-management"));

        // A close from a modal that never got the pause leaves time stopped.
        GameplayModalPause.Close("staff-management");
        Assert.True(GameplayModalPause.IsModalOpen);
        Assert.Equal(0f, Time.timeScale);

        GameplayModalPause.Close("layout-management");
        Assert.False(GameplayModalPause.IsModalOpen);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void TheSceneContextRefusesANoChangeAndReportsPreviousThenCurrent()
    {
        var changes = new List<(CitySceneMode, CitySceneMode)>();
        CitySceneContext.Changed += (previous, current) => changes.Add((previous, current));
        var restaurantCamera = new GameObject("RestaurantCamera").AddComponent<Camera>();
        var controller = new GameObject("MapCamera", typeof(Camera)).AddComponent<CityCameraController>()
            .Set("restaurantManagementCamera", restaurantCamera);

        // The context is expected to start in City, so setting City again is refused.
        Assert.False(CitySceneContext.Set(CitySceneMode.City));
        controller.SetPerspective(CityCameraPerspective.ZoomInRestaurant, Vector3.zero);
        // Repeating the same perspective must add no second change, as the final list shows.
        controller.SetPerspective(CityCameraPerspective.ZoomInRestaurant, Vector3.zero);
        Assert.True(CitySceneContext.IsRestaurant);
        controller.SetPerspective(CityCameraPerspective.ZoomOutMap, Vector3.zero);

        Assert.Equal(new[] { (CitySceneMode.City, CitySceneMode.Restaurant), (CitySceneMode.Restaurant, CitySceneMode.City) }, changes);
    }
}

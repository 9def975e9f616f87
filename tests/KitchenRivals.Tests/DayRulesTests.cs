/*
 * Tests the rules of a restaurant day with no scene loaded: the constructor builds the shipped
 * content, writes a fresh profile, and sets up one DeliveryManager on the catalog, one inactive
 * chef and one delivery counter. Each test places orders for customers copied from the first
 * catalog archetype, serves plates on the counter and moves time with StandIn.Frame. It then
 * checks the manager's events, ledger, phase and refusals, both on the live profile and on the one
 * read back with Saved().
 */
using System;
using System.Collections.Generic;
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using UnityEngine;
using Xunit;

/// <summary>The restaurant day through DeliveryManager and its services, on the shipped content.</summary>
public class DayRulesTests : GameTest
{
    readonly DefaultContent content;
    readonly DeliveryManager manager;
    readonly Player chef;
    readonly DeliveryCounter counter;
    /// <summary>
    /// This is the manager's own live profile, so tests set coins on it directly, while Saved()
    /// reads what was written out.
    /// </summary>
    RestaurantProfile Profile => manager.Profile;

    public DayRulesTests()
    {
        content = DefaultContent.Build();
        // The profile is written before the manager's object is turned on, so the manager has a
        // fresh profile from the balance to work with.
        ProfileService.Write(null, content.catalog.balance.CreateProfile());
        var go = new GameObject("DeliveryManager");
        // An inactive object delays the component's Awake, so the catalog is set before the
        // manager's start-up code runs.
        go.SetActive(false);
        manager = go.AddComponent<DeliveryManager>().Set("contentCatalog", content.catalog);
        go.SetActive(true);
        var chefObject = new GameObject("Chef");
        // The chef's object stays inactive, so Player runs no Unity callbacks and only carries
        // what it is handed.
        chefObject.SetActive(false);
        chef = chefObject.AddComponent<Player>();
        counter = UnityEngine.Object.Instantiate(content.deliveryCounter);
        // One frame lets the newly active manager run its first update before any test acts.
        StandIn.Frame();
    }

    CustomerArchetype Customer(params string[] favourites)
    {
        // The archetype is copied to a definition, and only its preferred recipe ids are replaced.
        CustomerArchetype customer = content.catalog.customers[0].ToDefinition();
        customer.preferredRecipeIds = new List<string>(favourites);
        return customer;
    }

    void Serve(params string[] ingredients)
    {
        // A plate is spawned into the chef's hands and filled with the named ingredients, then
        // handed over at the counter, and the next frame lets the delivery resolve.
        KitchenObject.SpawnKitchenObject(content.plate, chef).TryGetPlate(out PlateKitchenObject plate);
        foreach (string ingredient in ingredients) plate.TryAddIngredient(content.kitchenObjects[ingredient]);
        counter.Interact(chef);
        StandIn.Frame();
    }

    void RunOutTheDay()
    {
        // Six steps of 60 seconds make 360 seconds, which is longer than the 300-second service
        // period.
        for (int i = 0; i < 6; i++) StandIn.Frame(60f);
    }

    [Fact]
    public void AMatchingPlatePaysAndAWrongOneIsBookedAsIncorrect()
    {
        DeliveryManager.OnRecipeDeliverEventArgs paid = null;
        int failed = 0;
        manager.OnRecipeSuccess += (s, e) => paid = e;
        manager.OnRecipeFailed += (s, e) => failed++;
        Guid order = manager.PlaceOrderForCustomer(Customer("burger"));

        // A bread-only plate does not match the burger, so it counts as failed, and the bread and
        // patty plate fills the order.
        Serve("Bread");
        Serve("Bread", "MeatPattyCooked");

        // Served at once: the price of 14 plus the full speed bonus at tip 1.
        Assert.Equal(28f, paid.rewardAmount);
        Assert.Equal(order, paid.orderId);
        Assert.False(manager.IsOrderWaiting(order));
        Assert.Equal(1, failed);
        DayLedger ledger = manager.DailyLedger;
        // With 28 gross and 4 in costs, net is 24, the same net the next test records for one
        // matching plate.
        Assert.Equal((1, 1, 28, 4), (ledger.correctOrders, ledger.incorrectOrders, ledger.grossRevenue, ledger.TotalCosts));
    }

    [Fact]
    public void ADayThatRunsOutClosesOnceAndTheNextStartsOnlyFromResults()
    {
        var completed = new List<DeliveryManager.OnDayCompletedEventArgs>();
        int started = 0;
        manager.OnDayCompleted += (s, e) => completed.Add(e);
        manager.OnDayStarted += (s, e) => started++;
        // Rival scores are taken before the day closes, so the rise in each score can be checked
        // afterwards.
        List<RankingEntry> rivalsBefore = manager.GetRanking().FindAll(entry => !entry.isPlayer);
        manager.PlaceOrderForCustomer(Customer("burger"));
        Serve("Bread", "MeatPattyCooked");

        // Calling StartNextDay during service keeps the phase at Service and raises no
        // OnDayStarted, since started is still 0 later.
        manager.StartNextDay();
        Assert.Equal(BusinessDayPhase.Service, manager.DayPhase);
        RunOutTheDay();
        // Running out the day twice shows the day closes only once, because completed holds a
        // single entry.
        RunOutTheDay();

        DayLedger ledger = Assert.Single(completed).ledger;
        Assert.Equal(BusinessDayPhase.Results, manager.DayPhase);
        Assert.Equal(24, ledger.NetProfit);
        // Coins rise from 2500 by the net of 24 and the day moves to 2, both live and in the save.
        Assert.Equal((2500 + 24, 2), (Profile.coins, Profile.currentDay));
        Assert.Equal((2500 + 24, 2), (Saved().coins, Saved().currentDay));
        List<RankingEntry> ranking = manager.GetRanking();
        foreach (RankingEntry rival in rivalsBefore)
            Assert.True(ranking.Find(entry => entry.displayName == rival.displayName).rankingScore > rival.rankingScore);
        Assert.Equal(ranking.Find(entry => entry.isPlayer).rank, Profile.neighborhoodRank);
        Assert.Equal(0, started);

        // From Results, StartNextDay opens a new day: the event fires once, the clock is back at
        // 300 seconds and the ledger is empty.
        manager.StartNextDay();

        Assert.Equal(1, started);
        Assert.Equal(BusinessDayPhase.Service, manager.DayPhase);
        Assert.Equal(300f, manager.RemainingServiceSeconds);
        Assert.Equal(0, manager.DailyLedger.correctOrders);
    }

    [Fact]
    public void HiringRolesAndUpgradesWithTheirRefusals()
    {
        int staffChanged = 0, progressionChanged = 0;
        manager.OnStaffChanged += (s, e) => staffChanged++;
        manager.OnProgressionChanged += (s, e) => progressionChanged++;

        // The refusals are an unknown id, too few coins at 100, hiring chef-marco twice, and a
        // second hire, prep-ana, while one employee is on staff.
        Assert.False(manager.HireEmployee("nobody").succeeded);
        Profile.coins = 100;
        Assert.False(manager.HireEmployee("chef-marco").succeeded);
        Profile.coins = 2500;
        Assert.True(manager.HireEmployee("chef-marco").succeeded);
        Assert.False(manager.HireEmployee("chef-marco").succeeded);
        Assert.False(manager.HireEmployee("prep-ana").succeeded);
        // Roles go by the hired instance id, staff- plus the definition id, so a role for
        // prep-ana, who was never hired, is refused.
        Assert.True(manager.AssignEmployeeRole("staff-chef-marco", StaffRole.Prep).succeeded);
        Assert.False(manager.AssignEmployeeRole("staff-prep-ana", StaffRole.Chef).succeeded);

        // The hire cost 300, taking 2500 to 2200, and only the hire and the role change raised
        // OnStaffChanged.
        Assert.Equal(2200, Profile.coins);
        Assert.Equal(2, staffChanged);
        EmployeeState hired = Assert.Single(Saved().employees);
        Assert.Equal(("chef-marco", StaffRole.Prep), (hired.employeeDefinitionId, hired.assignedRole));

        Assert.False(manager.BuyUpgrade("chef-knives").succeeded);
        PurchaseResult pans = manager.BuyUpgrade("better-pans");
        Assert.True(pans.succeeded);
        // better-pans costs 300 here, and remainingCoins reports 2200 less that, which is 1900.
        Assert.Equal(1900, pans.remainingCoins);
        Assert.False(manager.BuyUpgrade("better-pans").succeeded);
        Profile.coins = 499;
        Assert.False(manager.BuyUpgrade("chef-knives").succeeded);

        // Only the one successful purchase raised OnProgressionChanged, and a repeat purchase or a
        // short purse raises nothing.
        Assert.Equal(1, progressionChanged);
        Assert.Equal(new List<string> { "better-pans" }, Saved().ownedUpgradeIds);
    }

    [Fact]
    public void MenuChangesWithTheirRefusals()
    {
        // The locked mega-burger cannot be toggled, and unlocking it fails at 100 coins and works
        // at 2500.
        Assert.False(manager.ToggleMenuItem("mega-burger"));
        Profile.coins = 100;
        Assert.False(manager.UnlockRecipe("mega-burger"));
        Profile.coins = 2500;
        Assert.True(manager.UnlockRecipe("mega-burger"));
        Assert.False(manager.ToggleMenuItem("mega-burger"));
        Assert.True(manager.ToggleMenuItem("salad"));
        Assert.True(manager.ToggleMenuItem("mega-burger"));
        Assert.True(manager.AdjustMenuPrice("mega-burger", 1000));
        Assert.True(manager.ToggleMenuItem("burger"));
        Assert.True(manager.ToggleMenuItem("cheeseburger"));
        // After salad, burger and cheeseburger are toggled, mega-burger is the only enabled item,
        // and switching it off is refused.
        Assert.False(manager.ToggleMenuItem("mega-burger"));

        DeliveryManager.MenuEntryPresentation mega = manager.GetMenuEntries().Find(entry => entry.recipeId == "mega-burger");
        // A price request of 1000 ends at 78 on the entry, and the unlock took 225 from the saved
        // coins.
        Assert.Equal((true, true, 78), (mega.unlocked, mega.enabled, mega.price));
        Assert.Equal(2500 - 225, Saved().coins);
        Assert.Equal(new[] { "mega-burger" }, manager.GetMenuEntries().FindAll(entry => entry.enabled).ConvertAll(entry => entry.recipeId));
    }

    [Fact]
    public void AFavouritesOnlyCustomerOrdersNothingUntilAFavouriteIsOnTheMenu()
    {
        CustomerArchetype customer = Customer("mega-burger");

        // While no favourite is on the menu, placing returns Guid.Empty and queues nothing.
        Assert.Equal(Guid.Empty, manager.PlaceOrderForCustomer(customer));
        Assert.Empty(manager.GetWaitingOrderPresentations());

        manager.UnlockRecipe("mega-burger");
        // Salad is switched off before mega-burger is switched on, and only then does the
        // favourite get ordered.
        manager.ToggleMenuItem("salad");
        manager.ToggleMenuItem("mega-burger");
        Assert.NotEqual(Guid.Empty, manager.PlaceOrderForCustomer(customer));
        Assert.Equal("mega-burger", Assert.Single(manager.GetWaitingOrderPresentations()).recipe.StableId);
    }

    [Fact]
    public void EachDayEndsRunningBankruptOrChampion()
    {
        var outcomes = new List<GameRunState>();
        manager.OnDayCompleted += (s, e) => outcomes.Add(RunOutcome.Evaluate(e.profile));
        // Day 1 ends with the starting coins and no wages, which evaluates to Running.
        RunOutTheDay();

        // The chef's wage of 40 is booked when the next day starts and leaves 10 coins at -30.
        manager.HireEmployee("chef-marco");
        Profile.coins = 10;
        manager.StartNextDay();
        RunOutTheDay();

        // Top standing survives the day's blend (0.2 toward an empty day) and beats every rival.
        Profile.coins = 100;
        Profile.culinaryPrestige = Profile.citizenPreference = 1f;
        manager.StartNextDay();
        RunOutTheDay();

        Assert.Equal(new[] { GameRunState.Running, GameRunState.Bankrupt, GameRunState.Championship }, outcomes);
        // Coins end at 60, which is 100 less the wage of 40, and the player holds rank 1.
        Assert.Equal((60, 1), (Profile.coins, Profile.neighborhoodRank));
    }
}

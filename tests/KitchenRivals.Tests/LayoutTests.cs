/*
 * Checks how RestaurantLayoutManager buys, places, moves, turns, sells and zones equipment for a
 * profile that starts with 1000 coins and a two-piece catalog: a one-cell stove at 40 and a
 * two-cell bench at 10. Each test drives the manager and then reads the save file back. An
 * accepted edit must reach disk. A refused one must leave coins, placements and owned ids as they
 * were. The Place helper goes begin purchase, preview a cell, confirm, and returns the confirm
 * result whether or not it was accepted.
 */
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using UnityEngine;
using Xunit;

/// <summary>Layout editing through RestaurantLayoutManager: grid 11 x 7, entrance (4, 3).</summary>
public class LayoutTests : GameTest
{
    readonly RestaurantLayoutManager manager;

    public LayoutTests()
    {
        ProfileService.Write(null, new RestaurantProfile { coins = 1000 });
        var catalog = ScriptableObject.CreateInstance<GameContentCatalogSO>();
        catalog.equipment.Add(Equipment("stove", "Stove", 40, 20, 1));
        catalog.equipment.Add(Equipment("bench", "Bench", 10, 5, 2));
        var go = new GameObject("Layout");
        // The object stays inactive while the component is added and given its catalog, so the
        // catalog is set before Unity wakes the component on activation; the frame after lets it
        // finish starting.
        go.SetActive(false);
        manager = go.AddComponent<RestaurantLayoutManager>().Set("contentCatalog", catalog);
        go.SetActive(true);
        StandIn.Frame();
    }

    static EquipmentDefinitionSO Equipment(string id, string name, int price, int sellPrice, int width)
    {
        var definition = ScriptableObject.CreateInstance<EquipmentDefinitionSO>();
        definition.id = id;
        definition.displayName = name;
        definition.purchasePrice = price;
        definition.sellPrice = sellPrice;
        definition.width = width;
        // Each prefab carries a BaseCounter that points back at its own definition.
        definition.prefab = StandIn.NewPrefab(name).AddComponent<BaseCounter>().Set("equipmentDefinition", definition);
        return definition;
    }

    LayoutEditResult Place(string id, int x, int y)
    {
        // Fails the test at once if the purchase cannot even begin, so any refusal returned comes
        // from the preview or the confirm.
        Assert.True(manager.BeginPurchase(id).succeeded);
        manager.UpdatePreview(new Vector2Int(x, y));
        return manager.ConfirmPreview();
    }

    [Fact]
    public void AValidPlacementIsPaidAndSavedAndARefusedOneChangesNothing()
    {
        LayoutEditResult placed = Place("stove", 1, 1);
        Assert.True(placed.succeeded, placed.reason);
        // 1000 - 40 for one stove.
        Assert.Equal(960, placed.remainingCoins);
        RestaurantProfile saved = Saved();
        Assert.Equal(960, saved.coins);
        Assert.Contains(saved.placedEquipment, s => s.equipmentId == "stove" && s.gridX == 1 && s.gridY == 1);
        Assert.Equal(new[] { "stove" }, saved.ownedEquipmentIds);

        // A second stove purchase previewed on the occupied cell reports the overlap without being
        // confirmed.
        manager.BeginPurchase("stove");
        Assert.Equal("Stove overlaps Stove.", manager.UpdatePreview(new Vector2Int(1, 1)).reason);
        // At column 10 the two-cell bench would also cover column 11, one past the 11-column grid.
        Assert.Equal("Bench must fit inside the kitchen grid.", Place("bench", 10, 0).reason);
        Assert.Equal(960, manager.Profile.coins);
        Assert.Single(manager.Profile.placedEquipment);

        // Buy tries every cell through the editor; the refused cells must leave no trace.
        Assert.True(manager.Buy("stove").succeeded);
        // A second stove costs another 40, which gives 920.
        Assert.Equal(920, Saved().coins);
        Assert.Equal(2, Saved().placedEquipment.Count);
    }

    [Fact]
    public void APieceThatWouldWallOffTheEntranceIsRefused()
    {
        // Stoves go left of, right of and below the entrance at (4, 3), leaving (4, 4) as its only
        // open neighbour.
        Place("stove", 0, 0);
        Place("stove", 3, 3);
        Place("stove", 5, 3);
        Place("stove", 4, 2);
        Assert.Equal("Stove blocks the entrance.", Place("stove", 4, 3).reason);
        // Filling the last open neighbour would leave no way in, and this is reported as
        // unreachable rather than as blocking.
        LayoutEditResult walled = Place("stove", 4, 4);
        Assert.False(walled.succeeded);
        Assert.Equal("Stove cannot be reached from the entrance.", walled.reason);
        Assert.Equal(4, Saved().placedEquipment.Count);
        // Only the four accepted stoves were paid for: 1000 - 4 x 40 = 840.
        Assert.Equal(840, Saved().coins);
    }

    [Fact]
    public void RotateAndMoveKeepTheLayoutValid()
    {
        Place("stove", 8, 6);
        Place("bench", 9, 6);
        // The bench covers (9, 6) and (10, 6), beside the stove at (8, 6); the Selected calls
        // below act on it.
        PlacedEquipmentState bench = manager.Profile.placedEquipment.Find(s => s.equipmentId == "bench");

        // Turned in place on row 6, the last of 7, the bench would leave the grid, and moving left
        // would put it on the stove; the live state stays unchanged after both refusals.
        Assert.Equal("Bench must fit inside the kitchen grid.", manager.RotateSelected().reason);
        Assert.Equal("Bench overlaps Stove.", manager.MoveSelected(-1, 0).reason);
        Assert.Equal((9, 6, 0), (bench.gridX, bench.gridY, bench.quarterTurns));

        // One row down the bench fits, and turning it there stays on the grid, so both edits are
        // accepted and saved.
        Assert.True(manager.MoveSelected(0, -1).succeeded);
        Assert.True(manager.RotateSelected().succeeded);
        PlacedEquipmentState saved = Saved().placedEquipment.Find(s => s.equipmentId == "bench");
        Assert.Equal((9, 5, 1), (saved.gridX, saved.gridY, saved.quarterTurns));
    }

    [Fact]
    public void SellingRefundsAndForgetsThePiece()
    {
        Place("stove", 1, 1);
        LayoutEditResult sold = manager.SellSelected();
        Assert.True(sold.succeeded, sold.reason);
        // The stove's sell price of 20 is paid back: 960 + 20.
        Assert.Equal(980, sold.remainingCoins);
        RestaurantProfile saved = Saved();
        Assert.Equal(980, saved.coins);
        Assert.Empty(saved.placedEquipment);
        Assert.Empty(saved.ownedEquipmentIds);
    }

    [Fact]
    public void ZonePaintRoundTripsThroughTheSave()
    {
        Assert.True(manager.SetZone(new Vector2Int(2, 5), LayoutZoneType.Queue));
        // Painting a cell again replaces its zone instead of adding a second one, so (3, 5) ends
        // up as the only Queue cell.
        Assert.True(manager.SetZone(new Vector2Int(2, 5), LayoutZoneType.Dining));
        Assert.True(manager.SetZone(new Vector2Int(3, 5), LayoutZoneType.Queue));
        // Column 11 is outside the grid, so nothing is painted.
        Assert.False(manager.SetZone(new Vector2Int(11, 0), LayoutZoneType.Kitchen));

        RestaurantProfile saved = Saved();
        Assert.True(RestaurantZoning.TryGetZone(saved, 2, 5, out LayoutZoneType zone));
        Assert.Equal(LayoutZoneType.Dining, zone);
        // A cell that was never painted has no zone.
        Assert.False(RestaurantZoning.TryGetZone(saved, 0, 0, out _));
        GridCell queue = Assert.Single(RestaurantZoning.GetCellsOfType(saved, LayoutZoneType.Queue));
        Assert.Equal((3, 5), (queue.x, queue.y));
    }
}

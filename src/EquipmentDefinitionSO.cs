/*
 * An equipment editor asset whose ToDefinition copies pricing, footprint and blocking into an
 * EquipmentDefinition; ValidateDefinition checks that definition and then demands a prefab.
 */
using System;
using KitchenRivals.Simulation;
using UnityEngine;

[CreateAssetMenu(menuName = "Kitchen Rivals/Equipment")]
public sealed class EquipmentDefinitionSO : ContentDefinitionSO
{
    public BaseCounter prefab;
    [Min(0)] public int purchasePrice;
    [Min(0)] public int sellPrice;
    [Min(1)] public int width = 1;
    [Min(1)] public int height = 1;
    public bool blocksMovement = true;
    public bool requiredForService;

    public EquipmentDefinition ToDefinition()
    {
        // The prefab and requiredForService are not copied into the definition, which is why the
        // prefab gets its own check below.
        return new EquipmentDefinition
        {
            id = id,
            displayName = displayName,
            purchasePrice = purchasePrice,
            sellPrice = sellPrice,
            width = width,
            height = height,
            blocksMovement = blocksMovement
        };
    }

    public override void ValidateDefinition()
    {
        ToDefinition().Validate();
        if (prefab == null)
        {
            throw new InvalidOperationException($"{id}: equipment prefab missing.");
        }
    }
}

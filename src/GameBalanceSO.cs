/*
 * Holds a run's tunable starting values as an asset. CreateProfile starts a RestaurantProfile with
 * only the starting coins set. ValidateBalance repeats in code the bounds that the Min and Range
 * attributes show in the Inspector. It throws on any breach, because those attributes do not stop
 * out-of-range values set by code or stored in asset files.
 */
using System;
using UnityEngine;
using KitchenRivals.Simulation;

[CreateAssetMenu(menuName="Kitchen Rivals/Game Balance")] public sealed class GameBalanceSO : ScriptableObject
{
    [Min(0)]public int startingCoins=2500; [Min(1)]public int maximumStaff=1; [Min(1)]public int maximumMenuItems=3; [Min(30)]public float serviceDurationSeconds=300; [Min(1)]public float spawnRecipeInterval = 4f; [Tooltip("Starting number of customers that may queue and hold an open order at once. Restaurant upgrades raise this.")][Min(1)]public int waitingRecipeMax=5;[Range(0,1)]public float prepCostReduction=.15f,cookingQualityBonus=.08f,servicePatienceBonus=.2f,cleaningAtmosphereBonus=.1f; public int rivalSeed=7193;
    public RestaurantProfile CreateProfile()=>new RestaurantProfile{coins=startingCoins};
    /// <summary>
    /// rivalSeed is not checked, so any integer passes.
    /// </summary>
    public void ValidateBalance() { if(startingCoins<0||maximumStaff<1||maximumMenuItems<1||serviceDurationSeconds<30||spawnRecipeInterval<1||waitingRecipeMax<1||prepCostReduction<0||prepCostReduction>1||cookingQualityBonus<0||cookingQualityBonus>1||servicePatienceBonus<0||servicePatienceBonus>1||cleaningAtmosphereBonus<0||cleaningAtmosphereBonus>1) throw new InvalidOperationException("Invalid game balance values."); }
}

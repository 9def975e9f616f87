/*
 * An editor asset for a city trend, copied into a CityTrend definition whose own Validate call
 * does the checking.
 */
using System;
using KitchenRivals.Simulation;
using UnityEngine;

[CreateAssetMenu(menuName = "Kitchen Rivals/City Trend")]
public sealed class CityTrendSO : ContentDefinitionSO
{
    /// <summary>
    /// A multiplier of 1.3 shows on the trends board as +30% demand, computed from the value minus
    /// 1.
    /// </summary>
    [Range(1f, 3f)] public float demandMultiplier = 1.3f;
    public string favoredTag;

    public CityTrend ToDefinition()
    {
        return new CityTrend
        {
            id = id,
            displayName = displayName,
            favoredTag = favoredTag,
            demandMultiplier = demandMultiplier
        };
    }

    public override void ValidateDefinition()
    {
        ToDefinition().Validate();
    }
}

/*
 * Describes a purchasable restaurant site: district text, price, map and camera placement, and the
 * demand and customer-tier tuning. CreatePerksSnapshot copies the gameplay tuning and rush waves
 * into a LocationPerksState, storing the social tier as its int value. ValidateDefinition checks
 * the id, the price and the multipliers directly rather than through a simulation definition.
 */
using KitchenRivals.Simulation;
using UnityEngine;
using System;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Kitchen Rivals/Establishment Location")]
public sealed class EstablishmentLocationSO : ContentDefinitionSO
{
    [Header("Real Estate Overview")]
    public string districtName;
    [TextArea(2, 4)] public string districtDescription;
    [Min(0)] public int purchasePrice = 1500;
    public Vector3 cityMapCoordinates = Vector3.zero;
    public Vector3 cameraFocusOffset = new Vector3(0f, 6f, -14f);
    public Vector3 cameraFocusRotation = new Vector3(20f, 0f, 0f);
    public Vector3 pinWorldOffset = new Vector3(0f, 16f, 0f);

    [Header("Visual Model & Presentation")]
    [Tooltip("3D Building Prefab representing this establishment in the city")]
    public GameObject visualModelPrefab;
    public Sprite locationThumbnail;

    [Header("Demographics & Flow")]
    [Tooltip("Multiplier for how fast orders spawn (directly proportional to population)")]
    [Range(0.5f, 3f)]
    public float populationMultiplier = 1f;
    [Tooltip("How many orders this establishment can have open at once.")]
    [Range(2, 6)]
    public int maxConcurrentOrders = 4;
    [Tooltip("Bump this after editing the fields above so saves holding an older location snapshot re-snapshot them.")]
    [Min(0)]
    public int definitionRevision = 1;

    [Header("Rush Hours / Waves")]
    public List<RushWaveConfig> rushWaves = new List<RushWaveConfig>();

    [Header("Citizen Culture & Social Tier")]
    public SocialTier socialTier = SocialTier.SuburbanFamily;

    [Tooltip("Directly proportional to social class: higher tier -> bigger tips")]
    [Range(0.5f, 3f)]
    public float tipMultiplier = 1f;

    [Tooltip("Tolerance for delay: higher tier -> less tolerance (lower patience multiplier)")]
    [Range(0.4f, 2f)]
    public float patienceMultiplier = 1f;

    public LocationPerksState CreatePerksSnapshot()
    {
        // The revision travels into every snapshot, giving a stored copy a number to compare with
        // the asset's current revision.
        LocationPerksState perks = new LocationPerksState
        {
            locationId = id,
            displayName = displayName,
            districtName = districtName,
            socialTier = (int)socialTier,
            populationMultiplier = populationMultiplier,
            maxConcurrentOrders = maxConcurrentOrders,
            tipMultiplier = tipMultiplier,
            patienceMultiplier = patienceMultiplier,
            definitionRevision = definitionRevision
        };

        // A null wave list is treated as no waves rather than as an error.
        if (rushWaves != null)
        {
            foreach (RushWaveConfig wave in rushWaves)
            {
                // Each wave becomes a new LocationRushWaveState holding its start, duration and
                // rate, so the snapshot does not hold the asset's wave objects.
                perks.rushWaves.Add(new LocationRushWaveState
                {
                    startTimeNormalized = wave.startTimeNormalized,
                    durationSeconds = wave.durationSeconds,
                    orderRateMultiplier = wave.orderRateMultiplier
                });
            }
        }
        return perks;
    }

    public override void ValidateDefinition()
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            throw new InvalidOperationException("Location definition missing id.");
        }
        // The Min and Range attributes only limit inspector editing, so these checks still catch
        // values set from code.
        if (purchasePrice < 0)
        {
            throw new InvalidOperationException($"{id}: purchasePrice cannot be negative.");
        }
        // Zero and negative multipliers are rejected here, which the Range attributes would not
        // stop outside the inspector.
        if (populationMultiplier <= 0f)
        {
            throw new InvalidOperationException($"{id}: populationMultiplier must be positive.");
        }
        if (tipMultiplier <= 0f)
        {
            throw new InvalidOperationException($"{id}: tipMultiplier must be positive.");
        }
        if (patienceMultiplier <= 0f)
        {
            throw new InvalidOperationException($"{id}: patienceMultiplier must be positive.");
        }
    }
}

/*
 * Places the layout overlay from the manager's grid origin and colours a fixed set of serialized
 * cell renderers by the zone the manager reports for each cell. Grid lines and painted cells sit
 * under separate roots so the lines can be shown alone.
 */
using System;
using KitchenRivals.Simulation;
using UnityEngine;

/// <summary>
/// Presentation proxy that follows the manager's authoritative grid origin.
/// </summary>
public sealed class RestaurantLayoutGrid : MonoBehaviour
{
    [Serializable]
    private sealed class ZoneCell
    {
        public Vector2Int cell;
        public MeshRenderer renderer;
    }

    [SerializeField] private GameObject visualRoot;
    [SerializeField] private GameObject zoneRoot;
    [SerializeField] private ZoneCell[] zoneCells;
    [SerializeField] private Material kitchenMaterial;
    [SerializeField] private Material diningMaterial;
    [Tooltip("Painted cells the customer queue stands on.")]
    [SerializeField] private Material queueMaterial;

    /// <summary>Recenters the proxy and recolors only the painted cell renderers.</summary>
    public void RefreshZones(RestaurantLayoutManager manager)
    {
        if (manager != null)
        {
            // Subtracting (-4.5, 0, -5.5) adds that offset: an origin of (0, 0, 0) puts the proxy
            // at (4.5, 0, 5.5). With no manager the position is kept.
            transform.position = manager.GridWorldOrigin -
                new Vector3(-4.5f, 0f, -5.5f);
        }
        if (zoneCells == null) return;
        foreach (ZoneCell item in zoneCells)
        {
            if (item == null || item.renderer == null) continue;
            // The initial value is needed because the short-circuit skips the out assignment when
            // manager is null.
            LayoutZoneType zone = LayoutZoneType.Kitchen;
            bool painted = manager != null && manager.TryGetZone(item.cell, out zone);
            // Cells with no reported zone, and all cells when manager is null, are hidden.
            item.renderer.enabled = painted;
            if (!painted) continue;
            switch (zone)
            {
                case LayoutZoneType.Kitchen:
                    item.renderer.sharedMaterial = kitchenMaterial;
                    break;
                case LayoutZoneType.Dining:
                    item.renderer.sharedMaterial = diningMaterial;
                    break;
                default:
                    // Any other zone uses the queue material, or the dining one when none is set.
                    item.renderer.sharedMaterial = queueMaterial != null
                        ? queueMaterial : diningMaterial;
                    break;
            }
        }
    }

    /// <summary>Shows only faint lines; painted cells follow <see cref="SetVisible"/>.</summary>
    public void SetGridLinesVisible(bool visible)
    {
        if (visualRoot != null) visualRoot.SetActive(visible);
    }

    /// <summary>Shows/hides the whole overlay: grid lines and painted cells together.</summary>
    public void SetVisible(bool visible)
    {
        SetGridLinesVisible(visible);
        if (zoneRoot != null) zoneRoot.SetActive(visible);
    }
}

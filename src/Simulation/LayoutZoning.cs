/*
 * Keeps a sparse map of floor zones on the saved profile, one entry per painted cell, and answers
 * lookups by coordinate or by zone type. Writes go through TrySetZone, which bounds-checks against
 * the layout config and updates an existing entry for the cell rather than adding a second. Reads
 * tolerate a missing list and null entries.
 */
using System;
using System.Collections.Generic;

namespace KitchenRivals.Simulation
{
    public enum LayoutZoneType
    {
        Kitchen,
        Dining,
        Queue
    }

    /// <summary>One painted cell, kept in RestaurantProfile.layoutZones.</summary>
    [Serializable]
    public sealed class LayoutZoneCell
    {
        public int x;
        public int y;
        public LayoutZoneType type;
    }

    /// <summary>The floor zones painted on the layout grid; unpainted cells have no zone.</summary>
    public static class RestaurantZoning
    {
        public static void EnsureDefaults(RestaurantProfile profile)
        {
            if (profile.layoutZones == null) profile.layoutZones = new List<LayoutZoneCell>();
        }

        public static bool TryGetZone(RestaurantProfile profile, int x, int y, out LayoutZoneType type)
        {
            LayoutZoneCell cell = Find(profile, x, y);
            // Kitchen only fills the out value; an unpainted cell also yields Kitchen, so callers
            // must go by the return value.
            type = cell != null ? cell.type : LayoutZoneType.Kitchen;
            return cell != null;
        }

        public static bool TrySetZone(RestaurantProfile profile, RestaurantLayoutConfig config, int x, int y, LayoutZoneType type)
        {
            // Missing inputs and out-of-grid coordinates are refused without touching the profile.
            if (profile == null || config == null || x < 0 || y < 0 || x >= config.width || y >= config.height) return false;
            EnsureDefaults(profile);
            // Updating the found entry instead of always adding keeps at most one entry per
            // coordinate.
            LayoutZoneCell cell = Find(profile, x, y);
            if (cell == null) profile.layoutZones.Add(new LayoutZoneCell { x = x, y = y, type = type });
            else cell.type = type;
            return true;
        }

        public static List<GridCell> GetCellsOfType(RestaurantProfile profile, LayoutZoneType type)
        {
            List<GridCell> cells = new List<GridCell>();
            if (profile == null || profile.layoutZones == null) return cells;
            foreach (LayoutZoneCell cell in profile.layoutZones)
            {
                if (cell != null && cell.type == type) cells.Add(new GridCell(cell.x, cell.y));
            }
            return cells;
        }

        static LayoutZoneCell Find(RestaurantProfile profile, int x, int y)
        {
            if (profile == null || profile.layoutZones == null) return null;
            // Linear search that returns the first matching entry, skipping null ones.
            return profile.layoutZones.Find(cell => cell != null && cell.x == x && cell.y == y);
        }
    }
}

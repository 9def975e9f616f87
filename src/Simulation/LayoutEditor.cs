/*
 * Places, moves, rotates and sells equipment in a restaurant profile's layout, and each edit
 * returns a LayoutEditResult. Every edit except a sale first builds the would-be entry and passes
 * it to Check, which validates the whole layout with that entry swapped in for the one sharing its
 * instance id. The live profile changes only after that check passes. Find locates entries by
 * instance id or equipment id, and Result reads the coin balance as it stands when the result is
 * built.
 */
using System.Collections.Generic;

namespace KitchenRivals.Simulation
{
    public sealed class LayoutEditResult
    {
        public bool succeeded;
        public string reason;
        /// <summary>
        /// Read from the profile when the result is built, so it is the balance after a successful
        /// purchase or sale, and the untouched balance on a refusal.
        /// </summary>
        public int remainingCoins;
        /// <summary>The live profile entry the edit placed, moved, rotated or sold.</summary>
        public PlacedEquipmentState equipment;
    }

    /// <summary>
    /// Edits the profile's layout. A refused edit changes nothing; none of these saves (the callers do).
    /// </summary>
    public static class RestaurantLayoutEditor
    {
        public static LayoutEditResult TryPlace(RestaurantProfile profile, RestaurantLayoutConfig config, Dictionary<string, EquipmentDefinition> catalog, string equipmentId, string instanceId, int x, int y, int quarterTurns)
        {
            EquipmentDefinition definition;
            if (equipmentId == null || !catalog.TryGetValue(equipmentId, out definition)) return Result(profile, false, "Unknown equipment.", null);
            // Coins are checked before the layout, so a placement that is both unaffordable and
            // blocked reports the coin shortage.
            if (profile.coins < definition.purchasePrice) return Result(profile, false, "Not enough coins for " + definition.displayName + ".", null);
            PlacedEquipmentState state = new PlacedEquipmentState { instanceId = instanceId, equipmentId = equipmentId, gridX = x, gridY = y, quarterTurns = quarterTurns };
            string error = Check(profile, config, catalog, state);
            if (error != null) return Result(profile, false, error, null);
            // Payment, placement and ownership happen only after Check passes, and
            // ownedEquipmentIds gains each equipment id once, however many copies are placed.
            profile.coins -= definition.purchasePrice;
            profile.placedEquipment.Add(state);
            if (!profile.ownedEquipmentIds.Contains(equipmentId)) profile.ownedEquipmentIds.Add(equipmentId);
            return Result(profile, true, definition.displayName + " bought for " + definition.purchasePrice + " coins.", state);
        }

        public static LayoutEditResult TryMove(RestaurantProfile profile, RestaurantLayoutConfig config, Dictionary<string, EquipmentDefinition> catalog, string instanceId, int x, int y)
        {
            PlacedEquipmentState state = Find(profile, instanceId);
            if (state == null) return Result(profile, false, "That equipment is not placed.", null);
            // A copy carries the new position, so the live entry stays where it was if validation
            // fails. Check drops the original by its instance id, so the equipment is never tested
            // against its own old placement.
            string error = Check(profile, config, catalog, new PlacedEquipmentState { instanceId = state.instanceId, equipmentId = state.equipmentId, gridX = x, gridY = y, quarterTurns = state.quarterTurns });
            if (error != null) return Result(profile, false, error, null);
            state.gridX = x;
            state.gridY = y;
            return Result(profile, true, catalog[state.equipmentId].displayName + " moved.", state);
        }

        public static LayoutEditResult TryRotate(RestaurantProfile profile, RestaurantLayoutConfig config, Dictionary<string, EquipmentDefinition> catalog, string instanceId)
        {
            PlacedEquipmentState state = Find(profile, instanceId);
            if (state == null) return Result(profile, false, "That equipment is not placed.", null);
            // Quarter turns wrap after four, so an entry at 3 tries 0 next.
            int turns = (state.quarterTurns + 1) % 4;
            string error = Check(profile, config, catalog, new PlacedEquipmentState { instanceId = state.instanceId, equipmentId = state.equipmentId, gridX = state.gridX, gridY = state.gridY, quarterTurns = turns });
            if (error != null) return Result(profile, false, error, null);
            state.quarterTurns = turns;
            return Result(profile, true, catalog[state.equipmentId].displayName + " rotated.", state);
        }

        public static LayoutEditResult TrySell(RestaurantProfile profile, Dictionary<string, EquipmentDefinition> catalog, string instanceId)
        {
            PlacedEquipmentState state = Find(profile, instanceId);
            EquipmentDefinition definition;
            if (state == null) return Result(profile, false, "That equipment is not placed.", null);
            if (state.equipmentId == null || !catalog.TryGetValue(state.equipmentId, out definition)) return Result(profile, false, "Unknown equipment.", null);
            // The entry returned on success is the one just removed from placedEquipment.
            profile.placedEquipment.Remove(state);
            profile.coins += definition.sellPrice;
            // Ownership is dropped only when no other placed entry shares the equipment id, so
            // selling one of two placed copies of the same equipment keeps it owned.
            if (Find(profile, state.equipmentId, true) == null) profile.ownedEquipmentIds.Remove(state.equipmentId);
            return Result(profile, true, definition.displayName + " sold for " + definition.sellPrice + " coins.", state);
        }

        // Validates the layout with the candidate in place of the entry with its instance id.
        static string Check(RestaurantProfile profile, RestaurantLayoutConfig config, Dictionary<string, EquipmentDefinition> catalog, PlacedEquipmentState candidate)
        {
            // Null entries are left out of the layout handed to the validator, and a candidate
            // whose instance id matches no entry is simply added. Only the validator's first error
            // is reported.
            List<PlacedEquipmentState> layout = new List<PlacedEquipmentState>();
            foreach (PlacedEquipmentState state in profile.placedEquipment)
            {
                if (state != null && state.instanceId != candidate.instanceId) layout.Add(state);
            }
            layout.Add(candidate);
            LayoutValidationResult validation = RestaurantLayoutValidator.Validate(config, layout, catalog);
            return validation.isValid ? null : validation.errors[0];
        }

        /// <summary>
        /// Null or empty ids find nothing; otherwise this returns the first entry matching by
        /// instance id, or by equipment id when byEquipmentId is set.
        /// </summary>
        static PlacedEquipmentState Find(RestaurantProfile profile, string id, bool byEquipmentId = false)
        {
            if (string.IsNullOrEmpty(id)) return null;
            return profile.placedEquipment.Find(item => item != null && (byEquipmentId ? item.equipmentId : item.instanceId) == id);
        }

        static LayoutEditResult Result(RestaurantProfile profile, bool succeeded, string reason, PlacedEquipmentState equipment)
        {
            return new LayoutEditResult { succeeded = succeeded, reason = reason, remainingCoins = profile.coins, equipment = equipment };
        }
    }
}

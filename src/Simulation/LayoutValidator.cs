/*
 * Checks a placed-equipment list against the layout grid and an equipment catalog in two passes.
 * The first pass maps each piece's rotated, centred footprint onto flat row-major arrays indexed y
 * * width + x. These record which piece occupies each cell and whether it blocks movement. The
 * second pass runs only when the first found no error: it flood-fills from the entrance and tests
 * each footprint and required access cell against the reached cells. Every problem becomes one
 * message in the result, so a layout can report several at once.
 */
using System.Collections.Generic;

namespace KitchenRivals.Simulation
{
    public sealed class LayoutValidationResult
    {
        /// <summary>
        /// Set last by Validate: true exactly when errors is empty.
        /// </summary>
        public bool isValid;
        public List<string> errors = new List<string>();
    }

    /// <summary>
    /// Checks a whole layout: known equipment, footprints inside the grid, no overlap, the entrance
    /// free, and every piece and required access cell reachable from the entrance (only footprints
    /// of pieces that block movement block the way).
    /// </summary>
    public static class RestaurantLayoutValidator
    {
        public static LayoutValidationResult Validate(RestaurantLayoutConfig config, List<PlacedEquipmentState> placed, Dictionary<string, EquipmentDefinition> catalog)
        {
            LayoutValidationResult result = new LayoutValidationResult();
            int width = config.width, height = config.height;
            // Both arrays cover the whole grid; occupant holds the display name of the piece on a
            // cell, or null while the cell is free.
            string[] occupant = new string[width * height];
            bool[] blocked = new bool[width * height];
            // names and footprints stay index-aligned: entry i of each belongs to the same
            // accepted piece.
            List<string> names = new List<string>();
            List<List<int>> footprints = new List<List<int>>();
            foreach (PlacedEquipmentState state in placed)
            {
                if (state == null) continue;
                EquipmentDefinition definition;
                // The null test comes first because Dictionary.TryGetValue throws on a null key.
                if (state.equipmentId == null || !catalog.TryGetValue(state.equipmentId, out definition))
                {
                    result.errors.Add("Unknown equipment: " + state.equipmentId + ".");
                    continue;
                }
                // The footprint is centred on the anchor cell (the model is centred on that cell's
                // point); width and height swap on odd quarter turns.
                bool turned = state.quarterTurns % 2 != 0;
                // A negative odd count also counts as turned, since -3 % 2 is -1.
                int footWidth = turned ? definition.height : definition.width;
                int footHeight = turned ? definition.width : definition.height;
                // Example: a 3-wide piece anchored at x 5 gives left 4 and covers 4..6, while a
                // 2-wide one gives left 5 and covers 5..6. Even sizes therefore extend right and
                // up from the anchor.
                int left = state.gridX - (footWidth - 1) / 2, bottom = state.gridY - (footHeight - 1) / 2;
                if (left < 0 || bottom < 0 || left + footWidth > width || bottom + footHeight > height)
                {
                    result.errors.Add(definition.displayName + " must fit inside the kitchen grid.");
                    continue;
                }
                List<int> cells = new List<int>();
                for (int y = bottom; y < bottom + footHeight; y++)
                {
                    for (int x = left; x < left + footWidth; x++)
                    {
                        int index = y * width + x;
                        if (occupant[index] != null)
                        {
                            result.errors.Add(definition.displayName + " overlaps " + occupant[index] + ".");
                            // Setting y past the last row and breaking leaves both loops, so the
                            // piece stops at its first overlap. Cells already written stay in the
                            // arrays, but with an error recorded the reachability pass never runs.
                            y = bottom + footHeight;
                            break;
                        }
                        // The cell is still claimed after this message, so later pieces that
                        // overlap it are still reported.
                        if (x == config.entrance.x && y == config.entrance.y)
                        {
                            result.errors.Add(definition.displayName + " blocks the entrance.");
                        }
                        occupant[index] = definition.displayName;
                        // A non-blocking piece still claims its cells for the overlap test but
                        // leaves them walkable for the flood fill.
                        blocked[index] = definition.blocksMovement;
                        cells.Add(index);
                    }
                }
                names.Add(definition.displayName);
                footprints.Add(cells);
            }
            // Reachability runs only on a layout without unknown, out-of-grid or overlapping
            // pieces, so the arrays hold one piece per cell.
            if (result.errors.Count == 0)
            {
                bool[] reached = Reach(config, blocked);
                for (int i = 0; i < footprints.Count; i++)
                {
                    // A blocking piece's own cells are never reached, so it counts as reachable
                    // through a reached cell beside it.
                    if (!Touches(footprints[i], reached, width, height))
                    {
                        result.errors.Add(names[i] + " cannot be reached from the entrance.");
                    }
                }
                if (config.requiredAccessCells != null)
                {
                    foreach (GridCell cell in config.requiredAccessCells)
                    {
                        // An out-of-grid access cell is reported like an unreached one; the bounds
                        // test runs first so the array index stays in range.
                        if (cell.x < 0 || cell.y < 0 || cell.x >= width || cell.y >= height || !reached[cell.y * width + cell.x])
                        {
                            result.errors.Add("Cell " + cell.x + ", " + cell.y + " must stay reachable from the entrance.");
                        }
                    }
                }
            }
            result.isValid = result.errors.Count == 0;
            return result;
        }

        // Flood fill from the entrance over cells that no movement-blocking footprint covers.
        static bool[] Reach(RestaurantLayoutConfig config, bool[] blocked)
        {
            int width = config.width, height = config.height;
            bool[] reached = new bool[width * height];
            GridCell entrance = config.entrance;
            // An entrance outside the grid reaches nothing, so every piece and access cell is then
            // reported unreachable.
            if (entrance.x < 0 || entrance.y < 0 || entrance.x >= width || entrance.y >= height) return reached;
            Queue<int> open = new Queue<int>();
            // The entrance is seeded without a blocked test; Validate only gets here when no piece
            // covers it.
            reached[entrance.y * width + entrance.x] = true;
            open.Enqueue(entrance.y * width + entrance.x);
            while (open.Count > 0)
            {
                int index = open.Dequeue();
                int x = index % width, y = index / width;
                // Four-way steps only: diagonal neighbours do not connect.
                Visit(x + 1, y); Visit(x - 1, y); Visit(x, y + 1); Visit(x, y - 1);
            }
            return reached;

            // A cell is marked when it is queued, not when it is dequeued, so each cell enters the
            // queue at most once.
            void Visit(int x, int y)
            {
                if (x < 0 || y < 0 || x >= width || y >= height) return;
                int index = y * width + x;
                if (reached[index] || blocked[index]) return;
                reached[index] = true;
                open.Enqueue(index);
            }
        }

        // A piece is reachable when one of its cells, or a cell beside it, was reached.
        static bool Touches(List<int> cells, bool[] reached, int width, int height)
        {
            foreach (int index in cells)
            {
                int x = index % width, y = index / width;
                // Each neighbour test checks the grid edge first, so index ± 1 cannot wrap into
                // the next row and index ± width stays in range.
                if (reached[index]
                    || (x + 1 < width && reached[index + 1]) || (x > 0 && reached[index - 1])
                    || (y + 1 < height && reached[index + width]) || (y > 0 && reached[index - width]))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

using System;
using System.Collections.Generic;

namespace KitchenRivals.Simulation
{
    /// <summary>A cell of the restaurant layout grid.</summary>
    [Serializable]
    public struct GridCell
    {
        public int x;
        public int y;

        public GridCell(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>The layout grid: its size, the entrance cell and the cells that must stay reachable from it.</summary>
    public sealed class RestaurantLayoutConfig
    {
        public int width;
        public int height;
        public GridCell entrance;
        public List<GridCell> requiredAccessCells = new List<GridCell>();
    }

    /// <summary>Runtime equipment definition, built by EquipmentDefinitionSO.ToDefinition.</summary>
    public sealed class EquipmentDefinition
    {
        public string id;
        public string displayName;
        public int purchasePrice;
        public int sellPrice;
        public int width = 1;
        public int height = 1;
        public bool blocksMovement = true;

        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(displayName) || purchasePrice < 0 || sellPrice < 0 || width < 1 || height < 1)
            {
                throw new InvalidOperationException(id + ": invalid equipment definition.");
            }
        }
    }
}

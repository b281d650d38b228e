using System.Collections.Generic;
using System.Linq;

namespace DbManager.DbOperatons
{
    public partial class DatabaseEntities
    {
        /// <summary>
        /// Cost of the recipe with this item code from its direct components: quantity times the component's
        /// last purchase cost (mean over the warehouses that have one). One value, null when the recipe does
        /// not exist.
        /// </summary>
        public IEnumerable<double?> getRecipeBasicCost(string itemCodeRecipe)
        {
            long? recipeId = this.ItemIdByCode(itemCodeRecipe);
            if (!recipeId.HasValue)
            {
                return new double?[] { null };
            }
            return new double?[] { this.Components(recipeId.Value).Sum(c => (double)c.Quantity * this.ComponentCost(c.ItemIdMaterials, false)) };
        }

        /// <summary>
        /// Cost of the recipe with this item code from its direct components: quantity times the component's
        /// average cost (mean over the warehouses that have one). One value, null when the recipe does not exist.
        /// </summary>
        public IEnumerable<double?> getRecipeActualCost(string itemCodeRecipe)
        {
            long? recipeId = this.ItemIdByCode(itemCodeRecipe);
            if (!recipeId.HasValue)
            {
                return new double?[] { null };
            }
            return new double?[] { this.Components(recipeId.Value).Sum(c => (double)c.Quantity * this.ComponentCost(c.ItemIdMaterials, true)) };
        }

        /// <summary>
        /// Average cost of the recipe with this item code, where a component that has its own bill of
        /// materials is costed from its components, down to every level. One value, null when the recipe does
        /// not exist.
        /// </summary>
        public IEnumerable<double?> getItemSubLevelRecipeCost(string itemCodeRecipe)
        {
            long? recipeId = this.ItemIdByCode(itemCodeRecipe);
            if (!recipeId.HasValue)
            {
                return new double?[] { null };
            }
            return new double?[] { this.SubLevelCost(recipeId.Value, new HashSet<long>()) };
        }

        /// <summary>
        /// Share of one component (by item code) in the sub-level cost of the recipe: its quantity in the recipe
        /// times its own sub-level cost. One value, null when the recipe or the component does not exist, 0 when
        /// the item is not a component of the recipe.
        /// </summary>
        public IEnumerable<double?> getItemSubLevelRecipeCostForSingleItem(string itemCodeRecipe, string itemCode)
        {
            long? recipeId = this.ItemIdByCode(itemCodeRecipe);
            long? componentId = this.ItemIdByCode(itemCode);
            if (!recipeId.HasValue || !componentId.HasValue)
            {
                return new double?[] { null };
            }
            var visited = new HashSet<long> { recipeId.Value };
            double cost = this.Components(recipeId.Value)
                .Where(w => w.ItemIdMaterials == componentId.Value)
                .Sum(c => (double)c.Quantity * this.SubLevelCost(c.ItemIdMaterials, visited));
            return new double?[] { cost };
        }

        private long? ItemIdByCode(string itemCode)
        {
            return this.Items.AsNoTracking().Where(w => w.ItemCode == itemCode).Select(s => (long?)s.ID).FirstOrDefault();
        }

        private BillOfMaterials[] Components(long recipeId)
        {
            return this.BillOfMaterials.AsNoTracking().Where(w => w.ItemId == recipeId).ToArray();
        }

        /// <summary>
        /// Mean over the warehouses of the average cost (or of the last cost) of an item; 0 without cost rows.
        /// </summary>
        private double ComponentCost(long itemId, bool average)
        {
            double[] costs = this.ItemsCost.AsNoTracking()
                .Where(w => w.ItemId == itemId)
                .Select(s => average ? s.AvgCost : s.LastCost)
                .ToArray();
            return costs.Length == 0 ? 0 : costs.Average();
        }

        /// <summary>
        /// Average cost of an item, taken from its components when it has a bill of materials. An item met
        /// again further down its own chain is costed by its average cost, so a loop ends.
        /// </summary>
        private double SubLevelCost(long itemId, HashSet<long> visited)
        {
            BillOfMaterials[] components = this.Components(itemId);
            if (components.Length == 0 || !visited.Add(itemId))
            {
                return this.ComponentCost(itemId, true);
            }
            double cost = components.Sum(c => (double)c.Quantity * this.SubLevelCost(c.ItemIdMaterials, visited));
            visited.Remove(itemId);
            return cost;
        }
    }
}

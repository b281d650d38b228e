/*
 * Holds one line of an item list, tied to it by the nullable ListItemID, with a barcode, a
 * description, the ItemModel and audit fields.
 */
using System;

namespace Common.Model
{
    public class ItemListLineModel
    {
        public string Barcode { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string Description { get; set; }

        public long ID { get; set; }

        public ItemModel Item { get; set; }

        public long? ListItemID { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }

        /// <summary>
        /// Declaring this constructor removes the implicit parameterless one, so every line must be
        /// created with a price group id or null, and the private setter means the value is set
        /// only here.
        /// </summary>
        public ItemListLineModel(long? specificPriceGroupID)
        {
            SpecificPriceGroupID = specificPriceGroupID;
        }

        /// <summary>The price group the line's item prices were read for (null: all groups).</summary>
        public long? SpecificPriceGroupID { get; private set; }
    }
}

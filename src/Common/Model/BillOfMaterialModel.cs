/*
 * One entry of an item's bill of materials: the material as a full ItemModel, its kind and a
 * decimal quantity.
 */
using Common.Enum;

namespace Common.Model
{
    public class BillOfMaterialModel
    {
        public long ID { get; set; }

        public long ItemId { get; set; }

        public ItemModel ItemMaterial { get; set; }

        public MaterialType MaterialType { get; set; }

        public decimal Quantity { get; set; }
    }
}

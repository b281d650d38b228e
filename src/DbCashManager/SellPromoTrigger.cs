/*
 * Entity row that relates an item, a triggering item and an optional trigger group to a sell
 * promotion.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class SellPromoTrigger
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public long ID_Item { get; set; }

        public long ID_SellPromo { get; set; }

        /// <summary>
        /// DiscountPrice, Quantity and TriggerValue are all nullable, so a row may leave any of
        /// them empty.
        /// </summary>
        public double? DiscountPrice { get; set; }

        public long TriggerItemID { get; set; }

        public double? Quantity { get; set; }

        public long UpdateDate { get; set; }

        public double? TriggerValue { get; set; }

        public long? TriggerGroupID { get; set; }

        public bool OnlyFidelity { get; set; }
    }
}

/*
 * Maps one trigger line of a promotion, with an optional Quantity, TriggerValue and DiscountPrice.
 * Only ID_SellPromo and ID_Item are mapped as foreign keys with navigations, paired with the
 * SellPromoTrigger collections on SellPromo and Items.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class SellPromoTrigger
    {
        [Key]
        public long ID { get; set; }
        public long ID_SellPromo { get; set; }
        public long ID_Item { get; set; }
        public double? Quantity { get; set; }
        public double? TriggerValue { get; set; }
        public double? DiscountPrice { get; set; }
        /// <summary>
        /// TriggerItemID is required and TriggerGroupID is optional, but both are plain columns, so
        /// the rows they refer to are neither loaded nor checked through this class.
        /// </summary>
        public long TriggerItemID { get; set; }
        public long? TriggerGroupID { get; set; }
        public bool? OnlyFidelity { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        [ForeignKey("ID_SellPromo")]
        [InverseProperty("SellPromoTrigger")]
        public virtual SellPromo SellPromo { get; set; }

        [ForeignKey("ID_Item")]
        [InverseProperty("SellPromoTrigger")]
        public virtual Items Items { get; set; }
    }
}

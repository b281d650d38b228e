/*
 * Maps one last-call line of a promotion: a PriceDiscount on one item with a Pieces count and an
 * optional OnlyFidelity flag. ID_SellPromo and ID_Item are required keys, and their navigations
 * pair with SellPromo.SellPromoLastCall and Items.SellPromoLastCall.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class SellPromoLastCall
    {
        [Key]
        public long ID { get; set; }
        public long ID_SellPromo { get; set; }
        public long ID_Item { get; set; }
        public double PriceDiscount { get; set; }
        public int Pieces { get; set; }
        public bool? OnlyFidelity { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        [ForeignKey("ID_SellPromo")]
        [InverseProperty("SellPromoLastCall")]
        public virtual SellPromo SellPromo { get; set; }

        [ForeignKey("ID_Item")]
        [InverseProperty("SellPromoLastCall")]
        public virtual Items Items { get; set; }
    }
}

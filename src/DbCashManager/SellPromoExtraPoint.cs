/*
 * Entity row that attaches an extra point amount for one item to a sell promotion. The ID is
 * assigned by the caller, not generated by the database.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class SellPromoExtraPoint
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public long ID_Item { get; set; }

        public long ID_SellPromo { get; set; }

        public double ExtraPoint { get; set; }

        public bool OnlyFidelity { get; set; }

        public long UpdateDate { get; set; }
    }
}

/*
 * Entity row that links one item to a sell promotion through ID_Item and ID_SellPromo. It stores a
 * price discount and an optional quantity cap.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class SellPromoDiscount
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public long ID_Item { get; set; }

        public long ID_SellPromo { get; set; }

        public double PriceDiscount { get; set; }

        /// <summary>
        /// Nullable, so a row may carry no quantity limit.
        /// </summary>
        public double? MaxQuantity { get; set; }

        public bool OnlyFidelity { get; set; }

        public long UpdateDate { get; set; }
    }
}

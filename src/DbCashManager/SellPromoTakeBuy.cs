/*
 * Entity row that ties one item to a sell promotion with integer Take and Buy counts.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class SellPromoTakeBuy
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public long ID_Item { get; set; }

        public long ID_SellPromo { get; set; }

        public int Buy { get; set; }

        /// <summary>
        /// Nullable, unlike OnlyFidelity below, so the row may leave this flag unset.
        /// </summary>
        public bool? OnlyOne { get; set; }

        public int Take { get; set; }

        public bool OnlyFidelity { get; set; }

        public long UpdateDate { get; set; }
    }
}

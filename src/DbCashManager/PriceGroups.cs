/*
 * Price group row with blocked, discount and promo flags, an int currency and optional percentage
 * caps.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class PriceGroups
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public bool Blocked { get; set; }

        public bool CanDiscount { get; set; }

        public bool CanPromo { get; set; }

        public int Currency { get; set; }

        /// <summary>
        /// Decimal? here while CardDiscountPercent is double?, so comparing the two needs a cast.
        /// </summary>
        public decimal? MaxDiscountPercent { get; set; }

        public double? CardDiscountPercent { get; set; }

        public string PriceGroup { get; set; }

        public long UpdateDate { get; set; }
    }
}

/*
 * Import record for a promo row: code, type, category, description, supplier reference, date span,
 * prices, buy/take counts and trigger item details.
 */
using System;
using Common.Enum;

namespace Common.Model.Imports
{
    public class ImportPromoModel : ImportModel
    {
        public int? Buy { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// FromDate and ToDate are non-nullable, so each defaults to DateTime.MinValue when a row
        /// leaves it unset.
        /// </summary>
        public DateTime FromDate { get; set; }

        public bool OnlyFidelity { get; set; }

        public double? Price { get; set; }

        public double? PricePromo { get; set; }

        public PromoCategory PromoCategory { get; set; }

        public string PromoCode { get; set; }

        public PromoType PromoType { get; set; }

        public string Reference { get; set; }

        public long SupplierId { get; set; }

        public int? Take { get; set; }

        public DateTime ToDate { get; set; }

        public string TriggerItem { get; set; }

        public string TriggerItemDescr { get; set; }

        public double? TriggerQuantity { get; set; }
    }
}

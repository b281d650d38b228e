/*
 * Sell promo search by code, description, supplier, date range and states. SellPromoType is
 * non-nullable, so it always holds a value, the enum's zero member when unassigned.
 */
using System;
using Common.Enum;

namespace Common.Model.Filter
{
    public class SellPromoFilter : GenericFilter
    {
        public PromoType SellPromoType { get; set; }

        public long? SupplierId { get; set; }

        public string SellPromoCode { get; set; }

        public string Description { get; set; }

        public DateTime? FromDateTime { get; set; }

        public DateTime? ToDateTime { get; set; }

        public bool? Confirmed { get; set; }

        public bool? Active { get; set; }

        public bool? Expired { get; set; }

        public bool WithLine { get; set; }
    }
}

/*
 * Holds one item's price in one price group, with PriceGroupID beside the PriceGroup name, a
 * double Price and RecommendedPrice, a currency, and a nullable Blocked flag that can also be
 * unset.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class PriceTableModel
    {
        public bool? Blocked { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public Currencies Currency { get; set; }

        public long ID { get; set; }

        public long ItemID { get; set; }

        public double Price { get; set; }

        public string PriceGroup { get; set; }

        public long PriceGroupID { get; set; }

        public double RecommendedPrice { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

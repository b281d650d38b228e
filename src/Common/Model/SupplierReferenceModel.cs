/*
 * Links one item to one supplier under the supplier's reference code, with last, list and average
 * prices, a promo flag and a promo price, plus audit fields.
 */
using System;

namespace Common.Model
{
    public class SupplierReferenceModel
    {
        public long ID { get; set; }

        public long? ServerID { get; set; }

        public long ItemID { get; set; }

        public string ItemCode { get; set; }

        public string Description { get; set; }

        public long SupplierId { get; set; }

        public string Supplier { get; set; }

        public string Reference { get; set; }

        public double LastPrice { get; set; }

        public double ListPrice { get; set; }

        public double AvgPrice { get; set; }

        /// <summary>
        /// PricePromo is a plain double kept apart from InPromo; this class does not check the flag
        /// before the price is read.
        /// </summary>
        public bool InPromo { get; set; }

        public double PricePromo { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

using System;

namespace StandardHelper.Models.Internal
{
    /// <summary>
    /// One item as sent to the electronic shelf labels: code, price, promotion and weight/volume data.
    /// </summary>
    public class ItemForElectronicPriceModel
    {
        public long ItemId { get; set; }

        public string ItemCode { get; set; }

        public string Description { get; set; }

        public string Ean { get; set; }

        /// <summary>All barcodes of the item joined with '|'.</summary>
        public string EanList { get; set; }

        public int? Plu { get; set; }

        public string UM { get; set; }

        public double ItemWeight { get; set; }

        public double Stock { get; set; }

        public double UnitPrice { get; set; }

        public double? DiscountUnitPrice { get; set; }

        public double? TotalPrice { get; set; }

        public string PromoType { get; set; }

        public DateTime? FromPromoDisc { get; set; }

        public DateTime? ToPromoDisc { get; set; }
    }
}

/*
 * Flat row for a per-item sales report with category, department, VAT and payment data, and no
 * behaviour. Its numbers mix decimal (AssetValue, Price, VatAmountTotal) and double (Quantity,
 * Total, percentages), so using them together in arithmetic needs an explicit cast.
 */
namespace Common.Model
{
    public class ReportItemWithCategoryModel
    {
        public decimal AssetValue { get; set; }

        public long? Categories { get; set; }

        public string Department { get; set; }

        public string Description { get; set; }

        public int? DisplayOrder { get; set; }

        public double Incassato { get; set; }

        public bool IsReturn { get; set; }

        public string ItemCode { get; set; }

        public long ItemId { get; set; }

        public double ItemRemaning { get; set; }

        public string ItemVCode { get; set; }

        /// <summary>
        /// ItemVid is nullable and the ItemV strings are reference types, so rows without that link
        /// leave them null.
        /// </summary>
        public long? ItemVid { get; set; }

        public string ItemVName { get; set; }

        public string PaymentMethod { get; set; }

        /// <summary>
        /// PercentageOfSale and PercOfTotalSold are plain doubles set by whoever fills the row;
        /// nothing here derives or bounds them.
        /// </summary>
        public double PercentageOfSale { get; set; }

        public double PercOfTotalSold { get; set; }

        public decimal Price { get; set; }

        public double Quantity { get; set; }

        public double Total { get; set; }

        public string TranscodeItemCode { get; set; }

        public decimal VatAmountTotal { get; set; }

        public string VatCode { get; set; }

        public string VatNat { get; set; }

        public double VatValue { get; set; }
    }
}

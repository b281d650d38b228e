/*
 * Maps a wide staging row for imported data: bookkeeping columns for the import itself (type,
 * state, error count and messages, raw JSON), followed by item, price, promotion and document-line
 * fields. Almost all of those fields are nullable, so one row shape can serve imports that fill
 * only some of them. It declares no navigation properties, so values such as SupplierId and
 * Department are plain numbers with no foreign key tying them to other tables.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    public partial class ImportsBuffer
    {
        [Key]
        public long ID { get; set; }
        public long ImportType { get; set; }
        public int ImportState { get; set; }
        /// <summary>
        /// OnErrorCount, LastError and ErrorMessage keep failure details on the row itself instead
        /// of in a separate table.
        /// </summary>
        public int OnErrorCount { get; set; }
        public string LastError { get; set; }
        public string ErrorMessage { get; set; }
        public string JsonContent { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// DateImport, TimeStampImport and the other date-like fields are long values, while
        /// DateRegistration is a nullable DateTime, so the two kinds cannot be compared without a
        /// conversion.
        /// </summary>
        public long DateImport { get; set; }
        public long? TimeStampImport { get; set; }
        public DateTime? DateRegistration { get; set; }
        public int? FromUser { get; set; }
        public string BarrierCode { get; set; }
        public long SupplierId { get; set; }
        public string Reference { get; set; }
        public string Barcode { get; set; }
        public int? BarcodeType { get; set; }
        public double? Multiplier { get; set; }
        public int? UM { get; set; }
        public string Description { get; set; }
        public string DescriptionShort { get; set; }
        public string Brand { get; set; }
        public string Category { get; set; }
        public string MainCategory { get; set; }
        public int? Department { get; set; }
        public string Ingredients1 { get; set; }
        public string Ingredients2 { get; set; }
        public string Ingredients3 { get; set; }
        public string CategoryItem { get; set; }
        public string OriginItem { get; set; }
        public string CaliberItem { get; set; }
        public double? Height { get; set; }
        public double? Thickness { get; set; }
        public double? Length { get; set; }
        public double? Volume { get; set; }
        public double? Weight { get; set; }
        public int? ItemState { get; set; }
        public int? ItemSellType { get; set; }
        public int? ItemType { get; set; }
        public string CashCategory { get; set; }
        public int? CashCategoryOrder { get; set; }
        public int? Balance { get; set; }
        public int? PLU { get; set; }
        public int? PLUType { get; set; }
        public bool? VariablePricePLU { get; set; }
        /// <summary>
        /// Price, ListCost and VatValue are nullable doubles, whereas GetItems_Result holds Price
        /// and VatValue as decimal, so moving values between them needs explicit casts.
        /// </summary>
        public double? Price { get; set; }
        public double? ListCost { get; set; }
        public double? VatValue { get; set; }
        public decimal? PxC { get; set; }
        public decimal? CxS { get; set; }
        public decimal? SxP { get; set; }
        public string RifattReference { get; set; }
        public string RifattSuppCode { get; set; }
        public string RifattSuppName { get; set; }
        public string PromoCode { get; set; }
        public int? PromoType { get; set; }
        public int? PromoCategory { get; set; }
        public long? FromDate { get; set; }
        public long? ToDate { get; set; }
        public double? PricePromo { get; set; }
        public int? Buy { get; set; }
        public int? Take { get; set; }
        public double? TriggerQuantity { get; set; }
        public string TriggerItem { get; set; }
        public string TriggerItemDescr { get; set; }
        public bool? OnlyFidelity { get; set; }
        public double? ExtraPoints { get; set; }
        public string DocumentNumber { get; set; }
        /// <summary>
        /// RowNumber and SupplierId are among the few non-nullable fields, so they read as 0 when
        /// an import does not set them.
        /// </summary>
        public int RowNumber { get; set; }
        public long? DateDocument { get; set; }
        public string CediCode { get; set; }
        public string Lot { get; set; }
        public long? Expiration { get; set; }
        public double? Quantity { get; set; }
    }
}

/*
 * Holds one row of the movement view, keyed by MOVID. A row has a date, document, reason and
 * reference text, the item, cost centre and asset, and the value and quantity. It also carries the
 * RIMANENZA and DISPONIBILITA figures, VAT data, price and an OnBarrierTotal.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    /// <summary>
    /// Read-only view of stock movements with their document, value and remaining quantities.
    /// </summary>
    public partial class vwMovimento
    {
        [Key]
        public long MOVID { get; set; }
        public DateTime? Data { get; set; }
        public long? IDDOC { get; set; }
        public string REASON { get; set; }
        public string DOCUMENT { get; set; }
        public string RIFERIMENTO { get; set; }
        public long ItemID { get; set; }
        public string ItemCode { get; set; }
        public string Description { get; set; }
        public string CostCenter { get; set; }
        public string ASSET { get; set; }
        /// <summary>
        /// VALORE and QTA are double, while RIMANENZA, DISPONIBILITA, Price and OnBarrierTotal are
        /// decimal, so arithmetic across them needs explicit casts.
        /// </summary>
        public double VALORE { get; set; }
        public decimal? RIMANENZA { get; set; }
        public decimal? DISPONIBILITA { get; set; }
        public double QTA { get; set; }
        public DateTime? Registration { get; set; }
        public bool? Updated { get; set; }
        public string VatCode { get; set; }
        public string VatNat { get; set; }
        public decimal Price { get; set; }
        public decimal? OnBarrierTotal { get; set; }
    }
}

/*
 * Holds one row of the item-with-category view. A row has registration date and time, device, a
 * return flag, and item, department, category, supplier, payment and VAT data, plus amounts. The
 * class has no navigation properties and no logic.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    /// <summary>
    /// Read-only view of sold item lines with their category, department, VAT and payment data.
    /// </summary>
    public partial class vwItemWithCategory
    {
        [Key]
        public long ID { get; set; }
        public DateTime? Registration { get; set; }
        /// <summary>
        /// Time is kept apart from Registration, as a nullable TimeSpan.
        /// </summary>
        public TimeSpan? Time { get; set; }
        public DateTime? DateMovement { get; set; }
        public string Device { get; set; }
        public long? CashBarrier { get; set; }
        public bool IsReturn { get; set; }
        public long ItemId { get; set; }
        public string ItemCode { get; set; }
        public string Description { get; set; }
        public long? ItemDepartment { get; set; }
        public string Department { get; set; }
        public long? Categories { get; set; }
        public long? Supplier { get; set; }
        public string PaymentMethod { get; set; }
        public string VatCode { get; set; }
        public string VatNat { get; set; }
        /// <summary>
        /// Price, CostAmount and VatAmount are decimal, while TotalAmount and Quantity are double.
        /// C# will not mix the two types implicitly, so sums across them need explicit casts.
        /// </summary>
        public decimal Price { get; set; }
        public long? ItemVid { get; set; }
        public string ItemVName { get; set; }
        public string ItemVCode { get; set; }
        public decimal CostAmount { get; set; }
        public double TotalAmount { get; set; }
        public decimal VatAmount { get; set; }
        public double Quantity { get; set; }
        public int? RestaurantMenuCategoryDisplayOrder { get; set; }
    }
}

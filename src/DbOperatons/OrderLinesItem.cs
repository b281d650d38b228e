/*
 * Maps one item line of a supplier order, required to belong to one Orders row and one Items row,
 * with quantities, unit and promotional costs, VAT and totals.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("OrderLinesItem")]
    public partial class OrderLinesItem
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public string CratedBy { get; set; }
        public long CreationDate { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// InPromo and UnitCostPromo are separate, so a line can have InPromo set while
        /// UnitCostPromo is null.
        /// </summary>
        public bool InPromo { get; set; }
        public long ItemID { get; set; }
        public long OrderID { get; set; }
        public int Packages { get; set; }
        public double Quantity { get; set; }
        public string SuppRef { get; set; }
        public long SuppRefId { get; set; }
        /// <summary>
        /// TotalCostNoVat, TotalCostVat and Vat are stored values; nothing in this class derives
        /// them from Quantity and UnitCost.
        /// </summary>
        public double TotalCostNoVat { get; set; }
        public double TotalCostVat { get; set; }
        public int UMs { get; set; }
        public double UnitCost { get; set; }
        public double? UnitCostPromo { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
        public double Vat { get; set; }

        [ForeignKey("OrderID")]
        public virtual Orders Orders { get; set; }
        [ForeignKey("ItemID")]
        public virtual Items Items { get; set; }
    }
}

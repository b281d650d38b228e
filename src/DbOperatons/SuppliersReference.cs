/*
 * Maps the SuppliersReference table: each row ties one item to one supplier. It carries that
 * supplier's reference code, the average, last, list and promotional prices, and the total
 * quantity. Item and Supplier are required keys, and ServerID may be null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("SuppliersReference")]
    public partial class SuppliersReference
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public double AvgPrice { get; set; }
        public string CreatedBy { get; set; }
        public long CreatedDate { get; set; }
        /// <summary>
        /// PricePromo is a non-nullable double, so it holds a number even when InPromo is false.
        /// </summary>
        public bool InPromo { get; set; }
        public long Item { get; set; }
        public double LastPrice { get; set; }
        public double ListPrice { get; set; }
        public double PricePromo { get; set; }
        public string Reference { get; set; }
        public long? ServerID { get; set; }
        public long Supplier { get; set; }
        public double TotalQuantity { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        [ForeignKey("Item")]
        public virtual Items Items { get; set; }
        [ForeignKey("Supplier")]
        public virtual Suppliers Suppliers { get; set; }
    }
}

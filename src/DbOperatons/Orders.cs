/*
 * Maps a supplier order header with its status flags, dates and totals, owning its lines through
 * OrderLinesItem, which InverseProperty pairs with OrderLinesItem.Orders.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("Orders")]
    public partial class Orders
    {
        /// <summary>
        /// The line set starts empty so lines can be added to a new order before it is saved.
        /// </summary>
        public Orders()
        {
            OrderLinesItem = new HashSet<OrderLinesItem>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public string CodeOrder { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public long DateOrder { get; set; }
        public long? DateRecived { get; set; }
        public long? DateRecivedExp { get; set; }
        public long? DateSent { get; set; }
        public bool InError { get; set; }
        public bool Sent { get; set; }
        /// <summary>
        /// Supplier and Warehouse are required foreign-key columns despite lacking an Id suffix;
        /// ForeignKey binds them to the Suppliers and Warehouses navigations.
        /// </summary>
        public long Supplier { get; set; }
        public bool ToSend { get; set; }
        /// <summary>
        /// TotalItems, TotalItemsWeight, TotalNoVat and TotalVat are stored, not computed from
        /// OrderLinesItem here.
        /// </summary>
        public int TotalItems { get; set; }
        public double TotalItemsWeight { get; set; }
        public double TotalNoVat { get; set; }
        public double TotalVat { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
        public long Warehouse { get; set; }

        [ForeignKey("Supplier")]
        public virtual Suppliers Suppliers { get; set; }
        [ForeignKey("Warehouse")]
        public virtual Warehouses Warehouses { get; set; }
        [InverseProperty("Orders")]
        public virtual ICollection<OrderLinesItem> OrderLinesItem { get; set; }
    }
}

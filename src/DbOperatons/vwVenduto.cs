using System;
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    /// <summary>
    /// Read-only view of sold quantities per sale line.
    /// </summary>
    public partial class vwVenduto
    {
        [Key]
        public long ID { get; set; }
        public string ItemCode { get; set; }
        public string Description { get; set; }
        public double Quantity { get; set; }
        public DateTime? Registration { get; set; }
    }
}

/*
 * Maps the WarehousesServerMap table: each row pairs one warehouse, through WarehousesID, with one
 * ServerSlaveID. Its Warehouses navigation is the inverse of Warehouses.WarehousesServerMap.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("WarehousesServerMap")]
    public partial class WarehousesServerMap
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long WarehousesID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("WarehousesID")]
        public virtual Warehouses Warehouses { get; set; }
    }
}

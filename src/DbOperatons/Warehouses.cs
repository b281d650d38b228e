/*
 * Maps the Warehouses table: a named warehouse with a type, a CediCode, audit fields and a
 * required accounting sub-account. It links to server slaves in two ways: through the nullable
 * ServerSlaveID with its ServerSlave navigation, and through the WarehousesServerMap rows that
 * point back to it. The constructor starts that set and the ItemStock set empty, so stock rows and
 * mappings can be added without null checks.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("Warehouses")]
    public partial class Warehouses
    {
        public Warehouses()
        {
            WarehousesServerMap = new HashSet<WarehousesServerMap>();
            ItemStock = new HashSet<ItemStocks>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public string CediCode { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public long ServerID { get; set; }
        public long? ServerSlaveID { get; set; }
        public long SubAccountingAccount { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
        public string Warehouse { get; set; }
        public int WarehouseType { get; set; }

        [ForeignKey("SubAccountingAccount")]
        public virtual AccountingAccounts AccountingAccounts { get; set; }
        [ForeignKey("ServerSlaveID")]
        public virtual ServerSlave ServerSlave { get; set; }
        [InverseProperty("Warehouses")]
        public virtual ICollection<WarehousesServerMap> WarehousesServerMap { get; set; }
        /// <summary>
        /// ItemStock is the inverse of the Warehouses navigation on ItemStocks.
        /// </summary>
        [InverseProperty("Warehouses")]
        public virtual ICollection<ItemStocks> ItemStock { get; set; }
    }
}

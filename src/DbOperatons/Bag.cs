/*
 * Maps one row of the Bag table with code, description, decimal balance and price amounts, and
 * optional production, close and warehouse values.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("Bag")]
    public partial class Bag
    {
        /// <summary>
        /// Option None means the database generates no value, so the caller must set a unique ID
        /// before insert, unlike the identity keys of the other tables.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }
        public decimal Balance { get; set; }
        public decimal BalanceValue { get; set; }
        public long? CloseDate { get; set; }
        public long? CloseTime { get; set; }
        public string Code { get; set; }
        public string Descr { get; set; }
        public bool Enabled { get; set; }
        public long? ProductionDate { get; set; }
        public long? ProductionHour { get; set; }
        public decimal SellPrice { get; set; }
        public long? Warehouse { get; set; }
    }
}

/*
 * Maps a CashBarrier row for Entity Framework: its columns, a required link to one warehouse and
 * the server-map rows that point back to it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class CashBarrier
    {
        /// <summary>
        /// The collection starts empty, so code can add server-map rows to a new barrier before
        /// saving it without a null check.
        /// </summary>
        public CashBarrier()
        {
            this.CashBarrierServerMap = new HashSet<CashBarrierServerMap>();
        }

        [Key]
        public long ID { get; set; }
        public long? ServerID { get; set; }
        public string CashName { get; set; }
        public string Description { get; set; }
        public string Address { get; set; }
        public string SerialNo { get; set; }
        public int CashCode { get; set; }
        public int CashType { get; set; }
        public bool Enabled { get; set; }
        public int? State { get; set; }
        public long Warehouse { get; set; }
        public long? CustomerId { get; set; }
        public string BarrierCode { get; set; }
        public string HeaderCode { get; set; }
        public string Session { get; set; }
        public int HasLines { get; set; }
        public int IsRt { get; set; }
        public int? RestaurantState { get; set; }
        public long? Restaurant { get; set; }
        public int? TakeAway { get; set; }
        public string Notes { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        /// <summary>
        /// Warehouse is a non-nullable long, so EF makes this link required and every barrier must
        /// reference an existing Warehouses row.
        /// </summary>
        [ForeignKey("Warehouse")]
        public virtual Warehouses Warehouses { get; set; }

        /// <summary>
        /// Pairs this collection with the CashBarrier navigation on CashBarrierServerMap, so EF
        /// builds one relationship.
        /// </summary>
        [InverseProperty("CashBarrier")]
        public virtual ICollection<CashBarrierServerMap> CashBarrierServerMap { get; set; }
    }
}

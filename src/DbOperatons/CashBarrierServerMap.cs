/*
 * Links one CashBarrier to a ServerSlaveID through the required CashBarrierID key; InverseProperty
 * pairs it with the CashBarrierServerMap collection, so a barrier may have several mappings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class CashBarrierServerMap
    {
        [Key]
        public long ID { get; set; }
        public long CashBarrierID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("CashBarrierID")]
        [InverseProperty("CashBarrierServerMap")]
        public virtual CashBarrier CashBarrier { get; set; }
    }
}

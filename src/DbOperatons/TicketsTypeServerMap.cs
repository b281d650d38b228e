/*
 * Pairs one TicketsType with one ServerSlaveID. TicketsTypeID is the key behind the TicketsType
 * navigation, which is the inverse of TicketsType.TicketsTypeServerMap.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class TicketsTypeServerMap
    {
        [Key]
        public long ID { get; set; }
        public long TicketsTypeID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("TicketsTypeID")]
        [InverseProperty("TicketsTypeServerMap")]
        public virtual TicketsType TicketsType { get; set; }
    }
}

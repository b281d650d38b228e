using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    /// <summary>
    /// An operation the master queues for one slave server (by IpDestination and the slave's
    /// ProgressiveId), e.g. the new state of an import buffer row whose ID is in Operation.
    /// </summary>
    [Table("SyncroUpdate")]
    public partial class SyncroUpdate
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long SynchroDateTime { get; set; }
        public int OperationType { get; set; }
        public string Operation { get; set; }
        public string IpDestination { get; set; }
        public long ProgressiveId { get; set; }
    }
}

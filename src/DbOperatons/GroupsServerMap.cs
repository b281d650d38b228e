/*
 * Links one group to a ServerSlaveID; a group can have many such rows, reached through
 * Groups.GroupsServerMap, and ServerSlaveID has no navigation of its own.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class GroupsServerMap
    {
        [Key]
        public long ID { get; set; }
        public long GroupsID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("GroupsID")]
        [InverseProperty("GroupsServerMap")]
        public virtual Groups Groups { get; set; }
    }
}

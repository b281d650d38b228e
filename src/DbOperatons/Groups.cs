/*
 * Maps a named group that owns its member lines and its per-server mapping rows, both collections
 * tied back through InverseProperty("Groups").
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class Groups
    {
        /// <summary>
        /// The collections start as empty HashSets so a new group can take lines and server maps at
        /// once without null checks.
        /// </summary>
        public Groups()
        {
            this.GroupLines = new HashSet<GroupLines>();
            this.GroupsServerMap = new HashSet<GroupsServerMap>();
        }

        [Key]
        public long ID { get; set; }
        public long? ServerID { get; set; }
        public string GroupName { get; set; }
        public string GroupCode { get; set; }
        public int GroupType { get; set; }
        public long? NumerationID { get; set; }
        public bool ToSend { get; set; }
        public long? UpdateDate { get; set; }

        [InverseProperty("Groups")]
        public virtual ICollection<GroupLines> GroupLines { get; set; }

        [InverseProperty("Groups")]
        public virtual ICollection<GroupsServerMap> GroupsServerMap { get; set; }
    }
}

/*
 * Pairs one user, through UsersID, with one ServerSlaveID. Its Users navigation is the inverse of
 * Users.UsersServerMap.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class UsersServerMap
    {
        [Key]
        public long ID { get; set; }
        public long UsersID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("UsersID")]
        [InverseProperty("UsersServerMap")]
        public virtual Users Users { get; set; }
    }
}

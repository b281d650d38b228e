/*
 * Holds a user with login data, name, contact data, level, cash privileges, operator increase and
 * discount limits, and audit fields. It also holds the UsersServerMap rows that point back to it,
 * and the constructor starts that set empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class Users
    {
        public Users()
        {
            this.UsersServerMap = new HashSet<UsersServerMap>();
        }

        [Key]
        public long ID { get; set; }
        public long? ServerID { get; set; }
        public int UserLevel { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Cell { get; set; }
        public string Email { get; set; }
        public string Info { get; set; }
        /// <summary>
        /// CashPriviledges is nullable while UserLevel is not, so a user may have no cash privilege
        /// value at all.
        /// </summary>
        public int? CashPriviledges { get; set; }
        public double MaxIncrementOperator { get; set; }
        public double MaxDiscountOperator { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        [InverseProperty("Users")]
        public virtual ICollection<UsersServerMap> UsersServerMap { get; set; }
    }
}

/*
 * Entity row for one user account. It holds contact details, a login name and password, a user
 * level, and per-operator limits on increments and discounts.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class Users
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public string Cell { get; set; }

        public string Email { get; set; }

        public string Info { get; set; }

        public string Name { get; set; }

        public string Password { get; set; }

        public string Surname { get; set; }

        public long UpdateDate { get; set; }

        public int UserLevel { get; set; }

        public string Username { get; set; }

        /// <summary>
        /// Nullable, so a user row may store no value here, unlike UserLevel above, which always
        /// has one.
        /// </summary>
        public int? CashPriviledges { get; set; }

        public double MaxIncrementOperator { get; set; }

        public double MaxDiscountOperator { get; set; }
    }
}

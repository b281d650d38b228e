/*
 * Holds one user account: level, login name and password, personal and contact details, cash
 * privileges, and the operator limits on increment and discount.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class UserModel
    {
        public long ID { get; set; }

        public long? ServerID { get; set; }

        public UserLevel UserLevel { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }

        public string Cell { get; set; }

        public string Email { get; set; }

        public string Info { get; set; }

        public CashPriviledge CashPriviledges { get; set; }

        /// <summary>
        /// MaxIncrementOperator and MaxDiscountOperator are doubles with no bounds set here, so a
        /// new user starts with both at 0.
        /// </summary>
        public double MaxIncrementOperator { get; set; }

        public double MaxDiscountOperator { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

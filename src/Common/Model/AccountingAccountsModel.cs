/*
 * Carries one accounting account: its code, a short form, a description, a double amount in Value,
 * and creation and update audit fields. MainAccountID and IsSubAccount place it under another
 * account.
 */
using System;

namespace Common.Model
{
    public class AccountingAccountsModel
    {
        public string AccountingAccount { get; set; }

        public string AccountingAccountShort { get; set; }

        public bool BySystem { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string Description { get; set; }

        public long ID { get; set; }

        public bool IsSubAccount { get; set; }

        public long MainAccountID { get; set; }

        public long ServerID { get; set; }

        /// <summary>
        /// Has no initializer, so it is null unless a caller fills it.
        /// </summary>
        public AccountingAccountsModel[] SubAccounts { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }

        public double Value { get; set; }
    }
}

/*
 * Declares accounting-account storage. Add-or-update returns the resulting model, delete returns a
 * bool, and the list and count calls take the same filter type.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbAccountingAccounts : IDbInterface
    {
        AccountingAccountsModel AddOrUpdateAccountingAccount(AccountingAccountsModel accountingAccountsModel);
        bool DeleteAccountingAccount(AccountingAccountsModel accountingAccountsModel);
        AccountingAccountsModel[] GetAccountingAccounts(AccountingAccountFilter filter);
        int GetCount(AccountingAccountFilter filter);
    }
}

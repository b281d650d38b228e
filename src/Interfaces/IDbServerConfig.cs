/*
 * Server configuration: save and read the config, the nullable default price group and warehouse
 * ids, and the main accounts.
 */
using Common.Model;

namespace DbManager.Interfaces
{
    public interface IDbServerConfig : IDbInterface
    {
        ServerConfigModel AddOrUpdateServerConfig(ServerConfigModel userModel);
        long? GetDefaultPriceGroup();
        long? GetDefaultWarehouse();
        AccountingAccountsModel[] GetMainAccount();
        ServerConfigModel GetServerConfig();
    }
}

/*
 * Writes price groups through IDbPriceGroups, running the add-or-update helper in a ReadCommitted
 * transaction on a writable context.
 */
namespace DbManager
{
    using Common.Model;
    using global::DbManager.Interfaces;
    using System.Data;
    using DbOperatons;

    public partial class DbManager : IDbPriceGroups
    {
        #region Write

        /// <summary>
        /// Returns whatever addOrUpdatePriceGroups hands back once the transaction completes.
        /// </summary>
        PriceGroupsModel IDbPriceGroups.AddOrUpdatePriceGroup(PriceGroupsModel priceGroupsModel)
        {
            using (var db = new DatabaseEntities(readOnly: false, commandTimeout: 180))
            {
                return executeTransaction(db, (transaction) => addOrUpdatePriceGroups(db, priceGroupsModel)
                    , isolationLevel: System.Data.IsolationLevel.ReadCommitted);
            }
        }
        #endregion
    }
}

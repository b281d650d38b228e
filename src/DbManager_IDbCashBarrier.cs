/*
 * Reads every bag row that matches both a balance group and a bag number and returns each one as a
 * BagModel in an array.
 */
using Common.Model;
using DbManager.DbOperatons;
using System.Linq;
using System.Linq.Expressions;
using Common.Helper;
using IsolationLevel = System.Data.IsolationLevel;

namespace DbManager
{
    #region interface

    public partial class DbManager
    {
        BagModel[] Interfaces.IDbCashBarrier.GetBag(int balanceGroup, int bagNo)
        {
            using (DatabaseEntities db = new DatabaseEntities(true))

            {
                // The projection and ToArray both run before the context is disposed, so the whole
                // query finishes inside the using block. If no row matches, the result is an empty
                // array, not null.
                return db.Bags.Where(bag => bag.BagNo == bagNo && bag.BalanceGroup == balanceGroup)
                    .Select(bag => new BagModel()
                    {
                        BalanceGroup = bag.BalanceGroup,
                        BagNo = bag.BagNo,
                        BalanceID = bag.BalanceID,
                        ID = bag.ID,
                        Line = bag.Line,
                        Multiplier = bag.Multiplier,
                        Plu = bag.Plu,
                        Price = bag.Price
                    }).ToArray();
            }
        }
    }

    #endregion
}

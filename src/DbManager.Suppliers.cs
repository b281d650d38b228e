/*
 * Maps supplier and supplier-reference rows to model objects and writes models back to the
 * database. Reads build a predicate with AndAlso, run a no-tracking query, and pass each row to
 * getSupplier or getSupplierReference for conversion. Supplier lists are paged through
 * getStartAndStopVirtualization, using a count made with the same filter. A supplier save cuts its
 * strings with Left, gives a new supplier its own sub accounting account, merges the row, then
 * syncs other locations and server maps before reading the supplier back. An item's supplier
 * references are saved together in one bulk call.
 */
using Common;
using Common.Enum;
using Common.GlobalProperties;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace DbManager
{
    public partial class DbManager
    {

        /// <summary>
        /// Only the first ServerConfig row is read; with no rows, FirstOrDefault yields the default
        /// for the selected column.
        /// </summary>
        private long? getDefaultWarehouse(DbOperatons.DatabaseEntities db)
        {
            return db.ServerConfig.AsNoTracking().Select(s => s.DefaultWarehouse).FirstOrDefault();
        }

        #region Suppliers

        /// <summary>
        /// Traduce il model del reference da appartenere ai parenti esterni
        /// </summary>
        /// <param name="db"></param>
        /// <param name="suppliersReference"></param>
        /// <param name="extended"></param>
        /// <returns></returns>
        private SupplierReferenceModel getSupplierReference(DbOperatons.DatabaseEntities db,
            DbOperatons.SuppliersReference suppliersReference, bool extended = true)
        {
            // Any exception while mapping, such as reading Items.ID when Items is null, is logged
            // and turned into a null result.
            try
            {
                if (suppliersReference == null)
                    return null;
                // Description and ItemCode come from the linked item, not from the reference row,
                // and both dates pass through ToDateTime.
                var suppliersRef = new SupplierReferenceModel
                {
                    ID = suppliersReference.ID,
                    ServerID = suppliersReference.ServerID,
                    ItemID = suppliersReference.Items.ID,
                    SupplierId = suppliersReference.Supplier,
                    Reference = suppliersReference.Reference,
                    Description = suppliersReference.Items.Description,
                    LastPrice = suppliersReference.LastPrice,
                    ListPrice = suppliersReference.ListPrice,
                    AvgPrice = suppliersReference.AvgPrice,
                    InPromo = suppliersReference.InPromo,
                    PricePromo = suppliersReference.PricePromo,
                    CreatedBy = suppliersReference.CreatedBy,
                    CreationDate = suppliersReference.CreatedDate.ToDateTime(),
                    UpdateDate = suppliersReference.UpdateDate.ToDateTime(),
                    UpdateBy = suppliersReference.UpdateBy,
                    ItemCode = suppliersReference.Items.ItemCode
                };

                return suppliersRef;
            }
            catch (Exception ex)
            {
                // Errors are swallowed here, so callers that build arrays from this method get
                // null elements instead of an exception.
                Logger.Error(ex);
                return null;
            }
        }

        private SupplierReferenceModel[] getSuppRefBySuppId(DbOperatons.DatabaseEntities db,
            long suppId)
        {
            // ID > 0 gives a base predicate that more conditions can be chained onto with AndAlso.
            // A suppId of 0 adds nothing, so references of every supplier are returned.
            Expression<Func<DbOperatons.SuppliersReference, bool>> expr =
                l => l.ID > 0;

            if (suppId != 0)
                expr = expr.AndAlso(l => l.Suppliers.ID == suppId);
            var selReferences = new List<SupplierReferenceModel>();
            // ToArray runs the query once before mapping. A reference that fails to map becomes a
            // null entry in the result.
            foreach (var curr in db.SuppliersReference.AsNoTracking().Include(i => i.Suppliers).Include(i => i.Suppliers.AccountingAccounts).Where(expr).ToArray())
            {
                selReferences.Add(getSupplierReference(db, curr));
            }

            return selReferences.ToArray();
        }

        private SupplierReferenceModel[] getSupplierReferences(DbOperatons.DatabaseEntities db,
            ICollection<DbOperatons.SuppliersReference> suppliersReferences)
        {
            // A null collection gives null, while an empty one gives an empty array.
            if (suppliersReferences == null)
                return null;
            var list = new List<SupplierReferenceModel>();
            foreach (var supplierReference in suppliersReferences)
            {
                list.Add(getSupplierReference(db, supplierReference));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Aggiunge o modifica un riferimento di fornitore
        /// </summary>
        /// <param name="db"></param>
        /// <param name="items"></param>
        /// <param name="supplierReferenceModels"></param>
        /// <param name="onlyAddOrUpdate">
        /// Con questo impostato si desidera che accedendo tramite export escono i valori davvero presenti
        /// Con questo disabilitato ogni singola esportazione è ordinata e le righe non presenti
        /// vengono cancellati. In questo modo è possibile gestire i default del database ma
        /// sopratutto l'auto incremented
        /// </param>
        private void addOrUpdateSupplierReferences(DbOperatons.DatabaseEntities db, DbOperatons.Items items,
            SupplierReferenceModel[] supplierReferenceModels, bool onlyAddOrUpdate = false)
        {
            // Each model is matched by ID against the item's SuppliersReference collection. An
            // unmatched ID, such as 0, creates a new row for this item whose creation fields copy
            // the item's UpdateBy and UpdateDate.
            var suppliReferencesTmp = new List<DbOperatons.SuppliersReference>();
            foreach (var reference in supplierReferenceModels)
            {
                var suppRef = items.SuppliersReference.Where(w => w.ID == reference.ID).FirstOrDefault();
                if (suppRef == null)
                {
                    suppRef = new DbOperatons.SuppliersReference
                    {
                        Item = items.ID,
                        CreatedBy = items.UpdateBy,
                        CreatedDate = items.UpdateDate
                    };
                }
                suppRef.Reference = reference.Reference;
                // Prices are rounded to three decimals before storing, e.g. 12.34567 is saved as
                // 12.346.
                suppRef.LastPrice = Math.Round(reference.LastPrice, 3);
                suppRef.ListPrice = Math.Round(reference.ListPrice, 3);
                suppRef.AvgPrice = Math.Round(reference.AvgPrice, 3);
                suppRef.InPromo = reference.InPromo;
                suppRef.PricePromo = Math.Round(reference.PricePromo, 3);
                suppRef.Supplier = reference.SupplierId;

                // New and existing rows alike take the item's update user and date, so the item's
                // update fields must be set before this call.
                suppRef.UpdateBy = items.UpdateBy;
                suppRef.UpdateDate = items.UpdateDate;
                suppliReferencesTmp.Add(suppRef);
            }
            // With no models there is nothing to merge. In replace mode every reference of the
            // item is then deleted directly in the database, while onlyAddOrUpdate leaves them
            // untouched.
            if(suppliReferencesTmp.Count > 0)
            {
                // Synchronizes only the rows whose Item matches an item in the list. References of
                // this item that are not in the list are deleted, unless onlyAddOrUpdate is set, and
                // rows of other items are left alone.
                if (onlyAddOrUpdate)
                    db.SuppliersReference.BulkMerge(suppliReferencesTmp);
                else
                    db.SuppliersReference.BulkSynchronize(suppliReferencesTmp, a => a.ColumnSynchronizeDeleteKeySubsetExpression = c => c.Item);
            }
            else if(!onlyAddOrUpdate)
            {
                db.SuppliersReference.Where(w => w.Item == items.ID).DeleteFromQuery();
            }
        }

        #endregion


        #region Suppliers

        /// <summary>
        /// Every condition is combined with AND. Society and ImportAlias match case-insensitively
        /// as substrings, so "abc" matches "ABC Trading". The filter must not be null.
        /// </summary>
        private Expression<Func<DbOperatons.Suppliers, bool>> getSuppliersFilter(DbOperatons.DatabaseEntities db,
            SuppliersFilter filter)
        {
            Expression<Func<DbOperatons.Suppliers, bool>> expr =
                l => l.ID > 0;

            // ID matches exactly, and only when it has a value.
            if (filter.ID.HasValue)
                expr = expr.AndAlso(l => l.ID == filter.ID.Value);

            if (!filter.Society.IsNullOrEmpties())
                expr = expr.AndAlso(l => l.Society.ToLower().Contains(filter.Society.ToLower()));

            if (!filter.ImportAlias.IsNullOrEmpties())
                expr = expr.AndAlso(l => l.ImportsAlias.ToLower().Contains(filter.ImportAlias.ToLower()));

            return expr;
        }

        private SupplierModel[] getSuppliers(DbOperatons.DatabaseEntities db,
            SuppliersFilter filter)
        {
            Expression<Func<DbOperatons.Suppliers, bool>> expr = getSuppliersFilter(db, filter);
            // The count callback lets getStartAndStopVirtualization work out the window. The page
            // size is stop minus start, e.g. start 20 and stop 40 take 20 rows.
            int start, stop;
            (start, stop) = getStartAndStopVirtualization(() => getSuppliersCount(db, filter), filter);
            int takeValue = stop - start;

            var suppliers = new List<SupplierModel>();
            // Entity Framework needs an ordered query before Skip, hence OrderBy on Society. The
            // lambda forms of Skip and Take send start and the page size as query parameters.
            foreach (var curr in db.Suppliers.AsNoTracking()
                .Where(expr).Include(i => i.AccountingAccounts).Include(i => i.OtherLocations)
                .OrderBy(o => o.Society).Skip(() => start).Take(() => takeValue).ToArray())
            {
                // Each row is mapped by getSupplier, which also runs a separate other-locations
                // query per supplier.
                suppliers.Add(getSupplier(db, curr));
            }
            
            return suppliers.ToArray();
        }

        /// <summary>
        /// Uses the same filter as getSuppliers, so the total agrees with the pages returned.
        /// </summary>
        private int getSuppliersCount(DbOperatons.DatabaseEntities db, SuppliersFilter filter)
        {
            Expression<Func<DbOperatons.Suppliers, bool>> expr = getSuppliersFilter(db, filter);

            return db.Suppliers.AsNoTracking().Count(expr);
        }

        private SupplierModel getSupplier(DbOperatons.DatabaseEntities db, long? id)
        {
            // A null or zero id returns null without querying.
            if (!id.HasValue || id == 0L)
                return null;
            var remotes = db.Suppliers.Where(u => u.ID == id);
            // Only on a master server are server maps, the accounting account and other locations
            // eagerly loaded. The later mapping step reads SuppliersServerMap only in that same
            // case.
            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
            {
                remotes = remotes.Include(i => i.SuppliersServerMap).Include(i => i.AccountingAccounts)
                    .Include(i => i.OtherLocations);
            }
            var curr = remotes.AsNoTracking().FirstOrDefault();
            return getSupplier(db, curr);
        }

        private SupplierModel getSupplier(DbOperatons.DatabaseEntities db, DbOperatons.Suppliers curr)
        {
            if (curr == null)
                return null;
            // Lead_Time holds ticks, written from LeadTime.Ticks on save, and null becomes a zero
            // TimeSpan. ValueAccount falls back to 0 when no accounting account is attached.
            var supp = new SupplierModel
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                Society = curr.Society,
                Address = curr.Address,
                Bank = curr.Bank,
                Cell = curr.Cell,
                City = curr.City,
                Country = curr.Country,
                Province = curr.Province,
                Email = curr.Email,
                Fax = curr.Fax,
                IBAN = curr.IBAN,
                LeadTime = new TimeSpan(curr.Lead_Time ?? 0),
                PostalCode = curr.PostalCode,
                Rebilling = curr.Rebilling,
                RebillingForId = curr.RebillingFor,
                RebillingNo = curr.NO_Rebilling,
                Referent = curr.Referent,
                AccountId = curr.SubAccountingAccount,
                Tel = curr.Tel,
                VatNumber = curr.VAT_Number,
                WebSite = curr.WebSite,
                ValueAccount = curr?.AccountingAccounts?.Value ?? 0,
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreatedDate.ToDateTime(),
                UpdateDate = curr.UpdateDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
                ImportAlias = curr.ImportsAlias,
                DefaultPayment = curr.DefaultPayment,
                AdditionaCostMaxPerc = curr.AdditionalCostMaxPerc,
                ImportAsPackingSlip = curr.ImportAsPackingSlip ?? false,
                DeliveryDays = curr.DeliveryDays,
                SafetyDays = curr.SafetyDays,
                OtherLocations = getOtherLocations(db, new OtherLocationsFilter(curr.ID, null, false, true)),
            };

            // On a master server every server-map row becomes a ServerMapModel, with the slave
            // server ID as its ServerID and the supplier's ID as its EntityID.
            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
            {
                var tmp = new List<ServerMapModel>();
                foreach (var currSm in curr.SuppliersServerMap)
                {
                    tmp.Add(new ServerMapModel
                    {
                        ID = currSm.ID,
                        EntityID = curr.ID,
                        ServerID = currSm.ServerSlaveID
                    });
                }

                supp.ServerMaps = tmp.ToArray();
            }

            return supp;
        }

        private SupplierModel addOrUpdateSupplier(DbOperatons.DatabaseEntities db,
            SupplierModel supplierModel)
        {
            // A supplier ID of 0 means a new supplier, and any other ID updates the existing row.
            var supplier = new DbOperatons.Suppliers();

            // On import, an existing supplier with exactly the same Society, as stored (cut to 50
            // characters), is returned unchanged and nothing is written.
            if (supplierModel._IsImport)
            {
                var society = supplierModel.Society.Left(50);
                var existed =
                    db.Suppliers.Where(w => w.Society == society)
                        .FirstOrDefault();
                // The match is reloaded by ID so the caller gets a fully mapped model.
                if (existed != null)
                    return getSupplier(db, existed.ID);
            }

            if (supplierModel.ID == 0)
            {
                // The new supplier's sub-account is placed under the SuppliersAccount set in
                // ServerConfig. If there is no config row or that account does not exist,
                // MainAccountID becomes 0.
                var mainId = db.ServerConfig.FirstOrDefault()?.SuppliersAccount;
                if (!db.AccountingAccounts.Any(t => t.ID == mainId))
                    mainId = 0;

                // The account name is "F_" plus at most 48 characters, so at most 50 in all, and
                // the short name is the first 10. For example, "Blue Harbor Metals" gives "F_Blue
                // Harbor Metals" and "Blue Harbo".
                var newAccount =
                    new DbOperatons.AccountingAccounts
                    {
                        AccountingAccount = $"F_{supplierModel.Society.Left(48)}",
                        IsSubAccount = true,
                        Value = 0.0d,
                        AccountingAccountShort = supplierModel.Society.Left(10),
                        MainAccountID = mainId,
                        UpdateDate = supplierModel.UpdateDate.Ticks,
                        UpdateBy = supplierModel.UpdateBy,
                        CreationDate = supplierModel.UpdateDate.Ticks,
                        CreatedBy = supplierModel.UpdateBy
                    };
                // The account is inserted at once because the supplier row below needs
                // newAccount.ID as SubAccountingAccount.
                db.AccountingAccounts.SingleInsert(newAccount);
                supplier = new DbOperatons.Suppliers
                {
                    SubAccountingAccount = newAccount.ID,
                    CreatedDate = supplierModel.UpdateDate.Ticks,
                    CreatedBy = supplierModel.UpdateBy
                };
            }
            else
            {
                // For an existing supplier the account name is renamed by UpdateFromQuery straight
                // in the database, using the same "F_" pattern as on creation.
                supplier = db.Suppliers.Where(u => u.ID == supplierModel.ID).Include(i => i.AccountingAccounts)
                    .Include(i => i.SuppliersServerMap)
                    .FirstOrDefault();
                db.AccountingAccounts.Where(w => w.ID == supplier.SubAccountingAccount).UpdateFromQuery(u =>
                    new DbOperatons.AccountingAccounts
                    {
                        AccountingAccount = $"F_{supplierModel.Society.Left(48)}"
                    });
            }

            // Each text field is cut with Left to a fixed length before storing, and Society uses
            // the same 50 characters as the import check above.
            supplier.Society = supplierModel.Society.Left(50);
            supplier.Address = supplierModel.Address.Left(100);
            supplier.Bank = supplierModel.Bank.Left(50);
            // The field is cut to 20 characters.
            supplier.Cell = supplierModel.Cell.Left(20);
            supplier.City = supplierModel.City.Left(50);
            supplier.Province = supplierModel.Province.Left(50);
            supplier.Country = supplierModel.Country.Left(50);
            supplier.Email = supplierModel.Email.Left(100);
            supplier.Fax = supplierModel.Fax.Left(50);
            supplier.IBAN = supplierModel.IBAN.Left(50);
            // LeadTime is stored as ticks and converted back to a TimeSpan when read.
            supplier.Lead_Time = supplierModel.LeadTime.Ticks;
            supplier.PostalCode = supplierModel.PostalCode.Left(20);
            supplier.Rebilling = supplierModel.Rebilling;
            supplier.NO_Rebilling = supplierModel.RebillingNo.Left(50);
            // Rebilling is only kept with a positive RebillingForId. Otherwise the target, the
            // flag and the number are all cleared, so Rebilling true with no target is saved as
            // false.
            if (supplierModel.RebillingForId != null && supplierModel.RebillingForId > 0)
            {
                supplier.RebillingFor = supplierModel.RebillingForId;
            }
            else
            {
                supplier.RebillingFor = null;
                supplier.Rebilling = false;
                supplier.NO_Rebilling = "";
            }

            // ImportAlias is stored as given, without truncation.
            supplier.ImportsAlias = supplierModel.ImportAlias;
            supplier.Referent = supplierModel.Referent.Left(50);
            supplier.Tel = supplierModel.Tel.Left(20);
            supplier.VAT_Number = supplierModel.VatNumber.Left(50);
            supplier.WebSite = supplierModel.WebSite.Left(50);
            supplier.UpdateDate = supplierModel.UpdateDate.Ticks;
            supplier.UpdateBy = supplierModel.UpdateBy;
            supplier.DefaultPayment = supplierModel.DefaultPayment;
            supplier.AdditionalCostMaxPerc = supplierModel.AdditionaCostMaxPerc;
            supplier.ImportAsPackingSlip = supplierModel.ImportAsPackingSlip;
            supplier.DeliveryDays = supplierModel.DeliveryDays;
            supplier.SafetyDays = supplierModel.SafetyDays;
            // SingleMerge inserts or updates the row, and its ID is copied back to the model so
            // the following calls use the saved key.
            db.Suppliers.SingleMerge(supplier);
            supplierModel.ID = supplier.ID;

            // Locations and server maps are synced only after the merge, because they need the
            // supplier's ID.
            addOrUpdateOtherLocations(db, supplier.ID, null, supplierModel.OtherLocations, false);

            AddOrUpdateServerMapSuppliers(db, supplierModel, supplier.ID);
            // Reading back returns the stored values, including truncated fields and the cleared
            // rebilling data.
            return getSupplier(db, supplier.ID);
        }
        #endregion
    }
}

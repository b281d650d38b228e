/*
 * Reads, lists, counts, saves and deletes customers, turning Customers rows into CustomerModel
 * objects and back. Listing and counting share one filter expression built from a CustomersFilter,
 * and listing also pages the rows. Saving a new customer first inserts a linked sub-account in
 * AccountingAccounts and stores its key on the customer; saving an existing customer renames that
 * account. After the customer row is merged, its other locations and server maps are stored, and
 * the customer is read back from the database. On a master server, reading a customer also fills
 * its server maps.
 */
namespace DbManager
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Linq.Expressions;

    using Common.Enum;
    using Common.GlobalProperties;
    using Common.Helper;
    using Common.Helper.Extention;
    using Common.Model;
    using Common.Model.Filter;

    using global::DbManager.DbOperatons;
    using global::DbManager.Interfaces;



    /// <summary>
    /// DbManager utilizzato come tramite per interfacciarsi al DB
    /// </summary>
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups,
        IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers,
        IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates,
        IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave,
        IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {


        /// <summary>
        /// Builds the predicate shared by getCustomers and getCustomersCount, adding one AND clause
        /// for each criterion the filter sets.
        /// </summary>
        private Expression<Func<Customers, bool>> getCustomersFilter(DatabaseEntities db, CustomersFilter filter)
        {
            // Seed predicate so every later AndAlso has something to combine with; with an empty
            // filter every customer with a positive ID matches.
            Expression<Func<Customers, bool>> expr = l => l.ID > 0;
            if (filter.ID.HasValue)
            {
                expr = expr.AndAlso(l => l.ID == filter.ID.Value);
            }

            // Text criteria are applied only when the helper reports a value, and each one is a
            // substring match, so "Ros" matches a customer named "Rossi".
            if (!filter.Customer.IsNullOrEmpties())
            {
                expr = expr.AndAlso(l => l.Customer.Contains(filter.Customer));
            }

            if (!filter.City.IsNullOrEmpties())
            {
                expr = expr.AndAlso(l => l.City.Contains(filter.City));
            }

            if (!filter.Province.IsNullOrEmpties())
            {
                expr = expr.AndAlso(l => l.Province.Contains(filter.Province));
            }

            if (!filter.Country.IsNullOrEmpties())
            {
                expr = expr.AndAlso(l => l.Country.Contains(filter.Country));
            }

            if (!filter.PostalCode.IsNullOrEmpties())
            {
                expr = expr.AndAlso(l => l.PostalCode.Contains(filter.PostalCode));
            }

            if (filter.JuridicalEntity.HasValue)
            {
                // The column stores the enum as an int, so the filter value is cast before it is
                // compared.
                expr = expr.AndAlso(l => l.JuridicalEntity == (int)filter.JuridicalEntity);
            }

            return expr;
        }

        /// <summary>
        /// Returns one page of matching customers, ordered by name, each converted through
        /// getCustomer, which also looks up price group and other locations for each row.
        /// </summary>
        private CustomerModel[] getCustomers(DatabaseEntities db, CustomersFilter filter)
        {
            var expr = this.getCustomersFilter(db, filter);

            // The count is passed as a lambda so the paging helper can run it when it needs the
            // total. The second value is treated as an end position, not a page size.
            var (start, take) = this.getStartAndStopVirtualization(() => db.Customers.AsNoTracking().Count(expr), filter);

            // Page length from the two positions: for start 20 and take 40, 20 rows are skipped
            // and 20 returned.
            var takeValue = take - start;
            List<CustomerModel> ret = new List<CustomerModel>();
            // The lambda forms of Skip and Take let Entity Framework send start and takeValue as
            // parameters instead of literal values.
            foreach (var curr in db.Customers.AsNoTracking().Where(expr).Include(i => i.AccountingAccounts).Include(i => i.PriceGroups).Include(i => i.OtherLocations).OrderBy(o => o.Customer).Skip(() => start)
                .Take(() => takeValue).ToArray())
            {
                ret.Add(this.getCustomer(db, curr));
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Uses the same predicate as getCustomers but without paging, so the total matches the
        /// rows that listing can return.
        /// </summary>
        private int getCustomersCount(DatabaseEntities db, CustomersFilter filter)
        {
            var expr = this.getCustomersFilter(db, filter);

            return db.Customers.AsNoTracking().Count(expr);
        }

        /// <summary>
        /// ID 0 returns null without querying the database.
        /// </summary>
        private CustomerModel getCustomer(DatabaseEntities db, long id)
        {
            if (id == 0)
            {
                return null;
            }

            var qry = db.Customers.Where(u => u.ID == id);

            // Related rows are loaded eagerly only on a master server; elsewhere the mapper copes
            // with unloaded navigations through its fallbacks.
            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
            {
                qry = qry.Include(i => i.AccountingAccounts).Include(i => i.PriceGroups).Include(i => i.OtherLocations).Include(i => i.CustomersServerMap);
            }

            var curr = qry.AsNoTracking().FirstOrDefault();
            return this.getCustomer(db, curr);
        }

        /// <summary>
        /// Maps an entity to a model; a null entity gives null, so lookups that find no row pass
        /// straight through.
        /// </summary>
        private CustomerModel getCustomer(DatabaseEntities db, Customers curr)
        {
            if (curr == null)
            {
                return null;
            }

            // PriceGroup uses the loaded navigation when present, otherwise looks it up by the
            // stored key, with 0 for none. ValueAccount becomes 0 when the account is not loaded.
            // Dates stored as ticks are turned back into DateTime values.
            CustomerModel ret = new CustomerModel()
                            {
                                ID = curr.ID,
                                ServerID = curr.ServerID,
                                Customer = curr.Customer,
                                Address = curr.Address,
                                Bank = curr.Bank,
                                Cell = curr.Cell,
                                Province = curr.Province,
                                City = curr.City,
                                Country = curr.Country,
                                Email = curr.Email,
                                Fax = curr.Fax,
                                IBAN = curr.IBAN,
                                AccountId = curr.CustomerAccount,
                                Tel = curr.Tel,
                                WebSite = curr.WebSite,
                                FiscalCode = curr.FiscalCode,
                                PostalCode = curr.PostalCode,
                                PriceGroup = curr.PriceGroups != null ? this.getPriceGroupById(db, curr.PriceGroups) : this.getPriceGroupById(db, curr.PriceGroup.GetValueOrDefault()),
                                VatNumber = curr.VatNumber,
                                CodeSdi = curr.SdiCode,
                                ValueAccount = curr?.AccountingAccounts?.Value ?? 0,
                                JuridicalEntity = curr.JuridicalEntity.ToEnumOrNull<JuridicalEntity>(),
                                DefaultPayment = curr.DefaultPayment,
                                Pec = curr.Pec,
                                CreatedBy = curr.CreatedBy,
                                CreationDate = curr.CreationDate.ToDateTime(),
                                UpdateDate = curr.UpdateDate.ToDateTime(),
                                UpdateBy = curr.UpdateBy,
                                OtherLocations = this.getOtherLocations(db, new OtherLocationsFilter(null, curr.ID, false, true)),
                                CodeToShow = curr.CodeToShow,
                                CodeType = curr.CodeType.ToEnumOrNull<BarcodeType>(),
                                ExternalID = curr.ExternalID,
                                Points = curr.Points,
                                BirthDate = curr.BirthDate.ToDatetimeOrNull(),
                                Gender = curr.Genders.ToEnumOrNull<Genders>(),
                                PriceAtCost = curr.PriceAtCost.GetValueOrDefault()
                            };
            // Only a master server reads CustomersServerMap; on other servers ServerMaps is left
            // unset.
            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
            {
                List<ServerMapModel> servers = new List<ServerMapModel>();
                foreach (var serverMap in curr.CustomersServerMap)
                {
                    servers.Add(new ServerMapModel()
                                {
                                    ID = serverMap.ID,
                                    EntityID = curr.ID,
                                    ServerID = serverMap.ServerSlaveID
                                });
                }

                ret.ServerMaps = servers.ToArray();
            }

            return ret;
        }

        /// <summary>
        /// Inserts the customer when its ID is 0 and updates it otherwise, then returns the
        /// customer as read back from the database.
        /// </summary>
        private CustomerModel addOrUpdateCustomer(DatabaseEntities db, CustomerModel customerModel)
        {
            Customers curr;
            AccountingAccounts customerAccount;

            // Imports are matched by exact customer name: if one already exists, it is returned
            // unchanged and nothing is written.
            if (customerModel._IsImport)
            {
                var currCustomer = db.Customers.AsNoTracking().Where(w => w.Customer == customerModel.Customer).FirstOrDefault();
                if (currCustomer != null)
                {
                    return this.getCustomer(db, currCustomer.ID);
                }
            }

            if (customerModel.ID == 0)
            {
                // The new sub-account hangs under the customers account set in the server
                // configuration; if that account no longer exists, 0 is used instead.
                var mainId = db.ServerConfig.AsNoTracking().FirstOrDefault().CustomersAccount;
                if (!db.AccountingAccounts.Any(t => t.ID == mainId))
                {
                    mainId = 0;
                }

                // "C_" plus at most 48 characters keeps the account name within 50 characters. The
                // model's UpdateDate is also used as the creation date.
                customerAccount = new AccountingAccounts()
                                      {
                                          AccountingAccount = "C_" + customerModel.Customer.Left(48),
                                          IsSubAccount = true,
                                          Value = 0,
                                          AccountingAccountShort = customerModel.Customer.Left(10),
                                          MainAccountID = mainId,
                                          BySystem = true,
                                          UpdateDate = customerModel.UpdateDate.Ticks,
                                          UpdateBy = customerModel.UpdateBy,
                                          CreationDate = customerModel.UpdateDate.Ticks,
                                          CreatedBy = customerModel.UpdateBy,
                                      };

                // Must run before the customer is built, because the account's ID is read right
                // after the insert to link it to the customer.
                db.AccountingAccounts.SingleInsert(customerAccount);

                curr = new Customers()
                           {
                               CreationDate = customerModel.UpdateDate.Ticks,
                               CreatedBy = customerModel.UpdateBy,
                               CustomerAccount = customerAccount.ID
                           };
            }
            else
            {
                // The existing row is loaded untracked and later written by SingleMerge. The
                // linked account's name is updated directly in the database without loading it.
                curr = db.Customers.AsNoTracking().FirstOrDefault(u => u.ID == customerModel.ID);
                db.AccountingAccounts.Where(w => w.ID == curr.CustomerAccount).UpdateFromQuery(u => new AccountingAccounts() { AccountingAccount = "C_" + customerModel.Customer.Left(48) });
            }

            // Each text field is cut with Left to a fixed length, so a 60-character name is stored
            // as its first 50 characters.
            curr.Customer = customerModel.Customer.Left(50);
            curr.Address = customerModel.Address.Left(100);
            curr.Bank = customerModel.Bank.Left(50);
            curr.Cell = customerModel.Cell.Left(20);
            curr.Province = customerModel.Province.Left(50);
            curr.City = customerModel.City.Left(50);
            curr.Country = customerModel.Country.Left(50);
            curr.Email = customerModel.Email.Left(50);
            curr.Fax = customerModel.Fax.Left(50);
            curr.IBAN = customerModel.IBAN.Left(50);
            curr.PostalCode = customerModel.PostalCode.Left(20);
            curr.Tel = customerModel.Tel.Left(20);
            curr.WebSite = customerModel.WebSite.Left(100);
            curr.FiscalCode = customerModel.FiscalCode.Left(20);
            curr.VatNumber = customerModel.VatNumber.Left(50);
            // PriceGroup must be set on the model, since its ID is read without a null check.
            curr.PriceGroup = customerModel.PriceGroup.ID;
            curr.SdiCode = customerModel.CodeSdi.Left(50);
            curr.Pec = customerModel.Pec.Left(100);
            curr.JuridicalEntity = customerModel.JuridicalEntity?.ToIntOrNull();
            curr.DefaultPayment = customerModel.DefaultPayment;
            // Dates are stored as ticks; a null BirthDate stays null.
            curr.UpdateDate = customerModel.UpdateDate.Ticks;
            curr.UpdateBy = customerModel.UpdateBy;
            curr.ExternalID = customerModel.ExternalID;
            curr.CodeType = customerModel.CodeType.ToIntOrNull();
            curr.CodeToShow = customerModel.CodeToShow;
            curr.BirthDate = customerModel.BirthDate?.Ticks;
            curr.Genders = customerModel.Gender.ToIntOrNull();
            curr.PriceAtCost = customerModel.PriceAtCost;

            // Inserts or updates the row by key; for a new customer the following calls read
            // curr.ID after this merge.
            db.Customers.SingleMerge(curr);

            // Other locations and server maps are written only after the customer row exists,
            // because both are keyed by curr.ID.
            this.addOrUpdateOtherLocations(db, null, curr.ID, customerModel.OtherLocations, false);

            this.AddOrUpdateServerMapCustomer(db, customerModel, curr.ID);

            return this.getCustomer(db, curr.ID);
        }

        /// <summary>
        /// The add or update server mapping.
        /// </summary>
        /// <param name="db">
        /// The database.
        /// </param>
        /// <param name="model">
        /// The model.
        /// </param>
        /// <param name="entityID">
        /// The entity id.
        /// </param>
        private void AddOrUpdateServerMapCustomer(DatabaseEntities db, CustomerModel model, long entityID)
        {
            // ServerMaps must not be null. Each entry becomes a row for this customer, keeping its
            // existing ID.
            var servers = model.ServerMaps.Select(
                s => new CustomersServerMap()
                         {
                             ID = s.ID,
                             CustomersID = entityID,
                             ServerSlaveID = s.ServerID
                         }).ToArray();
            if (servers.Length > 0)
            {
                // Synchronize limited to this customer's rows: entries are inserted or updated by
                // ID, this customer's rows missing from the list are deleted, and rows of other
                // customers are left alone.
                db.CustomersServerMap.BulkSynchronize(servers, opt =>
                    {
                        opt.ColumnPrimaryKeyExpression = k => k.ID;
                        opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.CustomersID;
                    });
            }
            else
            {
                // With no maps left, every existing map of this customer is deleted in one query.
                db.CustomersServerMap.Where(w => w.CustomersID == entityID).DeleteFromQuery();
            }
        }

        /// <summary>
        /// Loads the customer with tracking so Remove works, removes it together with its linked
        /// accounting account, and commits both in one save; returns true once the save completes.
        /// </summary>
        private bool deleteCustomer(DatabaseEntities db, CustomerModel customerModel)
        {
            var deleteObj = db.Customers.FirstOrDefault(u => u.ID == customerModel.ID);

            db.AccountingAccounts.Remove(deleteObj.AccountingAccounts);
            db.Customers.Remove(deleteObj);

            db.BatchSaveChanges();
            return true;
        }
    }
}

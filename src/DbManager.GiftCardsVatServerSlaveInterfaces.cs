/*
 * Exposes, as explicit interface implementations, the database operations for the imports buffer,
 * server slaves, gift cards, scheduled executions, tickets types, VAT and AI reading records. Most
 * methods open a fresh DatabaseEntities per call, hand it to a private helper and dispose it on
 * return, so no context is shared between calls. Writes pass false to the constructor and run
 * their helper inside executeTransaction. Filtered reads pass true and go through
 * db.ReadWithNolock, while single-id reads call their helper directly. The AI reading methods skip
 * both wrappers and issue parameterized raw SQL against dbo.AiDocumentReadings.
 */
using Common.Helper;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Model;
using Common;
using Common.Enum;
using System.Data.SqlClient;
using Common.Model.Filter;
using Common.Service.ServiceModel.LettureIa;
using System.Data.Entity;
using Common.Helper;
using System.Data;
using Common.Model.Imports;

namespace DbManager
{
    public partial class DbManager :
        IDbRestaurantDevices,
        IDbInterface,
        IDbAccountingAccounts,
        IDbAccountingLeadgerEntry,
        IDbCashCategories,
        IDbCap,
        IDbEvents,
        IDbCoupons,
        IDbGroups,
        IDbItemVariant,
        IDbMobile,
        IDbPointFidelityLeadgerEntry,
        IDbPaymentLeadgerEntry,
        IDbItemValueLeadgerEntry,
        IDbItemLeadgerEntry,
        IDbBalances,
        IDbCashBarrier,
        IDbCustomers,
        IDbDocuments,
        IDbItemList,
        IDbNumerations,
        IDbItems,
        IDbItemsCategories,
        IDbRestaurantIngredients,
        IDbRestaurant,
        IDbLogin,
        IDbOrder,
        IDbPayment,
        IDbRates,
        IDbPaymentTypes,
        IDbSellPromo,
        IDbServerConfig,
        IDbAdvancedStatistics,
        IDbSuppliers,
        IDbUser,
        IDbDepartment,
        IDbPaymentMethods,
        IDbImportsBuffer,
        IDbServerSlave,
        IDbGiftCards,
        IDbScheduledExecution,
        IDbTicketsType,
        IDbVat,
        IDbLettureIa,
        IDbAvvisi,
        IDbViews,
        IDbNation,
        IDbWarehouse,
        IDbOnStartup,
        IDbPriceGroups
    {
        /// <summary>
        /// Unlike the other count methods here, the imports-buffer reads build the context with
        /// false, the flag the write methods use. They also call their helper directly, without
        /// ReadWithNolock.
        /// </summary>
        int IDbImportsBuffer.GetImportedBufferCount(ImportModelFilter filter)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return getImportModelsCount(db, filter);
            }
        }

        /// <summary>
        /// The whole array is handed to addOrUpdateImports inside a single executeTransaction call,
        /// and the helper's bool result becomes the method's result.
        /// </summary>
        bool IDbImportsBuffer.UpdateImportedBuffer(ImportModel[] importModels)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return addOrUpdateImports(db, importModels);
                });
            }
        }

        ImportDocumentModel[] IDbImportsBuffer.GetImportedBufferDistinct(ImportModelFilter filter)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return getImportModelsDistinct(db, filter);
            }
        }

        int IDbImportsBuffer.GetImportedBufferDistinctCount(ImportModelFilter filter)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return getImportModelsDistinctCount(db, filter);
            }
        }


        /// <summary>
        /// Deletes whatever rows deleteImportsBufferFromFilter selects for the filter, inside one
        /// executeTransaction call; what an empty filter matches is decided by that helper.
        /// </summary>
        bool IDbImportsBuffer.DeleteImportedBufferFromFilter(ImportModelFilter filter)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return deleteImportsBufferFromFilter(db, filter);
                });
            }
        }

        /// <summary>
        /// Returns the model produced by addOrUpdateServerSlave rather than the argument, so
        /// callers should continue with the returned instance.
        /// </summary>
        Common.Model.ServerSlaveModel IDbServerSlave.AddOrUpdateServerSlave(Common.Model.ServerSlaveModel serverSlaveModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return addOrUpdateServerSlave(db, serverSlaveModel);
                });
            }
        }

        /// <summary>
        /// entityIds holds nullable longs and is passed unchanged, together with entityType and
        /// serverIds, to assignServerSlave; how a null entry is treated is decided there.
        /// </summary>
        bool IDbServerSlave.AssignServerSlaves(Common.Enum.EntityType entityType, long?[] entityIds, long[] serverIds)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return assignServerSlave(db, entityType, entityIds, serverIds);
                });
            }
        }

        bool IDbServerSlave.DeleteServerSlave(Common.Model.ServerSlaveModel serverSlaveModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return deleteServerSlave(db, serverSlaveModel);
                });
            }
        }

        /// <summary>
        /// Deletes all given models within one executeTransaction call. Each deleteServerSlave
        /// result is discarded, so the method returns true whenever the loop completes, including
        /// for an empty array. A null array throws NullReferenceException inside the lambda.
        /// </summary>
        bool IDbServerSlave.DeleteServerSlaves(Common.Model.ServerSlaveModel[] serverSlaveModels)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    foreach (var serverSlaveModel in serverSlaveModels)
                    {
                        deleteServerSlave(db, serverSlaveModel);
                    }

                    return true;
                });
            }
        }

        /// <summary>
        /// GetCount is declared on several interfaces this class implements; the explicit
        /// IDbServerSlave prefix is what lets each version coexist under the same name.
        /// </summary>
        int IDbServerSlave.GetCount(ServerSlaveFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getServerSlavesCount(db, filter);
                });
            }
        }

        /// <summary>
        /// Single-id lookups use the read flag (true) but skip ReadWithNolock, calling
        /// getServerSlave directly on the fresh context.
        /// </summary>
        Common.Model.ServerSlaveModel IDbServerSlave.GetServerSlave(long id)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return getServerSlave(db, id);
            }
        }

        Common.Model.ServerSlaveModel[] IDbServerSlave.GetServerSlaves(ServerSlaveFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getServerSlaves(db, filter);
                });
            }
        }

        /// <summary>
        /// updateAll is only forwarded to addOrUpdateGiftCard. The same helper backs
        /// AddOrUpdateGiftCardDb, so both entry points save a card the same way.
        /// </summary>
        GiftCardsModel IDbGiftCards.AddOrUpdateGiftCard(GiftCardsModel GiftCardsModel, bool updateAll)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return addOrUpdateGiftCard(db, GiftCardsModel, updateAll);
                });
            }
        }

        /// <summary>
        /// Works on a context supplied by the caller. It neither creates nor disposes db, so the
        /// caller owns its lifetime and can run other work on the same context before disposing it.
        /// </summary>
        GiftCardsModel IDbGiftCards.AddOrUpdateGiftCardDb(
            DatabaseEntities db, 
            GiftCardsModel GiftCardsModel, 
            bool updateAll
            )
        {
                // executeTransaction is still applied here, on the borrowed context rather than a
                // fresh one.
                return this.executeTransaction(db, transaction =>
                {
                    return addOrUpdateGiftCard(db, GiftCardsModel, updateAll);
                });            
        }

        bool IDbGiftCards.DeleteGiftCard(GiftCardsModel GiftCardsModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return deleteGiftCard(db, GiftCardsModel);
                });
            }
        }

        /// <summary>
        /// Follows the same batch pattern as DeleteServerSlaves: one transaction, per-item
        /// deleteGiftCard results discarded, and true returned once the loop ends.
        /// </summary>
        bool IDbGiftCards.DeleteGiftCards(GiftCardsModel[] GiftCardsModels)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    foreach (var GiftCardsModel in GiftCardsModels)
                    {
                        deleteGiftCard(db, GiftCardsModel);
                    }
                    return true;
                });
            }
        }

        GiftCardsModel IDbGiftCards.GetGiftCard(long id)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return getGiftCard(db, id);
            }
        }

        GiftCardsModel[] IDbGiftCards.GetGiftCards(GiftCardsFilter GiftCardFilter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getGiftCards(db, GiftCardFilter);
                });
            }
        }

        int IDbGiftCards.GetCount(Common.Model.Filter.GiftCardsFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getGiftCardsCount(db, filter);
                });
            }
        }

        /// <summary>
        /// Looks a card up by its code string through getGiftCardForCash inside ReadWithNolock;
        /// what a missing or null code yields is decided by that helper.
        /// </summary>
        GiftCardsModel IDbGiftCards.GetGiftCardForCash(string cardCode)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getGiftCardForCash(db, cardCode);
                });
            }

        }

        /// <summary>
        /// Returns the model produced by addOrUpdateScheduledExecution, not the argument passed in.
        /// </summary>
        ScheduledExecutionModel IDbScheduledExecution.AddOrUpdateScheduledExecution(ScheduledExecutionModel ScheduledExecutionModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return addOrUpdateScheduledExecution(db, ScheduledExecutionModel);
                });
            }
        }

        bool IDbScheduledExecution.DeleteScheduledExecution(ScheduledExecutionModel ScheduledExecutionModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return deleteScheduledExecution(db, ScheduledExecutionModel);
                });
            }
        }

        /// <summary>
        /// Uses the same batch pattern: one transaction, ignored per-item results, and true after
        /// the loop, even for an empty array.
        /// </summary>
        bool IDbScheduledExecution.DeleteScheduledExecutions(ScheduledExecutionModel[] ScheduledExecutionModels)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    foreach (var ScheduledExecutionModel in ScheduledExecutionModels)
                    {
                        deleteScheduledExecution(db, ScheduledExecutionModel);
                    }
                    return true;
                });
            }
        }

        ScheduledExecutionModel IDbScheduledExecution.GetScheduledExecution(long id)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return getScheduledExecution(db, id);
            }
        }

        ScheduledExecutionModel[] IDbScheduledExecution.GetScheduledExecutions(ScheduledExecutionFilter ScheduledExecutionFilter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getScheduledExecutions(db, ScheduledExecutionFilter);
                });
            }
        }

        int IDbScheduledExecution.GetCount(ScheduledExecutionFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getScheduledExecutionsCount(db, filter);
                });
            }
        }

        TicketsTypeModel IDbTicketsType.AddOrUpdateTicketsType(TicketsTypeModel ticketsTypeModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return addOrUpdateTicketsType(db, ticketsTypeModel);
                });
            }
        }

        bool IDbTicketsType.DeleteTicketsType(TicketsTypeModel ticketsTypeModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return deleteTicketsType(db, ticketsTypeModel);
                });
            }
        }

        /// <summary>
        /// Uses the same batch pattern for tickets types; a failure is not reported through the
        /// return value, which is true whenever the loop finishes.
        /// </summary>
        bool IDbTicketsType.DeleteTicketsTypes(TicketsTypeModel[] ticketsTypeModels)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    foreach (var ticketsTypeModel in ticketsTypeModels)
                    {
                        deleteTicketsType(db, ticketsTypeModel);
                    }
                    return true;
                });
            }
        }

        TicketsTypeModel IDbTicketsType.GetTicketsType(long id)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return getTicketsType(db, id);
            }
        }

        TicketsTypeModel[] IDbTicketsType.GetTicketsTypes(TicketsTypeFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getTicketsTypes(db, filter);
                });
            }
        }

        int IDbTicketsType.GetCount(TicketsTypeFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getTicketsTypesCount(db, filter);
                });
            }
        }

        VatModel IDbVat.AddOrUpdateVat(VatModel vatModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return addOrUpdateVat(db, vatModel);
                });
            }
        }

        bool IDbVat.DeleteVat(VatModel vatModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return deleteVat(db, vatModel);
                });
            }
        }

        /// <summary>
        /// Uses the same batch pattern for VAT models: deleteVat results are discarded and true is
        /// returned after the loop.
        /// </summary>
        bool IDbVat.DeleteVats(VatModel[] vatModels)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return this.executeTransaction(db, transaction =>
                {
                    foreach (var vatModel in vatModels)
                    {
                        deleteVat(db, vatModel);
                    }
                    return true;
                });
            }
        }

        VatModel IDbVat.GetVat(long id)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return getVat(db, id);
            }
        }

        VatModel[] IDbVat.GetVats(VatFilter vatFilter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getVats(db, vatFilter);
                });
            }
        }

        int IDbVat.GetCount(VatFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getVatsCount(db, filter);
                });
            }
        }

        /// <summary>
        /// Opens a write context but calls aggiungiLetturaIa without executeTransaction; the single
        /// INSERT batch that helper runs is the only write.
        /// </summary>
        long IDbLettureIa.AddLetturaIa(LetturaIaModel l)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return aggiungiLetturaIa(db, l);
            }
        }

        /// <summary>
        /// Passes the optional bounds and context straight to leggiLettureIa, where a null bound or
        /// a blank context adds no filter on that field.
        /// </summary>
        LetturaIaModel[] IDbLettureIa.GetLettureIa(
            DateTime? dal, DateTime? al, string contesto)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return leggiLettureIa(db, dal, al, contesto);
            }
        }

        /// <summary>
        /// Inserts one row into dbo.AiDocumentReadings, with one parameter per column, and returns
        /// the new row's identity. TotalSeconds and CostEur are explicitly cast to decimal? before
        /// reaching numeroIa, while ServiceSeconds and BalanceAfter are passed as they are.
        /// </summary>
        private static long aggiungiLetturaIa(
            DatabaseEntities db,
            LetturaIaModel modello)
        {
            // The INSERT and SELECT CAST(SCOPE_IDENTITY() AS bigint) run in one batch, so the
            // identity comes from this insert's scope and the query yields a single long. Single
            // throws if the query yields no rows or more than one.
            var id = db.Database.SqlQuery<long>(
                @"INSERT INTO dbo.AiDocumentReadings (
ReadingDate, UserName, Context, Files, Pages, Success, Message, DocumentType, SupplierName,SupplierVat, 
DocumentNumber, DocumentDate, Lines, Model, ServiceSeconds, TotalSeconds, CostEur, BalanceAfter, OperationId
) VALUES (
@ReadingDate, @UserName, @Context, @Files, @Pages, @Success, @Message, @DocumentType, @SupplierName,@SupplierVat, 
@DocumentNumber, @DocumentDate, @Lines, @Model, @ServiceSeconds, @TotalSeconds, @CostEur, @BalanceAfter, @OperationId
); SELECT CAST(SCOPE_IDENTITY() AS bigint);",
                parametroIa("@ReadingDate", System.Data.SqlDbType.DateTime, modello.ReadingDate), 
                testoIa("@UserName", modello.UserName, 100), 
                testoIa("@Context", modello.Context, 20), 
                testoIa("@Files", modello.Files, 1000), 
                parametroIa("@Pages", System.Data.SqlDbType.Int, modello.Pages), 
                parametroIa("@Success", System.Data.SqlDbType.Bit, modello.Success), 
                testoIa("@Message", modello.Message, 400), 
                testoIa("@DocumentType", modello.DocumentType, 40), 
                testoIa("@SupplierName", modello.SupplierName, 200), 
                testoIa("@SupplierVat", modello.SupplierVat, 30), 
                testoIa("@DocumentNumber", modello.DocumentNumber, 60),
                testoIa("@DocumentDate", modello.DocumentDate, 20),
                parametroIa("@Lines", System.Data.SqlDbType.Int, modello.Lines),
                testoIa("@Model", modello.Model, 60), 
                numeroIa("@ServiceSeconds", modello.ServiceSeconds, 9, 1), 
                numeroIa("@TotalSeconds", (decimal?)modello.TotalSeconds, 9, 1),
                numeroIa("@CostEur", (decimal?)modello.CostEur, 12, 4),
                numeroIa("@BalanceAfter", modello.BalanceAfter, 12, 4),
                parametroIa("@OperationId", System.Data.SqlDbType.UniqueIdentifier, modello.OperationId))
                .Single();
            return id;
        }

        /// <summary>
        /// Builds a SELECT against dbo.AiDocumentReadings from the optional filters and maps each
        /// returned row to a LetturaIaModel.
        /// </summary>
        private static LetturaIaModel[] leggiLettureIa(
            DatabaseEntities db,
            DateTime? dal,
            DateTime? al,
            string contesto)
        {
            // condizioni and parametri are filled in step, so each condition has its matching
            // parameter. Only fixed condition text is concatenated into the SQL, while the filter
            // values travel as parameters.
            List<string> condizioni = new List<string>();
            List<SqlParameter> parametri = new List<SqlParameter>();

            // The lower bound is truncated to midnight and compared with >=, so the whole first
            // day is included whatever time dal carries.
            if (dal != null)
            {
                condizioni.Add("ReadingDate >= @dal");
                parametri.Add(parametroIa("@dal", SqlDbType.DateTime, dal.Value.Date));
            }
            // The upper bound becomes midnight of the following day and is compared with <, so the
            // whole al day is included. For example, an al of 15:30 on some day gives a limit of
            // 00:00 the next day, and a reading at 23:59 on the al day still matches.
            if (al != null)
            {
                condizioni.Add("ReadingDate < @al");
                parametri.Add(parametroIa("@al", SqlDbType.DateTime, al.Value.Date.AddDays(1)));
            }
            // A null, empty or whitespace-only contesto adds no condition at all, rather than
            // matching an empty Context.
            if (!string.IsNullOrWhiteSpace(contesto))
            {
                condizioni.Add("Context = @contesto");
                parametri.Add(testoIa("@contesto", contesto, 20));
            }

            // With no filters the WHERE clause is omitted entirely; otherwise the conditions are
            // joined with AND. TOP (5000) with ORDER BY ID DESC returns at most the 5000 rows with
            // the highest ID, so older rows beyond that are silently cut off.
            string esclusive = @"SELECT TOP (5000) ID, ReadingDate, UserName, Context, Files, Pages, Success, Message, DocumentType, SupplierName, "
                               + @"SupplierVat, DocumentNumber, DocumentDate, Lines, Model, ServiceSeconds, TotalSeconds, CostEur, BalanceAfter, OperationId FROM dbo.AiDocumentReadings"
                               + (condizioni.Count > 0 ? " WHERE " + string.Join(" AND ", condizioni) : "")
                               + " ORDER BY ID DESC";

            // SqlQuery fills LetturaIaModel properties from result columns by name, so a column
            // renamed here or in the model no longer fills that property. ToArray runs the query
            // while the caller's using block still holds the context open.
            var letture = db.Database.SqlQuery<LetturaIaModel>(
                esclusive,
                parametri.ToArray()
                )
                .ToArray();
            return letture;
        }

        /// <summary>
        /// Opens a write context and calls aggiungiDomandaAssistenteIa without executeTransaction,
        /// returning the long that helper produces.
        /// </summary>
        long IDbLettureIa.AddDomandaAssistenteIa(DomandaAssistenteIaModel dominio)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return aggiungiDomandaAssistenteIa(db, dominio);
            }
        }


        /// <summary>
        /// Reads with the read flag and calls leggiDomandeAssistenteIa directly. Unlike
        /// GetLettureIa, it takes no context filter, only the two optional date bounds.
        /// </summary>
        DomandaAssistenteIaModel[] IDbLettureIa.GetDomandeAssistenteIa(
            DateTime? dal, DateTime? al)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return leggiDomandeAssistenteIa(db, dal, al);
            }
        }
    }
}

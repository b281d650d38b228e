/*
 * Implements the IDbDocuments members. Each call opens a DatabaseEntities context, and writes are
 * wrapped in executeTransaction. Listing and counting have one special case: when the filter asks
 * for internal documents on page 0 and the local ServerConfig marks this server as Parent, every
 * database listed in ServerSlave is also queried in parallel. Each subordinate is pinged first,
 * then opened with its own context. It contributes today's first unconfirmed document, or its
 * count of today's unconfirmed documents, and that result is merged under a lock with the local
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Common.Enum;
using Common.GlobalProperties;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using NetHelper = Common.Helper.NetHelper;

namespace DbManager
{
    public partial class DbManager
    {
        #region interface

        void Interfaces.IDbDocuments.SendSell(DocumentsModel documentsModel, bool sendFromClient)
        {
            // No context or transaction is opened here; sendSell receives the arguments unchanged.
            sendSell(documentsModel, sendFromClient);
        }

        DocumentsModel Interfaces.IDbDocuments.ConfirmedDocument(DocumentsModel documentsModel, bool sendSellFlag)
        {
            using (var db = new DatabaseEntities())
            {
                return executeTransaction(db, transaction => confirmDocument(db, documentsModel, sendSellFlag));
            }
        }

        DocumentsModel Interfaces.IDbDocuments.AddOrUpdateDocument(DocumentsModel documentsModel, bool fromCash)
        {
            using (var db = new DatabaseEntities(true))
            {
                // addOrUpdateDocuments gets true as its third argument and the caller's fromCash
                // as its fourth.
                return executeTransaction(db, transaction => addOrUpdateDocuments(db, documentsModel, true, fromCash));
            }
        }

        ResponseModel Interfaces.IDbDocuments.ValidationDocument(DocumentsModel documentsModel)
        {
            using (var db = new DatabaseEntities(true))
            {
                return executeTransaction(db, transaction => validationDocument(db, documentsModel));
            }
        }

        bool Interfaces.IDbDocuments.DeleteDocuments(long[] documentIds)
        {
            using (var db = new DatabaseEntities())
            {
                // Because && short-circuits, deleteDocuments is not called for any id after the
                // first one that returns false, although the loop keeps running. For ids {1, 2, 3}
                // where 2 returns false, ids 1 and 2 are attempted, 3 is not, and the result is
                // false.
                return executeTransaction(db, transaction =>
                {
                    var result = true;

                    foreach (long documentId in documentIds)
                    {
                        result = result && deleteDocuments(db, documentId);
                    }

                    return result;
                });
            }
        }

        bool Interfaces.IDbDocuments.RevertDocuments(long[] documentIds, string user)
        {
            using (var db = new DatabaseEntities())
            {
                // Uses the same short-circuit rule as DeleteDocuments: once revertDocuments
                // returns false, the later ids are not reverted and the result is false.
                return executeTransaction(db, transaction =>
                {
                    var result = true;

                    foreach (long documentId in documentIds)
                    {
                        result = result && revertDocuments(db, documentId, user);
                    }

                    return result;
                });
            }
        }

        bool Interfaces.IDbDocuments.DeleteDocument(long documentId)
        {
            using (var db = new DatabaseEntities())
            {
                return executeTransaction(db, transaction => deleteDocuments(db, documentId));
            }
        }

        DocumentsModel[] Interfaces.IDbDocuments.GetDocuments(DocumentsFilter filter)
        {
            // Parallel workers share this list, so every insert from a subordinate goes through
            // lockObj.
            var result = new List<DocumentsModel>();
            var lockObj = new object();
            
            using (var db = new DatabaseEntities(true))
            {
                // Se parent e pagina 0
                if (filter.DocumentType == DocumentType.DocumentoInterno && filter.CurrentPage == 0)
                {
                    // Only the first ServerConfig row decides. Any value other than Parent skips
                    // the subordinate lookup and leaves only the local query.
                    var dbServerType = db.ServerConfig.AsNoTracking().Select(w => w.ServerType).FirstOrDefault().ToEnumOrNull<ServerType>();

                    if (dbServerType == ServerType.Parent)
                    {
                        // Today's local date at midnight, in ticks, compared for equality against
                        // Documents.Date. Only rows whose Date holds exactly this value are picked
                        // up on a subordinate.
                        var dateTick = DateTime.Now.Date.Ticks;
                        var slaves = db.ServerSlave.AsNoTracking().ToArray();
                        
                        // Parallelo
                        Parallel.ForEach(slaves, ss =>
                        {
                            // Failures are caught and logged per subordinate. Without this, one
                            // broken database would make Parallel.ForEach throw and abort the
                            // whole listing, local results included.
                            try
                            {
                                using (var ping = new System.Net.NetworkInformation.Ping())
                                {
                                    // 2000 is passed as the ping timeout in
                                    // milliseconds. An unreachable subordinate is skipped with a
                                    // warning, not an error.
                                    PingReply reply = ping.Send(NetHelper.GetHost(ss.Ip), 2000);
                                    if (reply.Status != IPStatus.Success)
                                    {
                                        Logger.Warning($"Ping failed for server: {ss.Ip}.", 2000);
                                        return;
                                    }
                                }

                                // The address and name come from the subordinate row, with
                                // DbAddressOrDefault falling back on its Ip and DbNameOrDefault
                                // supplying the database name. The context is disposed after each
                                // subordinate is done.
                                using (var db2 = new DatabaseEntities(true, (int)DbManagerOpenConnection.FirstTime,
                                           ss.DbAddress.DbAddressOrDefault(ss.Ip), ss.DbName.DbNameOrDefault()))
                                {
                                    // Trova prima domanda non confermata (per data corrente)
                                    var firstDocId = db2.Documents.AsNoTracking()
                                        .Where(w => w.Date == dateTick && w.Confirmed == false)
                                        .Select(s => s.ID)
                                        .FirstOrDefault();

                                    // FirstOrDefault on the ID column yields 0 when no row
                                    // matches, so the > 0 test means an unconfirmed document was
                                    // found.
                                    if (firstDocId > 0)
                                    {
                                        var doc = getDocument(db2, firstDocId, filter.WithLine);
                                        if (doc != null)
                                        {
                                            lock (lockObj)
                                            {
                                                // Each subordinate adds at most one document, placed
                                                // ahead of the local ones. Among subordinates, the
                                                // order follows thread completion, not the order of
                                                // the ServerSlave rows.
                                                result.Insert(0, doc);
                                            }
                                        }
                                           
                                    }
                                }
                                
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex);
                            }

                        });
                    }
                }
                
                // Runs only after Parallel.ForEach has waited for every subordinate. On page 0 the
                // array can therefore hold up to one extra document per reachable subordinate
                // beyond what getDocuments returns.
                result.AddRange(db.ReadWithNolock(trans => getDocuments(db, filter)));
            }
            return result.ToArray();
        }

        DocumentsModel Interfaces.IDbDocuments.GetDocument(long documentId, bool withLines)
        {
            using (var db = new DatabaseEntities(true))
            {
                return getDocument(db, documentId, withLines);
            }
        }

        int Interfaces.IDbDocuments.GetCount(DocumentsFilter filter)
        {
            // Counting follows the same rules as GetDocuments. Here, though, a failed ping returns
            // silently without logging a warning.
            var count = 0;
            var lockObj = new object();

            using (var db = new DatabaseEntities(true))
            {
                // Se parent e pagina 0
                if (filter.DocumentType == DocumentType.DocumentoInterno && filter.CurrentPage == 0)
                {
                    var dbServerType = db.ServerConfig.AsNoTracking().Select(w => w.ServerType).FirstOrDefault().ToEnumOrNull<ServerType>();

                    if (dbServerType == ServerType.Parent)
                    {
                        var dateTick = DateTime.Now.Date.Ticks;
                        var slaves = db.ServerSlave.AsNoTracking().ToArray();
                        
                        // Parallelo
                        Parallel.ForEach(slaves, ss =>
                        {
                            try
                            {
                                using (var ping = new System.Net.NetworkInformation.Ping())
                                {
                                    if (ping.Send(NetHelper.GetHost(ss.Ip), 2000).Status != IPStatus.Success)
                                        return;
                                }
                                
                                using (var db2 = new DatabaseEntities(true, (int)DbManagerOpenConnection.FirstTime,
                                           ss.DbAddress.DbAddressOrDefault(ss.Ip), ss.DbName.DbNameOrDefault()))
                                {
                                    // Counts every unconfirmed document for today, while
                                    // GetDocuments takes at most one per subordinate. A
                                    // subordinate with 4 such documents adds 4 here but only 1 to
                                    // the listing.
                                    var docCount = db2.Documents.AsNoTracking().Where(w => w.Date == dateTick && w.Confirmed == false).Select(s => s.ID).Count();
                                    
                                    lock (lockObj)
                                    {
                                        // Guarded by lockObj because the parallel workers all
                                        // update the same local count.
                                        count += docCount;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex);
                            }
                        });
                    }

                    // compunque aggiungo anche il conteggio del database in cui sono
                    count += db.ReadWithNolock(trans => getDocumentCount(db, filter));
                }
                else
                {
                    // Both branches add the local count; only the first branch can also include
                    // subordinates.
                    count += db.ReadWithNolock(trans => getDocumentCount(db, filter));
                }
                
                return count;
            }
        }

        bool Interfaces.IDbDocuments.AddOrUpdateDocuments(DocumentsModel[] documentsModel)
        {
            using (var db = new DatabaseEntities(true))
            {
                // One transaction covers every document. addOrUpdateDocuments is called without
                // the fourth argument passed by AddOrUpdateDocument, and the callback returns true
                // whenever the loop does not throw.
                return executeTransaction(db, transaction =>
                {
                    foreach (var documentModel in documentsModel)
                    {
                        addOrUpdateDocuments(db, documentModel, true);
                    }

                    return true;
                });
            }
        }

        int Interfaces.IDbDocuments.GetLinesCount(DocumentLinesFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                // These line and document reads run without executeTransaction or ReadWithNolock.
                return getDocumentLinesCount(db, filter);
            }
        }

        DocumentLinesModel[] Interfaces.IDbDocuments.GetDocumentLines(DocumentLinesFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return getDocumentLines(db, filter);
            }
        }

        DocumentLinesModel[] Interfaces.IDbDocuments.LoadDocLine(long docId, long suppId, string docNo, DateTime? date)
        {
            using (var db = new DatabaseEntities(true))
            {
                // The helper gets true as its last argument in addition to the caller's values.
                return loadDocLine(db, docId, suppId, docNo, date, true);
            }
        }

        DocumentLinesModel[] Interfaces.IDbDocuments.GetCustDocLineFromTicket(DateTime dateTime, int cashCode, string ticketNo, string user, bool notaCredito)
        {
            using (var db = new DatabaseEntities(true))
            {
                // notaCredito and the ticket details are passed through unchanged to the helper.
                return getCustDocLineFromTicket(db, dateTime, cashCode, ticketNo, user, notaCredito);
            }
        }

        void Interfaces.IDbDocuments.UpdateRates()
        {
            using (var db = new DatabaseEntities())
            {
                // Rebuilds rates for every confirmed document inside a single transaction on one
                // context.
                executeTransaction(db, transaction =>
                {
                    // The filter admits only ReceiptInvoice and CreditNote, so each loaded row
                    // takes exactly one of the two branches below.
                    var rates = db.Documents.Where(c => c.Confirmed == true && (c.Type == (byte)DocumentType.ReceiptInvoice || c.Type == (byte)DocumentType.CreditNote)).ToArray();

                    foreach (var item in rates)
                    {
                        if (item.Type == (byte)DocumentType.ReceiptInvoice)
                        {
                            // Each row is first converted with getDocument, without lines, before
                            // CreateRates runs. Invoices use CycleType.Out, and credit notes use
                            // CycleType.In.
                            CreateRates(db, getDocument(db, item, false), CycleType.Out);
                        }
                        else if (item.Type == (byte)DocumentType.CreditNote)
                        {
                            CreateRates(db, getDocument(db, item, false), CycleType.In);
                        }
                    }

                });
            }
        }

        #endregion
    }
}

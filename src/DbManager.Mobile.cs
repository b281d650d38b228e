/*
 * Turns data sent from a mobile device into backend records. A dispatcher picks a handler by the
 * request's send type. The item-list handler replaces the buffered import rows for the request's
 * name with one row per recognised barcode. Errors from the handlers end in the dispatcher, which
 * logs them and returns an error response instead of throwing.
 */
using Common;
using Common.Enum;
using Common.Helper;
using Common.Service.ServiceModel.Events;
using DbManager.DbOperatons;
using StandardHelper.Helper;
using StandardHelper.Models.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// Routes the request to one handler per send type. An unlisted type throws, and that
        /// exception, like any from a handler, is logged and returned as a failed response carrying
        /// 0.
        /// </summary>
        private SendDataToBoResponse sendDataToBo(DatabaseEntities db, ISendDataToBoRequest iRequest)
        {
            try
            {
                switch (iRequest.SendMobileType)
                {
                    case SendMobileType.ItemList:
                        return sendDataToBoItemList(db, iRequest);
                    case SendMobileType.Inventary:
                        return sendDataToBoInventary(db, iRequest);
                    case SendMobileType.Order:
                        return sendDataToBoOrder(db, iRequest);
                    case SendMobileType.PackingSlip:
                        return sendDataToBoPackingSlip(db, iRequest);
                    default:
                        throw new NotImplementedException($"Send mobile type '{iRequest.SendMobileType}' not managed");
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return new SendDataToBoResponse(e, 0);
            }
        }

        /// <summary>
        /// Stages an item list in ImportsBuffer under the request's Name. Exceptions are logged and
        /// rethrown, so the dispatcher decides the final response.
        /// </summary>
        private SendDataToBoResponse sendDataToBoItemList(DatabaseEntities db, ISendDataToBoRequest iRequest)
        {
            try
            {
                // One timestamp is shared by all rows of this call and used as both the import
                // date and the document date.
                var timeNow = DateTime.Now;
                List<ImportsBuffer> itemToAdd = new List<ImportsBuffer>();

                // Deleting the earlier item rows for this Name first makes a resend replace the
                // list instead of duplicating it.
                db.ImportsBuffer
                    .Where(w => w.ImportType == ((long)ImportType.Item) && w.DocumentNumber == iRequest.Name)
                    .DeleteFromQuery();

                // Row numbers advance only for barcodes that resolve to an item. Barcodes A
                // (known), B (unknown) and C (known) yield rows 1 and 2, and B is dropped without
                // any error message.
                int count = 1;
                foreach (var item in iRequest.DataToSend)
                {
                    var article = db.Barcodes
                        .AsNoTracking()
                        .Where(w => w.Barcode == item.Barcode)
                        .Select(s => s.Items)
                        .FirstOrDefault();

                    if (article != null)
                        itemToAdd.Add(new ImportsBuffer
                        {
                            Barcode = item.Barcode,
                            Reference = article.ItemCode,
                            Description = article != null ? article.Description : "",
                            DateImport = timeNow.Ticks,
                            DateDocument = timeNow.Ticks,
                            DocumentNumber = iRequest.Name,
                            ImportType = ((long)ImportType.Item),
                            Quantity = item.Quantity,
                            Lot = item.Lot,
                            Expiration = item.Expiration?.Ticks,
                            ErrorMessage = "",
                            RowNumber = count++,
                            CediCode = iRequest.Operatore
                        });
                }

                // All collected rows go in one bulk insert; an empty list still leaves the earlier
                // rows deleted.
                db.ImportsBuffer.BulkInsert(itemToAdd);
                return new SendDataToBoResponse();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }
    }
}

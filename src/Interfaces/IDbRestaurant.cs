/*
 * Data-access contract for the restaurant module. It covers sold-out items, formats, halls,
 * tables, hall decorations, printers, order payments, and kitchen/split marks on document lines.
 * Most entity types follow the same pattern: AddOrUpdate returns the saved model, Delete takes a
 * batch and returns bool, and Get takes a filter, with a matching Count. Closing an order produces
 * a DocumentsModel.
 */
using Common.Enum;
using Common.Model;
using Common.Model.Filter;
using System;

namespace DbManager.Interfaces
{
    public interface IDbRestaurant : IDbInterface
    {
        RestaurantSoldOutItemModel[] GetRestaurantSoldOutItems();
        /// <summary>
        /// quantity is nullable, so an item can be set sold out without a quantity.
        /// </summary>
        bool SetRestaurantSoldOutItem(long itemId, double? quantity, string user);
        /// <summary>
        /// itemId is nullable, so the call takes either one item or none.
        /// </summary>
        bool ClearRestaurantSoldOutItems(long? itemId);
        RestaurantFormatModel[] GetRestaurantFormats(RestaurantFormatsFilter filter);
        int GetRestaurantFormatsCount(RestaurantFormatsFilter filter);
        RestaurantFormatModel AddOrUpdateRestaurantFormat(RestaurantFormatModel model);
        bool DeleteRestaurantFormats(RestaurantFormatModel[] models);
        RestaurantHallModel AddOrUpdateRestaurantHall(RestaurantHallModel restaurantHallModel);
        bool DeleteRestaurantHalls(RestaurantHallModel[] restaurantHallModels);
        RestaurantHallModel[] GetRestaurantHalls(RestaurantHallsFilter filter);
        RestaurantHallModel GetRestaurantHall(long id);
        int GetRestaurantHallsCount(RestaurantHallsFilter filter);
        RestaurantTableModel AddOrUpdateRestaurantTable(RestaurantTableModel restaurantTableModel);
        bool DeleteRestaurantTables(RestaurantTableModel[] restaurantTableModels);
        RestaurantTableModel[] GetRestaurantTables(RestaurantTablesFilter filter);
        RestaurantTableModel GetRestaurantTable(long id);
        int GetRestaurantTablesCount(RestaurantTablesFilter filter);
        RestaurantHallDecorationModel AddOrUpdateRestaurantHallDecoration(RestaurantHallDecorationModel restaurantHallDecorationModel);
        bool DeleteRestaurantHallDecorations(RestaurantHallDecorationModel[] restaurantHallDecorationModels);
        RestaurantHallDecorationModel[] GetRestaurantHallDecorations(RestaurantHallDecorationsFilter filter);
        /// <summary>
        /// Takes only the hall id and returns that hall's tables as they are after the reset.
        /// </summary>
        RestaurantTableModel[] ResetRestaurantHallLayout(long hallId);
        /// <summary>
        /// Takes the ids of the tables to merge plus a model for the resulting group, and returns
        /// one table model.
        /// </summary>
        RestaurantTableModel MergeRestaurantTables(long[] tableIds, RestaurantTableModel groupModel);
        RestaurantPrinterModel AddOrUpdateRestaurantPrinter(RestaurantPrinterModel restaurantPrinterModel);
        bool DeleteRestaurantPrinters(RestaurantPrinterModel[] restaurantPrinterModels);
        RestaurantPrinterModel[] GetRestaurantPrinters(RestaurantPrintersFilter filter);
        RestaurantPrinterModel GetRestaurantPrinter(long id);
        int GetRestaurantPrintersCount(RestaurantPrintersFilter filter);
        RestaurantOrderPaymentModel AddRestaurantOrderPayment(RestaurantOrderPaymentModel restaurantOrderPaymentModel);
        RestaurantOrderPaymentModel[] GetRestaurantOrderPayments(RestaurantOrderPaymentsFilter filter);
        /// <summary>
        /// The caller supplies the sent time, so a whole batch of line ids gets the same timestamp.
        /// </summary>
        void MarkDocumentLinesSent(long[] documentLineIds, DateTime sentAt);
        /// <summary>
        /// Sets one kitchen status on every line id passed.
        /// </summary>
        void MarkDocumentLinesKitchenStatus(long[] documentLineIds, RestaurantOrderRowStatus status);
        /// <summary>
        /// Takes the cash barrier, an extra discount and the user, and returns the resulting
        /// document.
        /// </summary>
        DocumentsModel CloseRestaurantOrder(long orderId, long cashBarrierId, double additionalDiscount, string user);
        /// <summary>
        /// Ties every given line id to a single split-payment id.
        /// </summary>
        void MarkDocumentLinesSplitPayment(long[] documentLineIds, long splitPaymentId);
    }
}

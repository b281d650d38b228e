/*
 * Asks for item stock in one warehouse at a Date, with the NotZero and OnlyPositive flags.
 */
using System;

namespace Common.Service.ServiceModel.Items
{
    public class GetItemsStockRequest
    {
        public DateTime Date { get; set; }

        public bool NotZero { get; set; }

        public bool OnlyPositive { get; set; }

        public long WarehouseID { get; set; }
    }
}

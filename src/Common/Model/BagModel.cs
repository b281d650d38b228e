/*
 * Describes one bag record with its code, description, PLU, scale, warehouse, prices and
 * production and closing stamps. Those stamps are nullable longs rather than DateTime. Price is a
 * double while SellPrice and Multiplier are decimals, so mixing them needs an explicit conversion.
 */
using System.Collections.Generic;

namespace Common.Model
{
    public class BagModel
    {
        /// <summary>
        /// No initializer, so the list is null until filled.
        /// </summary>
        public List<BagItemModel> BagItem { get; set; }

        public int BagNo { get; set; }

        public int BalanceGroup { get; set; }

        public long BalanceID { get; set; }

        public long? CloseDate { get; set; }

        public long? CloseTime { get; set; }

        public string Code { get; set; }

        public string Descr { get; set; }

        public bool Enabled { get; set; }

        public long ID { get; set; }

        public int Line { get; set; }

        public decimal Multiplier { get; set; }

        public int Plu { get; set; }

        public double Price { get; set; }

        public long? ProductionDate { get; set; }

        public long? ProductionHour { get; set; }

        public decimal SellPrice { get; set; }

        public long? Warehouse { get; set; }
    }
}

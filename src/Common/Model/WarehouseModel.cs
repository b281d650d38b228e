/*
 * Plain data for one warehouse: audit fields, an accounting account id, server links and a numeric
 * Value, with no behavior.
 */
using System;

namespace Common.Model
{
    public class WarehouseModel
    {
        public long AccountingAccountId { get; set; }

        public string CediCode { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public long ID { get; set; }

        public long ServerID { get; set; }

        /// <summary>
        /// Left null until set, so readers must check it before iterating.
        /// </summary>
        public ServerMapModel[] ServerMaps { get; set; }

        public long? ServerSlaveId { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }

        public double Value { get; set; }

        public string Warehouse { get; set; }
    }
}

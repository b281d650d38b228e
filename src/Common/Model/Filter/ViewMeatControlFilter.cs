/*
 * Meat control view criteria: document code and type, lot, meat type, supplier and warehouse IDs,
 * and a FromDate/ToDate range, all optional.
 */
using System;
using Common.Enum;

namespace Common.Model.Filter
{
    public class ViewMeatControlFilter : GenericFilter
    {
        public string DocumentCode { get; set; }

        public DocumentType? DocumentType { get; set; }

        public DateTime? FromDate { get; set; }

        public string Lot { get; set; }

        public MeatType? MeatType { get; set; }

        public long? SupplierId { get; set; }

        public DateTime? ToDate { get; set; }

        public long? WarehouseId { get; set; }
    }
}

/*
 * Payment search by code, method, customer, supplier, date range and closed or confirmed states.
 */
using System;
using Common.Enum;

namespace Common.Model.Filter
{
    public class PaymentsFilter : GenericFilter
    {
        public bool? Closed { get; set; }

        public bool? Confirmed { get; set; }

        public long? CustomerId { get; set; }

        /// <summary>
        /// Non-nullable here, unlike in the ledger and rates filters, so it always holds a value,
        /// the enum's zero member by default.
        /// </summary>
        public CycleType CycleType { get; set; }

        public DateTime? FromDate { get; set; }

        public string PaymentCode { get; set; }

        public long? PaymentMethodId { get; set; }

        public long? SupplierId { get; set; }

        public DateTime? ToDate { get; set; }

        public bool WithLines { get; set; }
    }
}

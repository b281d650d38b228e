/*
 * Payment ledger entry criteria: customer or supplier ID, document and payment codes, separate
 * date ranges for document and payment dates, an optional cycle type and a closed state.
 */
using System;
using Common.Enum;

namespace Common.Model.Filter
{
    public class PaymentsLeadgerEntryFilter : GenericFilter
    {
        public bool? Closed { get; set; }

        public long? CustomerId { get; set; }

        public CycleType? CycleType { get; set; }

        public string DocumentCode { get; set; }

        public DateTime? FromDateDocument { get; set; }

        public DateTime? FromDatePayment { get; set; }

        public string PaymentCode { get; set; }

        public long? SupplierId { get; set; }

        public DateTime? ToDateDocument { get; set; }

        public DateTime? ToDatePayment { get; set; }
    }
}

/*
 * Rate search criteria: customer, supplier, other destination and payment method IDs, document
 * code, cycle type, closed state, and separate from/to ranges for document and expiration dates.
 */
using System;
using Common.Enum;

namespace Common.Model.Filter
{
    public class RatesFilter : GenericFilter
    {
        public bool? Closed { get; set; }

        public long? CustomerId { get; set; }

        public CycleType? CycleType { get; set; }

        public DateTime? DocFrom { get; set; }

        public DateTime? DocTo { get; set; }

        public string DocumentCode { get; set; }

        public DateTime? ExpFrom { get; set; }

        public DateTime? ExpTo { get; set; }

        public long? OtherDestinationId { get; set; }

        public long? PaymentMethodsId { get; set; }

        public long? SupplierId { get; set; }
    }
}

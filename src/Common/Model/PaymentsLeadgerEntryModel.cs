/*
 * Holds one entry tied to a payment line by PaymentLineId, with optional payment, rate and
 * document ids and nullable customer and supplier references. CycleType sits beside them, and
 * nothing here checks that the reference that is set matches it.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class PaymentsLeadgerEntryModel
    {
        public bool Closed { get; set; }

        public string Customer { get; set; }

        public long? CustomerId { get; set; }

        public CycleType CycleType { get; set; }

        public string DocumentCode { get; set; }

        public DateTime DocumentDate { get; set; }

        public long? DocumentId { get; set; }

        public DateTime EntryDate { get; set; }

        public long ID { get; set; }

        public long? PaymentId { get; set; }

        public long PaymentLineId { get; set; }

        public string PaymentsCode { get; set; }

        public DateTime PaymentsDate { get; set; }

        public long? RateId { get; set; }

        public string Supplier { get; set; }

        public long? SupplierId { get; set; }

        public double ValueLine { get; set; }
    }
}

/*
 * Holds one payment line that links PaymentId to a document by id, code, date and totals, with a
 * double ValueLine and an optional RateId.
 */
using System;

namespace Common.Model
{
    public class PaymentLineModel
    {
        public bool Closed { get; set; }

        public bool Confirmed { get; set; }

        public string DocumentCode { get; set; }

        public DateTime DocumentDate { get; set; }

        public long DocumentId { get; set; }

        public double DocumentTotal { get; set; }

        public double DocumentTotalToPaid { get; set; }

        public long ID { get; set; }

        public long PaymentId { get; set; }

        public long? RateId { get; set; }

        public double ValueLine { get; set; }
    }
}

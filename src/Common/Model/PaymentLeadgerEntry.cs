using System;

namespace Common.Model
{
    /// <summary>
    /// A cash in/out movement of a document, handed to addPaymentLeadgerEntry, which stores it in
    /// the payments ledger. The document dates are ticks as stored on the document.
    /// </summary>
    public class PaymentLeadgerEntry
    {
        public string UpdBy { get; set; }

        public string CreatedBy { get; set; }

        public DateTime UpdateDate { get; set; }

        public DateTime CreationDate { get; set; }

        public long DocId { get; set; }

        public string DocumentNumber { get; set; }

        public string DocRef { get; set; }

        public long DueDate { get; set; }

        public long DocDate { get; set; }

        public string Quote { get; set; }

        public string FromPos { get; set; }

        public long DocLineId { get; set; }

        public long PaymentMethod { get; set; }

        public int IsPayPlazDoc { get; set; }

        public double Value { get; set; }

        public long DocRefDate { get; set; }

        public int IsReturn { get; set; }
    }
}

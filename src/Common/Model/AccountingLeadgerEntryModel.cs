/*
 * Holds one ledger entry: the account, the source document with its type, code and date, the
 * customer or supplier involved, and the line value. The related IDs are nullable, so an entry can
 * lack any of them, and the customer and supplier names are kept as plain text beside their IDs.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class AccountingLeadgerEntryModel
    {
        public string AccountingAccount { get; set; }

        public long? AccountingId { get; set; }

        public bool Closed { get; set; }

        public string Customer { get; set; }

        public long? CustomerId { get; set; }

        public string DocumentCode { get; set; }

        public DateTime DocumentDate { get; set; }

        public long? DocumentId { get; set; }

        public DocumentType DocumentType { get; set; }

        public DateTime EntryDate { get; set; }

        public long ID { get; set; }

        public string Supplier { get; set; }

        public long? SupplierId { get; set; }

        public double ValueLine { get; set; }
    }
}

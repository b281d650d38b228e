/*
 * Ledger entry search criteria, extending GenericFilter. Every member other than the two texts is
 * nullable, so each can be left null. Closed, as a bool?, keeps true, false and not set apart.
 */
using System;
using Common.Enum;

namespace Common.Model.Filter
{
    public class AccountingLeadgerEntryFilter : GenericFilter
    {
        public string AccountingAccount { get; set; }

        public long? AccountingId { get; set; }

        public bool? Closed { get; set; }

        public long? CustomerId { get; set; }

        public string DocumentCode { get; set; }

        public long? DocumentId { get; set; }

        public long? SupplierId { get; set; }

        public DateTime? FromDatetime { get; set; }

        public DateTime? ToDatetime { get; set; }

        public DocumentType? DocumentType { get; set; }
    }
}

/*
 * Document search criteria combining optional states, party and numeration IDs, a date range, a
 * document type and code text. Nullable members can be left unset, while the plain bool flags
 * ExactCode, ForPayments and WithLine default to false and so can never be unset.
 */
using System;
using Common.Enum;

namespace Common.Model.Filter
{
    public class DocumentsFilter : GenericFilter
    {
        public bool? Associated { get; set; }

        public string ClientGuid { get; set; }

        public bool? Closed { get; set; }

        public bool? Confirmed { get; set; }

        public long? CustomerId { get; set; }

        public string DocumentCode { get; set; }

        public DocumentType? DocumentType { get; set; }

        public bool ExactCode { get; set; }

        public long[] ExcludeIDs { get; set; }

        public bool ForPayments { get; set; }

        /// <summary>
        /// FromDate and ToDate bound a document date range, and either one may stay null on its
        /// own.
        /// </summary>
        public DateTime? FromDate { get; set; }

        public long? NumerationID { get; set; }

        public bool? Paid { get; set; }

        public bool? PartialInventory { get; set; }

        public bool? Reverted { get; set; }

        public long? SupplierId { get; set; }

        public long? TableId { get; set; }

        public DateTime? ToDate { get; set; }

        public long? WarehouseId { get; set; }

        public bool WithLine { get; set; }
    }
}

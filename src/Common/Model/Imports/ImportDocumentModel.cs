/*
 * Import record for a document row: header data, line data such as barcode, lot, quantity and
 * price, and lists of documents and tickets. Both constructors leave the two lists empty, never
 * null, so callers can add to them at once. The second constructor also sets the document number
 * and the inherited ImportType.
 */
using System;
using System.Collections.Generic;
using Common.Enum;
using Common.Model;

namespace Common.Model.Imports
{
    public class ImportDocumentModel : ImportModel
    {
        public string Barcode { get; set; }

        public string CediCode { get; set; }

        public string CreatedBy { get; set; }

        public DateTime DateDocument { get; set; }

        public string Description { get; set; }

        public string DocumentNumber { get; set; }

        public List<DocumentsModel> Documents { get; set; }

        public DateTime? Expiration { get; set; }

        public string Lot { get; set; }

        public double? Price { get; set; }

        public decimal? PxC { get; set; }

        public double Quantity { get; set; }

        public string Reference { get; set; }

        public int RowNumber { get; set; }

        public long SupplierId { get; set; }

        public List<DocumentsModel> Ticket { get; set; }

        public UMs UM { get; set; }

        public double? VatValue { get; set; }

        public ImportDocumentModel()
        {
            Documents = new List<DocumentsModel>();
            Ticket = new List<DocumentsModel>();
        }

        public ImportDocumentModel(string documentNumber, ImportType importType)
            : this()
        {
            // The : this() chain has already built both lists by the time this body runs, so
            // Documents and Ticket are non-null for this overload too.
            DocumentNumber = documentNumber;
            ImportType = importType;
        }
    }
}

/*
 * Describes one VAT entry by code and value, with its accounting account and server mappings.
 * Unlike most models here, ServerID is a non-nullable long, so it holds 0 when unset.
 */
using System;

namespace Common.Model
{
    public class VatModel
    {
        public long AccountingAccountId { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public long ID { get; set; }

        public long ServerID { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }

        public double ValueAccount { get; set; }

        public string VatCode { get; set; }

        public double VatValue { get; set; }
    }
}

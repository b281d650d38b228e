/*
 * One till category with its name, colour, display order and optional image bytes. It is tied to a
 * VAT rate by VatId and also keeps copies of that rate's code and value. UpdateDate is nullable
 * here, unlike most models.
 */
using System;

namespace Common.Model
{
    public class CashCategoryModel
    {
        public long ID { get; set; }

        public long? ServerID { get; set; }

        public string Name { get; set; }

        public string Color { get; set; }

        public long VatId { get; set; }

        public string VatCode { get; set; }

        public double VatValue { get; set; }

        public int CashOrder { get; set; }

        public byte[] Image { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public DateTime? UpdateDate { get; set; }
    }
}

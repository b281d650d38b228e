/*
 * Holds one line of a variant with its own VariantCode and description, linked to its
 * ItemVariantModel through ItemVariantID and carrying audit fields.
 */
using System;

namespace Common.Model
{
    public class ItemVariantLineModel
    {
        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string Description { get; set; }

        public long ID { get; set; }

        public long ItemVariantID { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }

        public string VariantCode { get; set; }
    }
}

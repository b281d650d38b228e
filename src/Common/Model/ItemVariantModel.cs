/*
 * Holds a variant header with a code, a description and its ItemVariantLineModel lines, which are
 * null until assigned, and each line points back through ItemVariantID.
 */
using System;

namespace Common.Model
{
    public class ItemVariantModel
    {
        public string Code { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string Description { get; set; }

        public long ID { get; set; }

        public ItemVariantLineModel[] ItemVariantLines { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

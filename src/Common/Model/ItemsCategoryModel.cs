/*
 * Holds one item category with display, printing and import fields, and its SubCategories are a
 * tree of the same type.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class ItemsCategoryModel
    {
        public bool _IsImport { get; set; }

        public bool? AllowHalf { get; set; }

        public string Category { get; set; }

        public CategoryType CategoryType { get; set; }

        public string Color { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string Description { get; set; }

        public long? FormatGroupId { get; set; }

        public long ID { get; set; }

        public byte[] Image { get; set; }

        public string ImportAlias { get; set; }

        public string ImportAliasMainCat { get; set; }

        /// <summary>
        /// IsSubCategory, MainCategory and SubCategories describe the same tree from three sides,
        /// and nothing here keeps them consistent, so changing one means updating the others.
        /// </summary>
        public bool IsSubCategory { get; set; }

        public long? MainCategory { get; set; }

        public long PrinterId { get; set; }

        public long ServerID { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public bool SkipKitchenPrint { get; set; }

        public ItemsCategoryModel[] SubCategories { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

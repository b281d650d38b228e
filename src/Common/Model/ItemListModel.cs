/*
 * Holds an item list header with its lines and price group, and ItemCount is a separate int that
 * nothing here ties to the length of ItemListLine, which is null until assigned.
 */
using System;

namespace Common.Model
{
    public class ItemListModel
    {
        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string Description { get; set; }

        public long ID { get; set; }

        public int ItemCount { get; set; }

        public string ItemListCode { get; set; }

        public ItemListLineModel[] ItemListLine { get; set; }

        public PriceGroupsModel PriceGroups { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

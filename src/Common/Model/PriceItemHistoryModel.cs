/*
 * Holds one recorded price of an item in a price group, with ids and code strings for both, a
 * double Price, and who changed it and when.
 */
using System;

namespace Common.Model
{
    public class PriceItemHistoryModel
    {
        public string ChangedBy { get; set; }

        public DateTime DateChanged { get; set; }

        public string Description { get; set; }

        public long ID { get; set; }

        public string ItemCode { get; set; }

        public long ItemId { get; set; }

        public double Price { get; set; }

        public string PriceGroup { get; set; }

        public long PriceGroupId { get; set; }
    }
}

using System;

namespace Common.Model
{
    /// <summary>
    /// Sold-out report of one item: the reported quantity, what is left after the order lines sold since the report, and the open lines beyond it.
    /// </summary>
    public class RestaurantSoldOutItemModel
    {
        public long ID { get; set; }

        public long ItemId { get; set; }

        public string ItemDescription { get; set; }

        public double? Quantity { get; set; }

        public double Remaining { get; set; }

        public bool IsSoldOut { get; set; }

        public long[] OverLineIds { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

using System;

namespace Common.Model
{
    /// <summary>
    /// Fields shared by every line kind of a sell promo: the item with its price, costs and stock, and the state of the promo the line belongs to.
    /// </summary>
    public class SellPromoChild
    {
        public long ID { get; set; }

        public long SellPromoID { get; set; }

        public string PromoCode { get; set; }

        public long ItemId { get; set; }

        public string ItemCode { get; set; }

        public string ItemDescription { get; set; }

        public double ItemPrice { get; set; }

        public double VatValue { get; set; }

        public double AvgCost { get; set; }

        public double? ListCost { get; set; }

        public double LastCost { get; set; }

        public double? Quantity { get; set; }

        public bool Active { get; set; }

        public bool Confirmed { get; set; }

        public bool Expired { get; set; }

        public bool OnlyFidelity { get; set; }

        public DateTime? FromDatetime { get; set; }

        public DateTime? ToDatetime { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

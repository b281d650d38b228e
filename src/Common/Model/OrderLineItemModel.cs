/*
 * Holds one order line tied to its order by OrderID and to the item by ItemID, with quantity,
 * packages, unit and total costs with and without VAT, and promo data.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class OrderLineItemModel
    {
        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        /// <summary>
        /// CxS and SxP are int here but decimal in ItemModel, so copying them from an item needs an
        /// explicit cast that drops any fraction, while PxC stays decimal.
        /// </summary>
        public int CxS { get; set; }

        public double? DefaultPrice { get; set; }

        public double? DefaultStock { get; set; }

        public string Department { get; set; }

        public string Description { get; set; }

        public long ID { get; set; }

        public bool InPromo { get; set; }

        public long ItemID { get; set; }

        public long OrderID { get; set; }

        public int Packages { get; set; }

        public decimal PxC { get; set; }

        public double Quantity { get; set; }

        public bool? SellPromo { get; set; }

        public double? SellPromoPrice { get; set; }

        public string SuppRef { get; set; }

        public long SuppRefID { get; set; }

        public int SxP { get; set; }

        public double TotalCostNoVat { get; set; }

        public double TotalCostVat { get; set; }

        public UMs UM { get; set; }

        public double UnitCost { get; set; }

        public double UnitCostPromo { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }

        public double Vat { get; set; }
    }
}

/*
 * Describes one ingredient with an add price, a remove discount, an optional link to an item with
 * a quantity and material type, and its mapping to servers, plus audit fields.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class RestaurantIngredientModel
    {
        public long ID { get; set; }

        public long? ServerID { get; set; }

        public string Code { get; set; }

        public long? NumerationID { get; set; }

        public string Ingredient { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// AddPrice and RemoveDiscount are non-nullable doubles, so an ingredient without them
        /// holds 0.
        /// </summary>
        public double AddPrice { get; set; }

        public double RemoveDiscount { get; set; }

        /// <summary>
        /// ItemId, Quantity and MaterialType are nullable, so an ingredient need not point at an
        /// item. ItemCode and ItemDescription are separate strings beside ItemId.
        /// </summary>
        public long? ItemId { get; set; }

        public string ItemCode { get; set; }

        public string ItemDescription { get; set; }

        public double? Quantity { get; set; }

        public MaterialType? MaterialType { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

/*
 * One ingredient change on a document line, tied to it by DocumentLineId. It holds the action, the
 * ingredient's ID, code and description, a decimal quantity and a price delta.
 */
using Common.Enum;

namespace Common.Model
{
    public class DocumentLineIngredientModel
    {
        public RestaurantIngredientAction Action { get; set; }

        public long DocumentLineId { get; set; }

        public long ID { get; set; }

        public string IngredientCode { get; set; }

        public string IngredientDescription { get; set; }

        public long IngredientId { get; set; }

        public decimal PriceDelta { get; set; }

        public decimal Quantity { get; set; }
    }
}

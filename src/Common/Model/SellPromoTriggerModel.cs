/*
 * Extends SellPromoChild with a trigger quantity and value, an optional discount price, and an
 * optional trigger item or group, each given by both id and code.
 */
namespace Common.Model
{
    public class SellPromoTriggerModel : SellPromoChild
    {
        public double TriggerQuantity { get; set; }

        public double TriggerValue { get; set; }

        public double? DiscountPrice { get; set; }

        public long? TriggerItemId { get; set; }

        public string TriggerItemCode { get; set; }

        public long? TriggerGroupId { get; set; }

        public string TriggerGroupCode { get; set; }

        public string TriggerDescription { get; set; }
    }
}

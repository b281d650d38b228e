/*
 * Asks to build a named item list from a ViewItemFilter, with an optional PriceGroupID and a User
 * string.
 */
namespace Common.Service.ServiceModel.ItemLists.Request
{
    public class GenerateListFromFilterRequest
    {
        public Common.Model.Filter.ViewItemFilter Filter { get; set; }

        public string Name { get; set; }

        public long? PriceGroupID { get; set; }

        public string User { get; set; }
    }
}

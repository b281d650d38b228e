/*
 * Asks for items whose price changed between FromDate and ToDate in one price group, with
 * department ids in ExcludedDep and the OnlyStocked and Weighted filters.
 */
using System;

namespace Common.Service.ServiceModel.ItemLists.Request
{
    public class GetItemListPriceChangedRequest
    {
        public long[] ExcludedDep { get; set; }

        public DateTime FromDate { get; set; }

        public bool OnlyStocked { get; set; }

        public long PriceGroupId { get; set; }

        public DateTime ToDate { get; set; }

        public bool? Weighted { get; set; }
    }
}

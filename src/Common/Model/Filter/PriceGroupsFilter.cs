/*
 * Price group search by name text and a list of ServerSlave IDs.
 */
using System.Collections.Generic;

namespace Common.Model.Filter
{
    public class PriceGroupsFilter : GenericFilter
    {
        public string PriceGroup { get; set; }

        public List<long> ServerSlaveIDs { get; set; }
    }
}

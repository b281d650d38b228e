/*
 * Group search by type, name, code and send state; GroupsType is non-nullable, so it is never
 * unset.
 */
using Common.Enum;

namespace Common.Model.Filter
{
    public class GroupsFilter : GenericFilter
    {
        public GroupsType GroupsType { get; set; }

        public string GroupName { get; set; }

        public string GroupCode { get; set; }

        public bool? ToSend { get; set; }

        public bool WithLine { get; set; }
    }
}

/*
 * Department search criteria by name text or ID, plus optional ticket and ticket-discount
 * enablement states.
 */
namespace Common.Model.Filter
{
    public class DepartmentFilter : GenericFilter
    {
        public string Department { get; set; }

        public long? DepartmentId { get; set; }

        public bool? EnabledTicket { get; set; }

        public bool? EnabledTicketDiscount { get; set; }
    }
}

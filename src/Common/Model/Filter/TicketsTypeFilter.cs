/*
 * Ticket type search criteria holding a single code text.
 */
namespace Common.Model.Filter
{
    public class TicketsTypeFilter : GenericFilter
    {
        public string Code { get; set; }
    }
}

/*
 * ServerSlave search criteria holding a single name text.
 */
namespace Common.Model.Filter
{
    public class ServerSlaveFilter : GenericFilter
    {
        public string Name { get; set; }
    }
}

/*
 * Holds an address with a Location label, owned by a customer through CustID or a supplier through
 * SuppID, both nullable, and nothing here requires exactly one.
 */
namespace Common.Model
{
    public class OtherLocationModel
    {
        public long ID { get; set; }

        public string Location { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public string PostalCode { get; set; }

        public string Province { get; set; }

        public long? CustID { get; set; }

        public long? SuppID { get; set; }
    }
}

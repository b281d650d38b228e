/*
 * Customer search criteria by name text, address fields and an optional juridical entity; every
 * member can stay null, leaving it unset.
 */
using Common.Enum;

namespace Common.Model.Filter
{
    public class CustomersFilter : GenericFilter
    {
        public string Customer { get; set; }

        public string City { get; set; }

        public string Province { get; set; }

        public string Country { get; set; }

        public string PostalCode { get; set; }

        public JuridicalEntity? JuridicalEntity { get; set; }
    }
}

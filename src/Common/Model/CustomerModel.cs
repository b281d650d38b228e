/*
 * Holds a customer's master data: contact and bank details, tax identifiers, a price group, other
 * locations, points and personal data, plus an account ID and its value. Several optional fields
 * are nullable enums, so not set stays distinct from the enum's first member. The nested
 * PriceGroup and the arrays have no initializer and stay null until filled.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class CustomerModel
    {
        public long ID { get; set; }

        public long? ServerID { get; set; }

        public string Customer { get; set; }

        public string Address { get; set; }

        public string Bank { get; set; }

        public string Cell { get; set; }

        public string Province { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public string Email { get; set; }

        public string Fax { get; set; }

        public string IBAN { get; set; }

        public long AccountId { get; set; }

        public double ValueAccount { get; set; }

        public string Tel { get; set; }

        public string WebSite { get; set; }

        public string FiscalCode { get; set; }

        public string PostalCode { get; set; }

        public PriceGroupsModel PriceGroup { get; set; }

        public string VatNumber { get; set; }

        public string CodeSdi { get; set; }

        public string Pec { get; set; }

        /// <summary>
        /// Null means no value was recorded, which no enum member can express.
        /// </summary>
        public JuridicalEntity? JuridicalEntity { get; set; }

        public long? DefaultPayment { get; set; }

        public OtherLocationModel[] OtherLocations { get; set; }

        public string CodeToShow { get; set; }

        public BarcodeType? CodeType { get; set; }

        public string ExternalID { get; set; }

        public double Points { get; set; }

        public DateTime? BirthDate { get; set; }

        public Genders? Gender { get; set; }

        public bool PriceAtCost { get; set; }

        /// <summary>
        /// Paired with OperationCode below, which only applies to imported customers.
        /// </summary>
        public bool _IsImport { get; set; }

        /// <summary>
        /// On an imported customer, the DocumentStatus value that says whether to delete it or to add/update it.
        /// </summary>
        public int OperationCode { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

/*
 * Customer master row with contact, address, tax and bank fields, a price group, fidelity Points
 * and audit data. CreationDate, BirthDate and UpdateDate are long values rather than DateTime, and
 * the key is set by the application because the database generates none.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class Customers
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public string Cell { get; set; }

        public string Email { get; set; }

        public string Address { get; set; }

        public string AddressNo { get; set; }

        public string Customer { get; set; }

        public string Fax { get; set; }

        public string Country { get; set; }

        public string City { get; set; }

        public string Bank { get; set; }

        public string CreatedBy { get; set; }

        public long CreationDate { get; set; }

        public string FiscalCode { get; set; }

        public string IBAN { get; set; }

        public string PostalCode { get; set; }

        public string Province { get; set; }

        public string SdiCode { get; set; }

        public string Tel { get; set; }

        public string VatNumber { get; set; }

        public string WebSite { get; set; }

        /// <summary>
        /// PriceGroup, BirthDate, Genders and CodeType are nullable, so a customer can lack them,
        /// unlike the required long fields and the double Points.
        /// </summary>
        public long? PriceGroup { get; set; }

        public long? BirthDate { get; set; }

        public int? Genders { get; set; }

        public string CodeToShow { get; set; }

        public int? CodeType { get; set; }

        public string ExternalID { get; set; }

        public long UpdateDate { get; set; }

        public string UpdateBy { get; set; }

        public double Points { get; set; }
    }
}

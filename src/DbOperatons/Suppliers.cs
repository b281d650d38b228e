/*
 * Maps the Suppliers table: one supplier with contact, bank, tax and delivery data and audit
 * fields. It also links to an accounting sub-account, an optional supplier it rebills for, its
 * server-slave mappings and its other locations. The constructor leaves both collections empty but
 * never null, so code can add to them at once. Audit dates are longs, not DateTime.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("Suppliers")]
    public partial class Suppliers
    {
        public Suppliers()
        {
            SuppliersServerMap = new HashSet<SuppliersServerMap>();
            OtherLocations = new HashSet<OtherLocations>();
        }

        /// <summary>
        /// The database assigns ID on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public double? AdditionalCostMaxPerc { get; set; }
        public string Address { get; set; }
        public string Bank { get; set; }
        public string Cell { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string CreatedBy { get; set; }
        public long CreatedDate { get; set; }
        public long? DefaultPayment { get; set; }
        public int? DeliveryDays { get; set; }
        public string Email { get; set; }
        public string Fax { get; set; }
        public string IBAN { get; set; }
        public bool? ImportAsPackingSlip { get; set; }
        public string ImportsAlias { get; set; }
        public long? Lead_Time { get; set; }
        public string NO_Rebilling { get; set; }
        public string PostalCode { get; set; }
        public string Province { get; set; }
        public bool Rebilling { get; set; }
        /// <summary>
        /// RebillingFor is a nullable key to another Suppliers row, reached through Suppliers2.
        /// Null means the link is absent.
        /// </summary>
        public long? RebillingFor { get; set; }
        public string Referent { get; set; }
        public int? SafetyDays { get; set; }
        public long ServerID { get; set; }
        public string Society { get; set; }
        /// <summary>
        /// SubAccountingAccount is non-nullable, so every supplier needs an AccountingAccounts key.
        /// </summary>
        public long SubAccountingAccount { get; set; }
        public string Tel { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
        public string VAT_Number { get; set; }
        public string WebSite { get; set; }

        [ForeignKey("SubAccountingAccount")]
        public virtual AccountingAccounts AccountingAccounts { get; set; }
        [ForeignKey("RebillingFor")]
        public virtual Suppliers Suppliers2 { get; set; }
        [InverseProperty("Suppliers")]
        public virtual ICollection<SuppliersServerMap> SuppliersServerMap { get; set; }
        [InverseProperty("Suppliers")]
        public virtual ICollection<OtherLocations> OtherLocations { get; set; }
    }
}

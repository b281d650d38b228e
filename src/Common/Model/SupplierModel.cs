/*
 * Holds one supplier's master data: contact and bank details, lead and delivery times, a rebilling
 * link, an accounting account and default payment, other locations and server mappings, plus audit
 * fields.
 */
using System;

namespace Common.Model
{
    public class SupplierModel
    {
        public long ID { get; set; }

        public long? ServerID { get; set; }

        public string Society { get; set; }

        public string Address { get; set; }

        public string Bank { get; set; }

        public string Cell { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public string Province { get; set; }

        public string Email { get; set; }

        public string Fax { get; set; }

        public string IBAN { get; set; }

        /// <summary>
        /// LeadTime is a TimeSpan while DeliveryDays and SafetyDays are nullable ints. The two
        /// kinds of time are stored separately and are not reconciled here.
        /// </summary>
        public TimeSpan LeadTime { get; set; }

        public string PostalCode { get; set; }

        /// <summary>
        /// Rebilling is a flag beside a nullable RebillingForId and a RebillingNo string; nothing
        /// here requires the id when the flag is set.
        /// </summary>
        public bool Rebilling { get; set; }

        public long? RebillingForId { get; set; }

        public string RebillingNo { get; set; }

        public string Referent { get; set; }

        public long? AccountId { get; set; }

        public string Tel { get; set; }

        public string VatNumber { get; set; }

        public string WebSite { get; set; }

        public double ValueAccount { get; set; }

        public string ImportAlias { get; set; }

        public long? DefaultPayment { get; set; }

        public double? AdditionaCostMaxPerc { get; set; }

        public bool ImportAsPackingSlip { get; set; }

        public int? DeliveryDays { get; set; }

        public int? SafetyDays { get; set; }

        /// <summary>
        /// OtherLocations and ServerMaps are arrays that may be null when not filled.
        /// </summary>
        public OtherLocationModel[] OtherLocations { get; set; }

        public bool _IsImport { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

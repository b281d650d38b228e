/*
 * Maps an extra address that can belong to a customer, a supplier or both, each through a nullable
 * key.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("OtherLocations")]
    public partial class OtherLocations
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// Because CustID and SuppID are both optional, a row can also have neither set; nothing
        /// here requires one of them.
        /// </summary>
        public long? CustID { get; set; }
        public string Location { get; set; }
        public string PostalCode { get; set; }
        public string Province { get; set; }
        public long? SuppID { get; set; }

        [ForeignKey("CustID")]
        public virtual Customers Customers { get; set; }
        [ForeignKey("SuppID")]
        public virtual Suppliers Suppliers { get; set; }
    }
}

/*
 * Links one customer to a ServerSlaveID; the database assigns ID, CustomersID is the required
 * foreign key, and rows are reached from the CustomersServerMap collection of Customers.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("CustomersServerMap")]
    public partial class CustomersServerMap
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long CustomersID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("CustomersID")]
        public virtual Customers Customers { get; set; }
    }
}

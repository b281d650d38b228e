/*
 * Links one payment method, through the required PaymentMethodsID, to a ServerSlaveID; the method
 * reaches these rows through its PaymentMethodsServerMap collection, and ServerSlaveID has no
 * navigation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("PaymentMethodsServerMap")]
    public partial class PaymentMethodsServerMap
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long PaymentMethodsID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("PaymentMethodsID")]
        public virtual PaymentMethods PaymentMethods { get; set; }
    }
}

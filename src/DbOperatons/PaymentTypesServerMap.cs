/*
 * Maps one PaymentTypesServerMap row, which pairs a PaymentTypes row with a ServerSlaveID value.
 * Its PaymentTypes navigation is the other end of the PaymentTypes.PaymentTypesServerMap
 * collection.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("PaymentTypesServerMap")]
    public partial class PaymentTypesServerMap
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long PaymentTypesID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("PaymentTypesID")]
        public virtual PaymentTypes PaymentTypes { get; set; }
    }
}

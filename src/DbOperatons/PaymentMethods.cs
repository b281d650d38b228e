/*
 * Maps a payment method with its name and FattElettPaymentType, owning server mapping rows that
 * InverseProperty pairs with PaymentMethodsServerMap.PaymentMethods.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("PaymentMethods")]
    public partial class PaymentMethods
    {
        /// <summary>
        /// The map collection starts empty so a new method can take mappings without null checks.
        /// </summary>
        public PaymentMethods()
        {
            PaymentMethodsServerMap = new HashSet<PaymentMethodsServerMap>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public int? FattElettPaymentType { get; set; }
        public string PaymentMethod { get; set; }
        public long ServerID { get; set; }
        public long? UpdateDate { get; set; }

        [InverseProperty("PaymentMethods")]
        public virtual ICollection<PaymentMethodsServerMap> PaymentMethodsServerMap { get; set; }
    }
}

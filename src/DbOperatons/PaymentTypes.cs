/*
 * Maps a PaymentTypes row to an entity that has one required PaymentMethods link and owns the
 * PaymentTypesServerMap rows that point back at it. The constructor creates that collection empty,
 * so map rows can be added to a new instance before it is saved.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("PaymentTypes")]
    public partial class PaymentTypes
    {
        public PaymentTypes()
        {
            PaymentTypesServerMap = new HashSet<PaymentTypesServerMap>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public bool? AutoClosed { get; set; }
        public long BeforeFirstRate { get; set; }
        public long BetweenRate { get; set; }
        public bool EndMonth { get; set; }
        public int NumberRates { get; set; }
        public long PaymentMethods { get; set; }
        public string PaymentType { get; set; }
        public long ServerID { get; set; }
        public long? UpdateDate { get; set; }

        /// <summary>
        /// The navigation is named PaymentMethods1 because the scalar foreign key already uses the
        /// name PaymentMethods, and a class cannot hold two members with the same name.
        /// </summary>
        [ForeignKey("PaymentMethods")]
        public virtual PaymentMethods PaymentMethods1 { get; set; }
        [InverseProperty("PaymentTypes")]
        public virtual ICollection<PaymentTypesServerMap> PaymentTypesServerMap { get; set; }
    }
}

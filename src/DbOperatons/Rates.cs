/*
 * Maps one Rates row. Each row is tied to a required document and a required PaymentMethods row,
 * and carries NRate, TotalRates, RateValue and RateRemains along with the Cancel and Closed flags.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("Rates")]
    public partial class Rates
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public bool Cancel { get; set; }
        public bool Closed { get; set; }
        public int CycleType { get; set; }
        public long DocumentId { get; set; }
        public int NRate { get; set; }
        public long PaymentMethods { get; set; }
        public long RateExp { get; set; }
        public double RateRemains { get; set; }
        public double RateValue { get; set; }
        public long ServerID { get; set; }
        public int TotalRates { get; set; }
        public long? UpdateDate { get; set; }

        [ForeignKey("DocumentId")]
        public virtual Documents Documents { get; set; }
        /// <summary>
        /// PaymentMethods is the scalar key, so the navigation takes the name PaymentMethods1 to
        /// avoid a clash between member names.
        /// </summary>
        [ForeignKey("PaymentMethods")]
        public virtual PaymentMethods PaymentMethods1 { get; set; }
    }
}

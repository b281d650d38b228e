/*
 * Maps one coupon: code, value, optional minimum total and validity bounds, the TicketProducer and
 * TicketConsumer strings, the consumed value and the Consumed and Expired flags.
 */
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    public partial class Coupons
    {
        [Key]
        public long ID { get; set; }
        public long? ServerID { get; set; }
        public string Code { get; set; }
        public double Value { get; set; }
        /// <summary>
        /// These fields are nullable, so null is a separate state from false or zero.
        /// </summary>
        public double? MinTotal { get; set; }
        public long? ValidFrom { get; set; }
        public long? ValidTo { get; set; }
        public string TicketProducer { get; set; }
        public string TicketConsumer { get; set; }
        public double? ValueConsumed { get; set; }
        public bool? Consumed { get; set; }
        public bool? Expired { get; set; }
        public long CreationDate { get; set; }
        public long UpdateDate { get; set; }
    }
}

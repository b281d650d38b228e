/*
 * A coupon's code, value, minimum total and nullable validity bounds. It also records its use:
 * TicketProducer and TicketConsumed as text, ValueConsumed, and the Consumed and Expired flags.
 */
using System;

namespace Common.Model
{
    public class CouponModel
    {
        public long ID { get; set; }

        public long? ServerID { get; set; }

        public string Code { get; set; }

        public double Value { get; set; }

        public double MinTotal { get; set; }

        public DateTime? ValidityFrom { get; set; }

        public DateTime? ValidityTo { get; set; }

        public string TicketProducer { get; set; }

        public string TicketConsumed { get; set; }

        public double ValueConsumed { get; set; }

        public bool Consumed { get; set; }

        public bool Expired { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

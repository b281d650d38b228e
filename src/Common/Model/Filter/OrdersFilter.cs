/*
 * Order search criteria: order code, supplier ID, from/to pairs for order, sent, received and
 * DateRecivedExp dates, and optional sent, to-send and error states.
 */
using System;

namespace Common.Model.Filter
{
    public class OrdersFilter : GenericFilter
    {
        public DateTime? DateOrderFrom { get; set; }

        public DateTime? DateOrderTo { get; set; }

        public DateTime? DateRecivedExpFrom { get; set; }

        public DateTime? DateRecivedExpTo { get; set; }

        public DateTime? DateRecivedFrom { get; set; }

        public DateTime? DateRecivedTo { get; set; }

        public DateTime? DateSentFrom { get; set; }

        public DateTime? DateSentTo { get; set; }

        public bool? InError { get; set; }

        public string OrderCode { get; set; }

        public bool? Sent { get; set; }

        public long? Supplier { get; set; }

        public bool? ToSend { get; set; }

        /// <summary>
        /// A plain bool that defaults to false, unlike the nullable state flags above.
        /// </summary>
        public bool WithLine { get; set; }
    }
}

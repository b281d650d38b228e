/*
 * Coupon search criteria: code text, from/to bounds on validity, creation and update dates, and
 * optional consumed and expired states.
 */
using System;

namespace Common.Model.Filter
{
    public class CouponsFilter : GenericFilter
    {
        public string Code { get; set; }

        public DateTime? ValidFrom { get; set; }

        public DateTime? ValidTo { get; set; }

        public DateTime? CreationDateFrom { get; set; }

        public DateTime? CreationDateTo { get; set; }

        public DateTime? UpdateDateFrom { get; set; }

        public DateTime? UpdateDateTo { get; set; }

        public bool? Consumed { get; set; }

        public bool? Expired { get; set; }
    }
}

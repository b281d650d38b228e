/*
 * Gift card search criteria: card code and info text, from/to bounds on validity, creation and
 * update dates, and optional closed and expired states.
 */
using System;

namespace Common.Model.Filter
{
    public class GiftCardsFilter : GenericFilter
    {
        public string CardCode { get; set; }

        public string Info { get; set; }

        public DateTime? ValidityFrom { get; set; }

        public DateTime? ValidityTo { get; set; }

        public DateTime? CreationDateFrom { get; set; }

        public DateTime? CreationDateTo { get; set; }

        public DateTime? UpdateDateFrom { get; set; }

        public DateTime? UpdateDateTo { get; set; }

        public bool? Closed { get; set; }

        public bool? Expired { get; set; }
    }
}

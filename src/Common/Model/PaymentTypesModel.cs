/*
 * Holds a payment type linked to its method by PaymentMethodsId and name, with RateTotal, the
 * TimeSpan intervals BeforeFirstRate and BetweenRate, and EndMonth and AutoClosed flags, and no
 * code here derives due dates from them.
 */
using System;

namespace Common.Model
{
    public class PaymentTypesModel
    {
        public bool AutoClosed { get; set; }

        public TimeSpan BeforeFirstRate { get; set; }

        public TimeSpan BetweenRate { get; set; }

        public bool EndMonth { get; set; }

        public long ID { get; set; }

        public string PaymentMethods { get; set; }

        public long PaymentMethodsId { get; set; }

        public string PaymentType { get; set; }

        public int RateTotal { get; set; }

        public long ServerID { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public DateTime? UpdateDate { get; set; }
    }
}

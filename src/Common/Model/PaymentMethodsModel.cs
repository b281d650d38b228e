/*
 * Holds a payment method name with its FattElettPaymentType, a ServerID with server maps, and an
 * optional UpdateDate.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class PaymentMethodsModel
    {
        public FattElettPaymentType FattElettPaymentType { get; set; }

        public long ID { get; set; }

        public string PaymentMethods { get; set; }

        public long ServerID { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public DateTime? UpdateDate { get; set; }
    }
}

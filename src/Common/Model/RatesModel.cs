/*
 * Holds one rate row tied to a document as a plain bag of settable properties with no logic. The
 * document's id, code, date and totals sit next to the rate's number, expiry, value and remaining
 * amount, and every property starts at its type's default until set.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class RatesModel
    {
        public bool Closed { get; set; }

        public string Customer { get; set; }

        /// <summary>
        /// CustomerId and SupplierId are both nullable, so a row can carry a customer, a supplier
        /// or neither. The name strings beside them are separate and are not kept in step by this
        /// class.
        /// </summary>
        public long? CustomerId { get; set; }

        public CycleType CycleType { get; set; }

        public string DocumentCode { get; set; }

        public DateTime DocumentDate { get; set; }

        public long DocumentId { get; set; }

        public double DocumentTotal { get; set; }

        public double DocumentTotalToPay { get; set; }

        public long ID { get; set; }

        /// <summary>
        /// NRate is an int position alongside TotalRates; nothing here checks that it lies between
        /// 1 and TotalRates.
        /// </summary>
        public int NRate { get; set; }

        public string OtherLocation { get; set; }

        public string PaymentMethods { get; set; }

        public long PaymentMethodsId { get; set; }

        public DateTime RateExp { get; set; }

        public double RateRemains { get; set; }

        public double RateValue { get; set; }

        public long ServerID { get; set; }

        public string Supplier { get; set; }

        public long? SupplierId { get; set; }

        public int TotalRates { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

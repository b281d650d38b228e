/*
 * Holds a payment with its customer or supplier, method, double Total and PaymentLines, which is a
 * List rather than an array, and Total is stored, not summed from the lines.
 */
using System;
using System.Collections.Generic;
using Common.Enum;

namespace Common.Model
{
    public class PaymentsModel
    {
        public bool Closed { get; set; }

        public bool Confirmed { get; set; }

        public string Customer { get; set; }

        public long? CustomerId { get; set; }

        public CycleType CycleType { get; set; }

        public long ID { get; set; }

        public string Info { get; set; }

        public string PaymentCode { get; set; }

        public DateTime PaymentDate { get; set; }

        public List<PaymentLineModel> PaymentLines { get; set; }

        public string PaymentMethod { get; set; }

        public long PaymentMethodId { get; set; }

        public string Supplier { get; set; }

        public long? SupplierId { get; set; }

        public double Total { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }

        /// <summary>
        /// Leaves CycleType at the enum's zero value and PaymentLines null.
        /// </summary>
        public PaymentsModel()
        {
        }

        /// <summary>
        /// Sets only CycleType, and PaymentLines stays null until assigned.
        /// </summary>
        public PaymentsModel(CycleType cycleType)
        {
            CycleType = cycleType;
        }
    }
}

/*
 * Sales report criteria built from whole model objects, a date range and an hour-of-day range,
 * with no GenericFilter base. Value-typed members always carry a value: DateStart and DateEnd
 * default to DateTime.MinValue, and HourStart and HourEnd default to zero.
 */
using System;
using Common.Enum;
using Common.Model;

namespace Common.Model.Filter
{
    public class SoldReportFilter
    {
        public CashBarrierModel Barrier { get; set; }

        public BestSeller BestSellerType { get; set; }

        public ItemsCategoryModel Category { get; set; }

        public DateTime DateEnd { get; set; }

        public DateTime DateStart { get; set; }

        public DepartmentModel Department { get; set; }

        public DevicesConfigModel Device { get; set; }

        public TimeSpan HourEnd { get; set; }

        public TimeSpan HourStart { get; set; }

        public bool IsAnyVariant { get; set; }

        public ItemsCategoryModel ItemCategory { get; set; }

        public ItemModel Items { get; set; }

        public ItemModel ItemVariant { get; set; }

        public OrderType OrderType { get; set; }

        public PaymentMethodsModel PaymentMethod { get; set; }

        public int PercentageOperator { get; set; }

        public double PercFilter { get; set; }

        public SupplierModel Supplier { get; set; }

        /// <summary>
        /// A plain bool that defaults to false, kept separate from the Barrier reference, which is
        /// null until assigned.
        /// </summary>
        public bool WithoutBarrier { get; set; }
    }
}

/*
 * Plain row shapes for statistic result sets, one class per set: item totals, item totals per
 * supplier or per department, department totals, cash totals split by payment type, totals per VAT
 * rate, and mobile department sales. The classes hold only get-set properties. They share no state
 * and have no methods, so whatever fills them decides every value. Nearly every amount is a
 * nullable double, so a row can carry null where no figure exists. Readers must handle null apart
 * from zero before adding rows together.
 */
namespace DbManager.DbOperatons
{
    /// <summary>
    /// Row of DatabaseEntities.StatisticItems.
    /// </summary>
    public class StatisticItems_Result
    {
        public long? ItemId { get; set; }
        public string ItemCode { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// UM is a non-nullable int, unlike the totals, so a row always carries a value here and it
        /// reads 0 when nothing sets it.
        /// </summary>
        public int UM { get; set; }
        public double? Quantity { get; set; }
        public double? TotalSell { get; set; }
        public double? TotalSellNoVat { get; set; }
        public double? TotalCost { get; set; }
        public double? TotalDiscount { get; set; }
    }

    /// <summary>
    /// Row of DatabaseEntities.StatisticSuppliersExtended.
    /// </summary>
    public class StatisticSuppliersExtended_Result
    {
        public long SupplierID { get; set; }
        public string Society { get; set; }
        /// <summary>
        /// SupplierID cannot be null while ItemID can, so a row always names a supplier but may
        /// have no item.
        /// </summary>
        public long? ItemID { get; set; }
        public string ItemCode { get; set; }
        public string Description { get; set; }
        public int UM { get; set; }
        public double? Quantity { get; set; }
        public double? TotalSell { get; set; }
        public double? TotalSellNoVat { get; set; }
        public double? TotalCost { get; set; }
        public double? TotalDiscount { get; set; }
    }

    /// <summary>
    /// Row of DatabaseEntities.StatisticDepartmentsExtended.
    /// </summary>
    public class StatisticDepartmentsExtended_Result
    {
        public long DepartmentID { get; set; }
        public string Department { get; set; }
        public long? ItemID { get; set; }
        public string ItemCode { get; set; }
        public string Description { get; set; }
        public int UM { get; set; }
        /// <summary>
        /// CounterQ appears only in the per-department item rows. It is a nullable int, separate
        /// from the double Quantity beside it.
        /// </summary>
        public int? CounterQ { get; set; }
        public double? Quantity { get; set; }
        public double? TotalSell { get; set; }
        public double? TotalSellNoVat { get; set; }
        public double? TotalCost { get; set; }
        public double? TotalDiscount { get; set; }
    }

    /// <summary>
    /// Row of DatabaseEntities.StatisticDepartments.
    /// </summary>
    public class StatisticDepartments_Result
    {
        public long DepartmentID { get; set; }
        public string Department { get; set; }
        public double? TotalSell { get; set; }
        public double? TotalSellNoVat { get; set; }
        public double? TotalCost { get; set; }
        public double? TotalDiscount { get; set; }
    }

    /// <summary>
    /// Row of DatabaseEntities.StatisticCash.
    /// </summary>
    public class StatisticCash_Result
    {
        public long CashID { get; set; }
        public string CashName { get; set; }
        /// <summary>
        /// The five payment fields split the cash totals by payment type. Nothing in the class ties
        /// their sum to TotalSell, so any check of that lies with the code that reads the row.
        /// </summary>
        public double? PaymentCash { get; set; }
        public double? PaymentPos { get; set; }
        public double? PaymentTicket { get; set; }
        public double? PaymentFidelity { get; set; }
        public double? PaymentBankCheck { get; set; }
        public double? Credits { get; set; }
        public double? TotalTicketInvoice { get; set; }
        public double? TotalSell { get; set; }
        public double? TotalSellNoVat { get; set; }
        public double? TotalCost { get; set; }
        public double? TotalDiscount { get; set; }
    }

    /// <summary>
    /// Row of DatabaseEntities.StatisticVat.
    /// </summary>
    public class StatisticVat_Result
    {
        public long VatID { get; set; }
        public string VatCode { get; set; }
        /// <summary>
        /// VatValue is nullable here, although VAT.VatValue on the entity is a non-nullable double.
        /// </summary>
        public double? VatValue { get; set; }
        public double? TotalSell { get; set; }
        public double? TotalSellNoVat { get; set; }
        public double? TotalCost { get; set; }
        public double? TotalDiscount { get; set; }
    }

    /// <summary>
    /// Row of DatabaseEntities.MobileStatisticSellCashDepartment: the sales of one department in one
    /// warehouse on one document date.
    /// </summary>
    public class MobileStatisticSellCashDepartment_Result
    {
        public long ID { get; set; }
        public string Department { get; set; }
        /// <summary>
        /// Tick holds the document date named in the summary, carried as a long rather than a
        /// DateTime.
        /// </summary>
        public long Tick { get; set; }
        public long? WarehouseId { get; set; }
        public string Warehouse { get; set; }
        public double? Total { get; set; }
    }
}

namespace StandardHelper.Models.Dto
{
    /// <summary>
    /// Today's takings of one warehouse with the state of its scales and cash registers.
    /// </summary>
    public class BaseWarehousesModels
    {
        public long WarehouseID { get; set; }

        public string Warehouse { get; set; }

        public double Total { get; set; }

        public double? PaymentCash { get; set; }

        public double? PaymentPos { get; set; }

        public double? PaymentTicket { get; set; }

        public double? PaymentCoupon { get; set; }

        public double? PaymentFidelity { get; set; }

        public double? PaymentBankCheck { get; set; }

        public int BalancesActive { get; set; }

        public int BalancesOnError { get; set; }

        public int CashesActive { get; set; }

        public int CashesOnError { get; set; }
    }
}

/*
 * Carries a summary as a double Total and an int TotalPayments.
 */
namespace Common.Service.ServiceModel.AccountingLeadgerEntry
{
    public class GetSummaryPaymentsLegerEntryResponse
    {
        public double Total { get; set; }

        public int TotalPayments { get; set; }
    }
}

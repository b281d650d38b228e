/*
 * Returns a double Total beside the int TotalAccountingLeadgerEntry for an accounting ledger
 * summary.
 */
namespace Common.Service.ServiceModel.AccountingLeadgerEntry
{
    public class GetSummaryAccountingLegerEntryResponse
    {
        public double Total { get; set; }

        public int TotalAccountingLeadgerEntry { get; set; }
    }
}

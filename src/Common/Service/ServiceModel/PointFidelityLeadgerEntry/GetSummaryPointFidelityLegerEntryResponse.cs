/*
 * Summarizes fidelity point ledger entries: double totals collected, consumed, expired and
 * adjusted up or down, plus an int entry count.
 */
namespace Common.Service.ServiceModel.PointFidelityLeadgerEntry
{
    public class GetSummaryPointFidelityLegerEntryResponse
    {
        public double TotalCollected { get; set; }

        public double TotalConsuming { get; set; }

        public double TotalExpired { get; set; }

        public double TotalNegativeAdjust { get; set; }

        public int TotalPointFidelityLeadgerEntry { get; set; }

        public double TotalPositiveAdjust { get; set; }
    }
}

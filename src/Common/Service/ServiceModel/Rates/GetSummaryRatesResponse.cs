/*
 * Summarizes rates: Total, TotalPaied and TotalToPay as doubles, and an int TotalRates.
 */
namespace Common.Service.ServiceModel.Rates
{
    public class GetSummaryRatesResponse
    {
        public double Total { get; set; }

        public double TotalPaied { get; set; }

        public int TotalRates { get; set; }

        public double TotalToPay { get; set; }
    }
}

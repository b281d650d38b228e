/*
 * Supplier packing slip summary: Total and TotalNoVat as doubles, and an int TotalRow.
 */
namespace Common.Service.ServiceModel.Documents
{
    public class GetSummarySuppPackingSlipResponse
    {
        public double Total { get; set; }

        public double TotalNoVat { get; set; }

        public int TotalRow { get; set; }
    }
}

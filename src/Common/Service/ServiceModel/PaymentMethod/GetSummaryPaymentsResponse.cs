/*
 * Payment summary: overall, open and closed totals plus a count. Its only constructor takes the
 * Result flag, so no parameterless construction exists.
 */
namespace Common.Service.ServiceModel.PaymentMethod
{
    public class GetSummaryPaymentsResponse
    {
        public double Total { get; set; }

        public double TotalClosedPayment { get; set; }

        public double TotalOpenPayment { get; set; }

        public int TotalPayments { get; set; }

        public GetSummaryPaymentsResponse(bool result)
        {
            Result = result;
        }

        public bool Result { get; set; }
    }
}

/*
 * Contract for rates: read by id or filter, with a count and a summary. PaymentRate records a
 * payment against a rate with an info text and payment date, and returns a BooleanResponse.
 */
using Common.Model;
using Common.Model.Filter;
using Common.Model.Internal;
using Common.Service.ServiceModel.Rates;
using System;

namespace DbManager.Interfaces
{
    public interface IDbRates : IDbInterface
    {
        int GetCount(RatesFilter filter);
        RatesModel GetRate(long id);
        RatesModel[] GetRates(RatesFilter filter);
        BooleanResponse PaymentRate(RatesModel ratesModel, string paymentInfo, DateTime datePayment);
        GetSummaryRatesResponse GetSummaryRates(RatesFilter filter);
    }
}

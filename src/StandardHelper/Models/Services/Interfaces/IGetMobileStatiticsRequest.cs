/*
 * Read-only view of a mobile statistics request: a FromDate–ToDate range, the statistic type and
 * the aggregation type.
 */
using System;
using Common.Enum;

namespace StandardHelper.Models.Services.Interfaces
{
    public interface IGetMobileStatiticsRequest
    {
        DateTime FromDate { get; }
        DateTime ToDate { get; }
        MobileStatisticType MobileStatisticType { get; }
        AggregationType AggregationType { get; }
    }
}

namespace Common.Enum
{
    /// <summary>
    /// Grouping of the advanced statistics.
    /// </summary>
    public enum AdvancedStatisticsGrouping
    {
        None = 0,
        Nothing = 0,
        Item = 1,
        Items = 1,
        Department = 2,
        Category = 3,
        VAT = 4,
        Vat = 4,
        VatPercentage = 4,
        Brand = 5,
        Customer = 6,
        Supplier = 7,
        Warehouse = 8,
        All = 9
    }

    /// <summary>
    /// Time grouping of the advanced statistics.
    /// </summary>
    public enum AdvancedStatisticsTemporaryGrouping
    {
        None = 0,
        Nothing = 0,
        Year = 1,
        Yearly = 1,
        Month = 2,
        Monthly = 2,
        Week = 3,
        Weekly = 3,
        Day = 4,
        Daily = 4,
        Hour = 5,
        Hourly = 5
    }

    /// <summary>
    /// Stock level filter of the advanced statistics.
    /// </summary>
    public enum AdvancedStatisticsLevelStock
    {
        None = 0,
        ANY = 0,
        All = 0,
        POSITIVE = 1,
        Positive = 1,
        GreaterThanZero = 1,
        NEGATIVE = 2,
        Negative = 2,
        MinorThanZero = 2,
        ZERO = 3,
        Zero = 3,
        EqualToZero = 3,
        POSITIVE_ZERO = 4,
        GreaterEqualZero = 4,
        GreaterOrEqualToZero = 4,
        NEGATIVE_ZERO = 5,
        LessEqualZero = 5,
        LessOrEqualToZero = 5
    }

    /// <summary>
    /// Cost used by the advanced statistics: average, list or last purchase cost.
    /// </summary>
    public enum AdvancedStatisticsCostType
    {
        Average = 0,
        AvgCost = 0,
        GovPurchase = 0,
        List = 1,
        ListCost = 1,
        GovList = 1,
        Last = 2,
        LastCost = 2,
        GovLast = 2
    }

    /// <summary>
    /// Kind of sales statistic.
    /// </summary>
    public enum StatisticType
    {
        Items = 0,
        Suppliers = 1,
        DepartmentsExtended = 2,
        DepartmentsCoDeca = 3,
        Cash = 4,
        Vat = 5
    }

    /// <summary>
    /// Time aggregation of the mobile statistics.
    /// </summary>
    public enum AggregationType
    {
        Day = 0,
        Month = 1,
        Year = 2
    }

    /// <summary>
    /// Kind of mobile statistic.
    /// </summary>
    public enum MobileStatisticType
    {
        Sell = 0,
        SellCashDepartment = 1
    }

    /// <summary>
    /// Ranking of the best sellers: none, by quantity or by takings.
    /// </summary>
    public enum BestSeller
    {
        NONE = 0,
        QTA = 1,
        INCASSATO = 2
    }

    /// <summary>
    /// Source of the rows of a report.
    /// </summary>
    public enum OrderType
    {
        DOCUMENTS = 0
    }

    /// <summary>
    /// Kind of scheduled execution.
    /// </summary>
    public enum ExecutionType
    {

    }

    /// <summary>
    /// Kind of report exported by a scheduled execution.
    /// </summary>
    public enum ExportReportType
    {

    }

    /// <summary>
    /// How a scheduled execution repeats.
    /// </summary>
    public enum RepeatType
    {

    }

    /// <summary>
    /// Day of the week of a scheduled execution.
    /// </summary>
    public enum SpecificWeekDay
    {

    }

    /// <summary>
    /// File format of an exported report.
    /// </summary>
    public enum ReportFormat
    {

    }

    /// <summary>
    /// Payment type of the electronic invoice.
    /// </summary>
    public enum FattElettPaymentType
    {

    }
}

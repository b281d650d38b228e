namespace StandardHelper.Models.Filter
{
    /// <summary>
    /// Which documents an advanced statistic reads: sales, purchases or stock movements.
    /// </summary>
    public enum AdvancedStatisticsType
    {
        Sell,
        Buy,
        Movements
    }
}

namespace Common.Model.Statistics
{
    /// <summary>
    /// One row of a sales statistic; Incidence is the row's share of the grand total of sales.
    /// </summary>
    public class StatisticsModel
    {
        public long ID { get; set; }

        public double TotalSell { get; set; }

        public double TotalSellNoVat { get; set; }

        public double TotalCost { get; set; }

        public double TotalDiscount { get; set; }

        public double Incidence { get; set; }
    }
}

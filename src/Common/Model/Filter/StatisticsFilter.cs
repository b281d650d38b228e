namespace Common.Model.Filter
{
    /// <summary>
    /// Limits a sales statistic to the listed items, departments, cash registers, VAT rates, warehouses or supplier.
    /// </summary>
    public class StatisticsFilter
    {
        public long[] Items { get; set; }

        public long[] Departments { get; set; }

        public long[] Cashes { get; set; }

        public long[] Vats { get; set; }

        public long[] Warehouses { get; set; }

        public long? SupplierId { get; set; }
    }
}

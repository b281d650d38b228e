using System;

namespace StandardHelper.Models.Services.Response
{
    /// <summary>
    /// One point of a mobile sales statistic: totals of a warehouse (and department) at the moment given by Tick.
    /// </summary>
    public class MobileStatiticsModels
    {
        public long Tick { get; set; }

        public long WarehouseID { get; set; }

        public string Warehouse { get; set; }

        public long DepartmentID { get; set; }

        public string Department { get; set; }

        public double Total { get; set; }

        public double TotalItems { get; set; }

        public int TotalTicket { get; set; }

        public double AverageTicket { get; set; }

        public DateTime DateTime
        {
            get { return new DateTime(Tick); }
        }
    }
}

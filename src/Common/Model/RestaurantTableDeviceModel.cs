/*
 * Registers one device bound to a table through a required TableId, with a show-prices flag and a
 * Pin string. _TableName and _HallName are text kept beside the ids.
 */
using System;

namespace Common.Model
{
    public class RestaurantTableDeviceModel
    {
        public long ID { get; set; }

        public string DeviceCode { get; set; }

        public string HardwareId { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// TableId is a non-nullable long, so an unset value is 0 rather than null.
        /// </summary>
        public long TableId { get; set; }

        public bool ShowPrices { get; set; }

        public string Pin { get; set; }

        public string _TableName { get; set; }

        public string _HallName { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

/*
 * Registers one totem device with an optional cash barrier link and a flag for paying at the till.
 * _CashBarrierName is text kept beside the id, and audit fields record changes.
 */
using System;

namespace Common.Model
{
    public class RestaurantTotemDeviceModel
    {
        public long ID { get; set; }

        public string DeviceCode { get; set; }

        public string HardwareId { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        public long? CashBarrierId { get; set; }

        public bool AllowPayAtTill { get; set; }

        public string _CashBarrierName { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

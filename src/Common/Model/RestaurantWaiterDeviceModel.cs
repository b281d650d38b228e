/*
 * Registers one waiter device with an optional default hall. _DefaultHallName is text kept beside
 * DefaultHallId, and CreatedBy, UpdateBy and their dates record who created and last changed it.
 */
using System;

namespace Common.Model
{
    public class RestaurantWaiterDeviceModel
    {
        public long ID { get; set; }

        public string DeviceCode { get; set; }

        public string HardwareId { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        public long? DefaultHallId { get; set; }

        public string _DefaultHallName { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

/*
 * Maps a RestaurantWaiterDevices row identified by DeviceCode and HardwareId. Its optional
 * DefaultHallId is stored by value only, because no navigation to RestaurantHalls is declared.
 */
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    public partial class RestaurantWaiterDevices
    {
        [Key]
        public long ID { get; set; }
        public string DeviceCode { get; set; }
        public string HardwareId { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public long? DefaultHallId { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
    }
}

/*
 * Maps one row that links a RestaurantPrinters row to a ServerSlaveID. The inverse attribute
 * requires RestaurantPrinters to hold a collection named RestaurantPrintersServerMap.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class RestaurantPrintersServerMap
    {
        [Key]
        public long ID { get; set; }
        public long RestaurantPrinterID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("RestaurantPrinterID")]
        [InverseProperty("RestaurantPrintersServerMap")]
        public virtual RestaurantPrinters RestaurantPrinters { get; set; }
    }
}

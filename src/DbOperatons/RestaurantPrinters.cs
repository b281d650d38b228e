/*
 * Entity Framework entity for a printer row, keyed by ID, holding connection settings, an enabled
 * flag, audit fields and a collection of linked server-map rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class RestaurantPrinters
    {
        public RestaurantPrinters()
        {
            // Starting with an empty set lets callers add map entries to a new printer without a
            // null check.
            this.RestaurantPrintersServerMap = new HashSet<RestaurantPrintersServerMap>();
        }

        [Key]
        public long ID { get; set; }
        public long? ServerID { get; set; }
        public string Printer { get; set; }
        public int Context { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public int ConnectionType { get; set; }
        public string PrinterPath { get; set; }
        public bool Enabled { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        /// <summary>
        /// Pairs this collection with the RestaurantPrinters navigation property on
        /// RestaurantPrintersServerMap, so both ends form one relationship.
        /// </summary>
        [InverseProperty("RestaurantPrinters")]
        public virtual ICollection<RestaurantPrintersServerMap> RestaurantPrintersServerMap { get; set; }
    }
}

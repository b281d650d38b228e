/*
 * Configures one printer: its name and context, a connection type with an address and port or a
 * path, an enabled flag and server mappings, plus audit fields.
 */
using System;
using Common.Enum;
using StandardHelper.Enum;

namespace Common.Model
{
    public class RestaurantPrinterModel
    {
        public long ID { get; set; }

        public long? ServerID { get; set; }

        public string Printer { get; set; }

        public PrinterContext Context { get; set; }

        /// <summary>
        /// Address, Port and PrinterPath are all stored whatever the ConnectionType; this class
        /// does not clear the unused ones.
        /// </summary>
        public string Address { get; set; }

        public int Port { get; set; }

        public PrinterConnectionType ConnectionType { get; set; }

        public string PrinterPath { get; set; }

        public bool Enabled { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}

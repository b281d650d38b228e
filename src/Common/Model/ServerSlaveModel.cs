/*
 * Describes one connected server: its name, address and port, enabled and import flags, type and
 * state, last import and update times, an optional price group, and a database name and address.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class ServerSlaveModel
    {
        public long ID { get; set; }

        public string Name { get; set; }

        public string Ip { get; set; }

        public int Port { get; set; }

        public bool Enabled { get; set; }

        public bool Import { get; set; }

        public ServerType ServerType { get; set; }

        public State State { get; set; }

        /// <summary>
        /// LastImport and LastUpdate are null until a time is set.
        /// </summary>
        public DateTime? LastImport { get; set; }

        public DateTime? LastUpdate { get; set; }

        public long? SpecificPriceGroupID { get; set; }

        public string DbName { get; set; }

        public string DbAddress { get; set; }
    }
}

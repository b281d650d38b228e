using System;
using System.Net;
using Common.Helper;

namespace Common.GlobalProperties
{
    /// <summary>
    /// Addresses and names of the databases of this server and of its slaves.
    /// </summary>
    public static class GlobalStaticMethods
    {
        /// <summary>
        /// Name of this server's database, from the setting "Database:Name".
        /// </summary>
        public static string ServerDbName
        {
            get { return ConfigHelper.GetValue("Database", "Name"); }
        }

        /// <summary>
        /// The slave's database address, or its IP when no address is stored.
        /// </summary>
        public static string DbAddressOrDefault(this string dbAddress, string ip)
        {
            return string.IsNullOrWhiteSpace(dbAddress) ? ip : dbAddress;
        }

        /// <summary>
        /// The slave's database name, or this server's database name when none is stored.
        /// </summary>
        public static string DbNameOrDefault(this string dbName)
        {
            return string.IsNullOrWhiteSpace(dbName) ? ServerDbName : dbName;
        }

        /// <summary>
        /// True when the address names this machine: empty, ".", "(local)", "localhost", a
        /// loopback IP or the machine name, with or without an SQL Server instance or port.
        /// </summary>
        public static bool IsLocalDbAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return true;
            }
            string host = NetHelper.GetHost(address);
            if (host == "." || host.Equals("(local)", StringComparison.OrdinalIgnoreCase) || host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            IPAddress ip;
            return IPAddress.TryParse(host, out ip) && IPAddress.IsLoopback(ip);
        }
    }
}

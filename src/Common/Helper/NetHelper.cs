using System;

namespace Common.Helper
{
    public static class NetHelper
    {
        /// <summary>
        /// The host part of an address that may carry a scheme, a port, a path or an SQL Server
        /// instance name: "http://10.0.0.5:8080/x", "10.0.0.5:1433" and "srv\SQLEXPRESS" give
        /// "10.0.0.5", "10.0.0.5" and "srv". A bracketed IPv6 address loses its brackets.
        /// </summary>
        public static string GetHost(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return address;
            }
            string host = address.Trim();
            Uri uri;
            if (host.Contains("://") && Uri.TryCreate(host, UriKind.Absolute, out uri))
            {
                return uri.Host.Trim('[', ']');
            }
            int slash = host.IndexOfAny(new[] { '\\', '/' });
            if (slash >= 0)
            {
                host = host.Substring(0, slash);
            }
            if (host.StartsWith("["))
            {
                int end = host.IndexOf(']');
                return end > 0 ? host.Substring(1, end - 1) : host.Trim('[');
            }
            int colon = host.IndexOf(':');
            if (colon >= 0 && colon == host.LastIndexOf(':'))
            {
                host = host.Substring(0, colon);
            }
            int comma = host.IndexOf(',');
            if (comma >= 0)
            {
                host = host.Substring(0, comma);
            }
            return host;
        }
    }
}

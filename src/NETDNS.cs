/*
 * Reaching a database server known by a DNS name: resolve the name, put the address into a
 * connection string's Data Source, and check that the server's port accepts a TCP connection.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace MiraLin
{
    public static class NETDNS
    {
        /// <summary>
        /// Sets Address to the host's first IPv4 address (else its first address) and returns
        /// true; returns false, leaving Address alone, when the name does not resolve.
        /// </summary>
        public static bool GetResolvedConnecionIPAddress(string Host, ref IPAddress Address)
        {
            try
            {
                IPAddress[] found = Dns.GetHostAddresses(Host);
                if (found.Length == 0)
                    return false;
                Address = found.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? found[0];
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the host of the Data Source entry with Address and keeps its ",port" and every
        /// other entry: "Data Source=db.example.com,1433;..." becomes "Data Source=10.0.0.5,1433;...".
        /// </summary>
        public static string BuildConnectionString(string ConnectionString, IPAddress Address)
        {
            string[] parts = ConnectionString.Split(';');
            for (int i = 0; i < parts.Length; i++)
            {
                int eq = parts[i].IndexOf('=');
                if (eq < 0 || !parts[i].Substring(0, eq).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    continue;
                int comma = parts[i].IndexOf(',', eq);
                parts[i] = parts[i].Substring(0, eq + 1) + Address + (comma < 0 ? "" : parts[i].Substring(comma));
            }
            return string.Join(";", parts);
        }

        /// <summary>
        /// True when a TCP connection to Host:Port opens within two seconds.
        /// </summary>
        public static bool PingHost(string Host, int Port)
        {
            try
            {
                using (var client = new TcpClient())
                    return client.ConnectAsync(Host, Port).Wait(2000) && client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Talnelio.Common.Db;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// The contents manager's connection helper to the SharePoint configuration database: the
    /// server's registry names the database (its DSN), the SQL credentials of the network
    /// configuration open it.
    /// </summary>
    internal class SqlDbUtils : IDisposable
    {
        private const string ConfigDbKey = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\Secure\ConfigDb";

        private readonly SPS2003NetworkConfiguration _networkConfig;

        public SqlDbUtils(SPS2003NetworkConfiguration networkConfig)
        {
            _networkConfig = networkConfig;
        }

        /// <summary>
        /// The configuration database's connection string from the server's registry, or null when
        /// the server has none. With resolveSqlServerHostnameToIP the SQL server's host name in it is
        /// replaced by its address.
        /// </summary>
        public string GetSQLConfigDbDSN(IPAddress ip, bool resolveSqlServerHostnameToIP)
        {
            string dsn;
            using (var imp = new UserImpersonation())
            {
                imp.ImpersonateUser(_networkConfig.SpsServerCredentials);
                using (RegistryKey rootKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ip.ToString()))
                using (RegistryKey configDbKey = rootKey.OpenSubKey(Utils.ConvertRegistryString(ConfigDbKey)))
                {
                    dsn = configDbKey == null ? null : configDbKey.GetValue("dsn") as string;
                }
            }
            if (dsn == null || !resolveSqlServerHostnameToIP)
                return dsn;

            string instance = GetServerInstanceFromConnectionStr(dsn);
            string host = instance == null ? null : instance.Split('\\', ',')[0];
            IPAddress address;
            if (string.IsNullOrEmpty(host) || IPAddress.TryParse(host, out address))
                return dsn;
            IPAddress[] addresses = Dns.GetHostAddresses(host);
            address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.First();
            return dsn.Replace(instance, address + instance.Substring(host.Length));
        }

        /// <summary>
        /// The server (and instance) a connection string names ("Server=" or "Data Source="), or null.
        /// </summary>
        public static string GetServerInstanceFromConnectionStr(string connectionString)
        {
            return GetConnectionStringValue(connectionString, "server", "data source", "address");
        }

        public SqlDbBoundary GetConfigDbBoundary(IPAddress ip)
        {
            return GetConfigDbBoundary(ip, -1);
        }

        /// <summary>
        /// A boundary on the configuration database of the server at ip (the instance stored in the
        /// network configuration first), or null when the server's registry names none. A negative
        /// retry count takes the boundary's default.
        /// </summary>
        public SqlDbBoundary GetConfigDbBoundary(IPAddress ip, int maxRetries)
        {
            string dsn = GetSQLConfigDbDSN(ip, _networkConfig.ResolveSQLServerHostnameToIP);
            if (dsn == null)
                return null;
            string server = _networkConfig.ConfigDbsqlServerInstance ?? GetServerInstanceFromConnectionStr(dsn);
            string database = GetConnectionStringValue(dsn, "database", "initial catalog");
            string connectionString = string.Format("Server={0};Database={1};Integrated Security=SSPI", server, database);
            return new SqlDbBoundary(connectionString, _networkConfig.SqlServerCredentials, maxRetries);
        }

        private static string GetConnectionStringValue(string connectionString, params string[] keys)
        {
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && keys.Contains(part.Substring(0, eq).Trim(), StringComparer.OrdinalIgnoreCase))
                    return part.Substring(eq + 1).Trim();
            }
            return null;
        }

        public void Dispose()
        {
        }
    }
}

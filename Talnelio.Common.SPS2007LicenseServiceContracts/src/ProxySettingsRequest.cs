/*
 * Plain holder of proxy settings: whether to use a proxy, its address, credentials and a timeout,
 * all kept as strings. Each property only reads or writes its backing field, with no parsing or
 * validation, so callers have to convert UseProxy and Timeout themselves.
 */
using System.ServiceModel;

namespace Talnelio.Common.SPS2007LicenseService
{
    public class ProxySettingsRequest
    {
        private string isProxyUsed;
        public string UseProxy
        {
            get { return isProxyUsed; }
            set { isProxyUsed = value; }
        }

        private string proxyAddress;
        public string ProxyAddress
        {
            get { return proxyAddress; }
            set { proxyAddress = value; }
        }

        private string username;
        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        private string password;
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        private string useTimeout;
        public string Timeout
        {
            get { return useTimeout; }
            set { useTimeout = value; }
        }
    }
}

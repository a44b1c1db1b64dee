using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Web helpers of the handler: host names from URLs and the address the SharePoint server answers on.
    /// </summary>
    public class WebUtils
    {
        public static String MANAGERLOG = "MANAGERLOG";

        private readonly NetworkCredential _credentials;
        private readonly IWebProxy _webProxy;

        public WebUtils(NetworkCredential credential, bool ignoreServerCertificates, IWebProxy wp)
        {
            _credentials = credential;
            IgnoreServerCertificates = ignoreServerCertificates;
            _webProxy = wp;
        }

        public bool IgnoreServerCertificates { get; set; }

        /// <summary>
        /// "http://host:80/sites/a" gives "host"; a bare host is returned lower-cased as it is.
        /// </summary>
        public static string GetHostNameFormFullPath(string url)
        {
            if (url == null) { return null; }
            if (url.Length == 0) { return url; }
            var serverAddress = url.ToLower().Replace("http://", "").Replace("https://", "").Trim('/');
            var end = serverAddress.IndexOfAny(new[] { '/', ':' });
            return end > 0 ? serverAddress.Substring(0, end) : serverAddress;
        }

        /// <summary>
        /// Resolves the server of href and returns its first address (IPv4 first).
        /// </summary>
        public IPAddress FindValidIPofSPSServer(string href)
        {
            if (string.IsNullOrEmpty(href))
                throw new ArgumentException("Invalid server name specified.");

            string serverAddress = GetHostNameFormFullPath(href);
            IPAddress[] ips = Dns.GetHostAddresses(serverAddress);
            IPAddress selectedIp = ips.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork) ?? ips.FirstOrDefault();
            if (selectedIp == null)
                throw new ArgumentException(string.Format("FAILED to find any IP of '{0}'", serverAddress));
            return selectedIp;
        }
    }
}

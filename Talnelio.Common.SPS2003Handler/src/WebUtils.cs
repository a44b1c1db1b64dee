using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;
using Talnelio.Common.Security;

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

        // Return the Web Server Extension Location
        public string GetWebServerExtensionLocationFromRegistry(IPAddress ip)
        {
            // Reads Location under Web Server Extensions\6.0 from the remote HKLM and returns it
            // as an admin-share UNC path, keeping any trailing backslash. Any failure, including a
            // missing key, an empty value or a non-string value, falls back to the default install
            // path.
            using (var imp = new UserImpersonation())
            {
                Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Trying to get WebServer Extension Location from: {0}", ip.ToString());
                imp.ImpersonateUser(_credentials);
                object rk;
                try
                {
                    using (RegistryKey rootKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ip.ToString()))
                    {
                        using (RegistryKey pathKey = rootKey.OpenSubKey(Utils.ConvertRegistryString("SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\6.0")))
                        {
                            if (pathKey == null)
                            {
                                throw new SPS2003HandlerException("FAILED to open 'SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\6.0' sub-key");
                            }

                            rk = pathKey.GetValue("Location");
                            if (rk == null || ((string)rk).Length <= 0)
                            {
                                throw new SPS2003HandlerException("FAILED to get the 'Location' from registry");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(MANAGERLOG, "Failed to get Web Server Extensions Location form remote Registry. Try using default path", ex);
                    rk = @"C:\Program Files\Common Files\Microsoft Shared\Web Server Extensions\60\";
                }

                var r = new Regex(@"(?<drive>\w{1}):\\(?<path>.+)");
                var m = r.Match((string)rk);
                if (m.Value.Length > 0)
                {
                    string drive = m.Groups["drive"].Value;
                    string path = m.Groups["path"].Value;

                    return string.Format(@"\\{0}\{1}$\{2}", ip, drive, path);
                }
            }

            // Reached only when the path found holds no drive-letter pattern.
            throw new SPS2003HandlerException("Invalid Web Server Extension Location");
        }

        /// <summary>
        /// MetaBase.xml is loaded inside the using, so the admin$ share is read with the
        /// impersonated identity.
        /// </summary>
        private XmlDocument GetIISMetaBaseXml(IPAddress ip)
        {
            using (UserImpersonation imp = new UserImpersonation())
            {
                imp.ImpersonateUser(_credentials);
                var xPath = string.Format(@"\\{0}\admin$\system32\inetsrv\MetaBase.xml", ip);

                XmlDocument metabase = new XmlDocument();
                metabase.Load(xPath);
                return metabase;
            }
        }

        /// <summary>
        /// Returns AuthFlags from the first IIsWebVirtualDir child with any attribute equal,
        /// ignoring case, to location + "/root". Returns "" when there is no such child, when it
        /// has no AuthFlags, or on any exception.
        /// </summary>
        private static string GetVirtualDirectoryAuthentication(XmlNode parent, string location)
        {
            try
            {
                foreach (XmlNode node in parent.ChildNodes)
                {
                    if (node.Name == "IIsWebVirtualDir" && node.Attributes != null)
                    {
                        foreach (var att in node.Attributes)
                        {
                            if (string.Compare(((XmlAttribute)att).Value, location + "/root", true) == 0)
                            {
                                if (node.Attributes["AuthFlags"] != null)
                                {
                                    return node.Attributes["AuthFlags"].Value;
                                }
                                else
                                {
                                    return "";
                                }
                            }
                        }
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                Log.WriteLine("Exception in GetVirtualDirectoryAuthentication", ex);
                return "";
            }
        }

        /// <summary>
        /// Returns a IDictionary with the key as the url address of the webservice
        /// And contains also the IISWebServer object, 
        /// that describes the WebServer including the Authentication and SslFlags
        /// 
        /// This implementation brings the http/https Authentication of the Web
        /// Service in IIS. And the webservice is excluded from the list if it does
        /// not have any binding which means that it's disabled.
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public IDictionary<string, IIsWebServer> GetIIsWebServers(IPAddress ip)
        {
            // Any failure, including finding no web server nodes, is logged and gives null instead
            // of an exception, so callers must handle null. When two servers share a Location, the
            // later one replaces the earlier.
            Dictionary<string, IIsWebServer> dict = new Dictionary<string, IIsWebServer>();

            try
            {
                XmlDocument metabase = GetIISMetaBaseXml(ip);

                // log to a separate file
                Log.SetSeparateLogFile("IISMetabase", "IISMetabase");
                Log.WriteLine(LogLevel.Debug, "IISMetabase", "Dumping IIS Metabase.xml\r\n{0}", metabase.OuterXml);

                Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Reading list of IIS Web server form '{0}'", ip.ToString());

                XmlNamespaceManager mgr = new XmlNamespaceManager(new NameTable());

                if (metabase.DocumentElement != null)
                {
                    // "ns" is bound to the namespace the root element itself uses. The V64 and V54
                    // URIs are tried after it.
                    mgr.AddNamespace("ns", metabase.DocumentElement.NamespaceURI);
                }
                mgr.AddNamespace("ns54", "urn:microsoft-catalog:XML_Metabase_V54_0");
                mgr.AddNamespace("ns64", "urn:microsoft-catalog:XML_Metabase_V64_0");

                // Select all the web servers (Even the one the not running or under Application Pool)
                var nodes = metabase.SelectNodes("/ns:configuration/ns:MBProperty/ns:IIsWebServer", mgr);


                // Fallback order is the V64 namespace, then V54, each tried only when the previous
                // query found nothing.
                if (nodes == null || nodes.Count == 0)
                {
                    nodes = metabase.SelectNodes("/ns64:configuration/ns64:MBProperty/ns64:IIsWebServer", mgr);
                }

                if (nodes == null || nodes.Count == 0)
                {
                    nodes = metabase.SelectNodes("/ns54:configuration/ns54:MBProperty/ns54:IIsWebServer", mgr);
                }

                if (nodes == null || nodes.Count == 0)
                {
                    Log.WriteLine(LogLevel.Finer, "Servers", metabase.OuterXml);
                    throw new SPS2003HandlerException("FAILED to get WebServerList from IIS Metabase");
                }

                Log.WriteLine(LogLevel.Finer, "Servers", "List of found WebServers in IIS: '{0}", ip.ToString());
                foreach (XmlNode node in nodes)
                {
                    var loc = XmlUtils.GetNodeAttrStr(node, "Location");
                    var comment = XmlUtils.GetNodeAttrStr(node, "ServerComment");
                    IIsWebServer ws = new IIsWebServer(
                        loc,
                        comment
                        );

                    ws.Authentication = GetVirtualDirectoryAuthentication(node.ParentNode, loc);

                    AddBindings(ws, node.SelectSingleNode("@ServerBindings"), false);
                    AddBindings(ws, node.SelectSingleNode("@SecureBindings"), true);


                    // Add only the one that have any Binding
                    if (ws.BindingsCount > 0)
                    {
                        // Sometimes this query returns two web servers
                        // that are in fact the same. In this case only one "ws" object is
                        // being stored in the dictionary which is accurate.

                        // Also check for the <AccessSSLFlags>
                        var virtualDir = metabase.SelectSingleNode(string.Format("/ns:configuration/ns:MBProperty/ns:IIsWebVirtualDir[translate(@Location,'ROT','rot')='{0}/root']", loc.TrimEnd(StringSplits.Slash)), mgr);
                        // Location is matched with "/root" appended. translate lower-cases only
                        // 'R', 'O' and 'T', so "/ROOT" also matches, but the rest of loc must
                        // match exactly. AccessSSLFlags counts when it contains "AccessSSL" in any
                        // case.
                        if (virtualDir != null &&
                            XmlUtils.GetNodeAttrStr(virtualDir, "AccessSSLFlags").IndexOf("AccessSSL", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            // Has accessed SSL
                            ws.AccessSSLFlags = true;
                        }

                        Log.WriteLine(LogLevel.Finer, "Servers", "\tWebServer - Comment:'{0}' - Location:'{1}' - Bindings Count: {2}", comment, loc, ws.BindingsCount);
                        dict[loc] = ws;
                    }
                }

                return dict;
            }
            catch (Exception ex)
            {
                Log.WriteLine(MANAGERLOG, ex);
            }

            return null;
        }

        /// <summary>
        /// Bindings are "address:port:host", one per line, such as ":80:portal".
        /// Lines that do not split into exactly three parts are skipped.
        /// </summary>
        private static void AddBindings(IIsWebServer ws, XmlNode bindingsStr, bool secure)
        {
            if (bindingsStr == null)
                return;
            foreach (string bind in bindingsStr.Value.Split(StringSplits.NewLine))
            {
                var bindParts = bind.Trim().Split(StringSplits.Colon);
                if (bindParts.Length == 3)
                    ws.AddBinding(bindParts[0], bindParts[1], bindParts[2], secure);
            }
        }

        public IDictionary<string, List<string>> GetVirtualServerLocationInIIS(IPAddress ip)
        {
            var ret = new Dictionary<string, List<string>>();
            Log.WriteLine(LogLevel.Finer, MANAGERLOG, "Getting VirtualServer Location in IIS from '{0}'", ip.ToString());

            try
            {
                using (UserImpersonation imp = new UserImpersonation())
                {
                    imp.ImpersonateUser(_credentials);

                    RegistryKey rootKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ip.ToString());

                    // SharePoint v12
                    rootKey = rootKey.OpenSubKey(Utils.ConvertRegistryString("SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\Ports"));
                    // Subkey names are taken as "Ports " plus the location plus one trailing
                    // character, which is cut off. A name shorter than seven characters throws,
                    // and the whole call fails.
                    if (rootKey != null)
                    {
                        var vsLocations = rootKey.GetSubKeyNames();
                        foreach (var vsLocation in vsLocations)
                        {
                            var fixedName = vsLocation.Substring("Ports ".Length);
                            fixedName = fixedName.Substring(0, fixedName.Length - 1);

                            var vsLoc = rootKey.OpenSubKey(vsLocation);
                            if (vsLoc != null)
                            {
                                // virtualserverid must be a 16-byte value; any other length makes
                                // the Guid constructor throw. Keys are Guid.ToString() in
                                // lower-case "D" format, and one id may collect several locations.
                                var vsId = (byte[])vsLoc.GetValue("virtualserverid");
                                if (vsId != null)
                                {
                                    var vsGuid = new Guid(vsId);
                                    if (!ret.ContainsKey(vsGuid.ToString()))
                                    {
                                        ret[vsGuid.ToString()] = new List<string>(1);
                                    }
                                    ret[vsGuid.ToString()].Add(fixedName);

                                    Log.WriteLine(LogLevel.Finer, MANAGERLOG, "\tVirtualServer ID: '{0}' - Location: '{1}'", vsGuid, fixedName);
                                }
                                else
                                {
                                    Log.WriteLine(MANAGERLOG, "\tVirtualServer ID was null. Location:'{0}'", fixedName);
                                }
                            }
                        }
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                Log.WriteLine(MANAGERLOG, "Getting VirtualServerLocationInIIS  from '{0}\r\n{1}' FAILED!", ip.ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// True when the configured SharePoint server is this computer (its name, "localhost" or one of
        /// its addresses).
        /// </summary>
        public static bool IsTargetSPSisLocalMachine(SPS2003NetworkConfiguration netConfig)
        {
            string host = GetHostNameFormFullPath(netConfig.SPS2003ClusterAddress);
            if (string.IsNullOrEmpty(host))
                return false;
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
                return true;
            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
                return false;
            return IPAddress.IsLoopback(address) || Dns.GetHostAddresses(Dns.GetHostName()).Contains(address);
        }

    }
}

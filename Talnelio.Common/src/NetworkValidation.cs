namespace Talnelio.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;

    public class NetworkValidation
    {
        #region Public Methods

        /// <summary>
        /// Validate DNS reachability for the hostname.
        /// </summary>
        /// <param name="hostName">
        /// The host name.
        /// </param>
        public static bool IsDnsResolvable(string hostName)
        {
            try
            {
                // Any failure, including a null or empty name, is reported as false instead of
                // being thrown.
                Dns.GetHostEntry(hostName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can create a tcp connection
        /// to the host/IP using the specified port.
        ///  </summary>
        /// <param name="hostName">
        /// The hostname or IP to test.
        /// </param>
        /// <param name="port">
        /// The port to test on.
        /// </param>
        /// <param name="timeOutMilliSeconds">
        /// The time in which to timeout.
        /// </param>
        /// <returns>
        /// True if the end point is reachable, false otherwise.
        /// </returns>
        public static bool CanCreateTcpConnection(string hostName, int port, int timeOutMilliSeconds)
        {
            try
            {
                var addressList = new List<IPAddress>();

                IPAddress ipAddress;
                // An IP literal is used directly and skips DNS, so a numeric address can be tested
                // even when name resolution is not available.
                if (!IPAddress.TryParse(hostName, out ipAddress))
                {
                    var ipHost = Dns.GetHostEntry(hostName);
                    addressList.AddRange(ipHost.AddressList.ToList());
                }
                else
                {
                    addressList.Add(IPAddress.Parse(hostName));
                }

                foreach (var address in addressList)
                {
                    // Do not try to connect to IPv6 addresses because most of the time they will fail anyway.
                    if (address.AddressFamily != AddressFamily.InterNetworkV6)
                    {
                        var endpoint = new IPEndPoint(address, port);
                        try
                        {
                            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                            {
                                // The send and receive timeouts cover only reads and writes, not
                                // Connect, so a blocking connect to an unreachable host can take
                                // longer than timeOutMilliSeconds.
                                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, timeOutMilliSeconds);
                                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeOutMilliSeconds);
                                // The first address that accepts a connection returns true, and
                                // the socket is closed at once, so nothing is ever sent.
                                socket.Connect(endpoint);
                                return true;
                            }
                        }
                        catch
                        {
                            // Ignore errors while connecting, try next
                            continue;
                        }
                    }
                }

                // Could not connect to any of the ips
                return false;
            }
            catch
            {
                // Something went wrong, return false
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can create a tcp connection 
        /// to the host/IP using the specified port.
        /// </summary>
        /// <param name="hostName">
        /// The hostname or IP to test.
        /// </param>
        /// <param name="port">
        /// The port to test on.
        /// </param>
        /// <returns>
        /// True if the end point is reachable, false otherwise.
        /// </returns>
        public static bool CanCreateTcpConnection(string hostName, int port)
        {
            // The default timeout is 10000 ms, that is 10 seconds.
            return CanCreateTcpConnection(hostName, port, 10000);
        }

        /// <summary>
        /// Gets a value indicating whether the uri given is valid for an absolut URI.
        /// </summary>
        /// <param name="url">
        /// The url to validate.
        /// </param>
        /// <returns>
        /// True if the url is a valid uri format, false otherwise.
        /// </returns>
        public static bool IsValidUrl(string url)
        {
            return IsValidUrl(url, false);
        }

        /// <summary>
        /// Gets a value indicating whether the uri given is valid for the given UriKind.
        /// </summary>
        /// <param name="url">
        /// The url to validate.
        /// </param>
        /// <param name="acceptRelative">
        /// The kind of Uri to validate url against, Absolute or Relative.
        /// </param>
        /// <returns>
        /// True if the url is a valid uri format, false otherwise.
        /// </returns>
        public static bool IsValidUrl(string url, bool acceptRelative)
        {
            // A string with none of '/', ':' or '\\' is rejected early, so a plain word like
            // "example" is never accepted as relative even when acceptRelative is true.
            if(string.IsNullOrEmpty(url) || url.LastIndexOfAny(new char[] { '/', ':', '\\' }) == -1)
            {
                return false;
            }

            try
            {
                // With acceptRelative false, relative input makes the constructor throw, and the
                // catch below returns false.
                Uri uri = new Uri(url, acceptRelative == false ? UriKind.Absolute : UriKind.RelativeOrAbsolute);
                if (uri.IsAbsoluteUri)
                {
                    // For an absolute URI, the host must look like a DNS name or IP address; a URI
                    // such as "mailto:x" has an empty host, which returns Unknown and so gives
                    // false.
                    if (Uri.CheckHostName(uri.Host) == UriHostNameType.Unknown)
                    {
                        return false;
                    }

                    if (!Uri.CheckSchemeName(uri.Scheme))
                    {
                        return false;
                    }
                }

                // Relative URIs reach this point without any host or scheme check.
                return true;
            }
            catch(Exception ex)
            {
                // Failures are logged at High level and reported as false; the caller never sees
                // an exception.
                Log.WriteLine(LogLevel.High, "Uri: Failed to validate ", ex);
                return false;
			}
        }

        #endregion
    }
}

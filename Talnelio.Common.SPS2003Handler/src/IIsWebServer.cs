/*
 * Models a web server site as a location, a comment, an authentication string and a list of
 * bindings, each with an IP, a port, a host header and a secure flag. Bindings are added one at a
 * time and then searched by GetFirstAccessibleBinding. That method orders the bindings, derives a
 * host name for each, and returns the first one whose host and port accept a TCP connection
 * through TryConnect. AccessSSLFlags limits that search to secure bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.SPS2003Handler
{
    public class IIsWebServer
    {
        /// <summary>
        /// When true, GetFirstAccessibleBinding returns null at once if no binding is secure, and
        /// otherwise tries only secure bindings.
        /// </summary>
        public bool AccessSSLFlags;
        public string Authentication = "";

        #region Constructors

        public IIsWebServer()
        {
            _bindings = new List<Binding>();
            AccessSSLFlags = false;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the binding list exists before any
        /// AddBinding or search call.
        /// </summary>
        public IIsWebServer(string location, string serverComment) : this()
        {
            Location = location;
            ServerComment = serverComment;
        }

        #endregion

        #region struct Binding

        public class Binding
        {
            #region Methods

            public Binding()
            {
            }

            /// <summary>
            /// The port is kept as text and parsed to an integer only when TryConnect probes it; an
            /// empty IP or host header means the caller's default host is used.
            /// </summary>
            public Binding(string ip, string port, string hhName, bool secure)
            {
                IPAddress = ip;
                TCPPort = port;
                HostHeaderName = hhName;
                Secure = secure;
            }

            #endregion

            #region Variables

            public string HostHeaderName, IPAddress;
            public bool Secure;
            public string TCPPort;

            #endregion
        }

        #endregion

        #region Properties

        public int BindingsCount
        {
            get { return _bindings.Count; }
        }

        public bool HasSecureBinding
        {
            get { return _bindings.Any(bind => bind.Secure); }
        }

        #endregion

        #region Variables

        public string Location;
        public string ServerComment;
        private List<Binding> _bindings;
        #endregion

        #region Public Methods

        public void AddBinding(string ip, string port, string hostHeaderName, bool isSecureBinding)
        {
            if (_bindings == null)
                _bindings = new List<Binding>();

            _bindings.Add(new Binding(ip, port, hostHeaderName, isSecureBinding));
        }

        public Binding GetBinding(int index)
        {
            // Returns null only when the list is empty; any other out-of-range index throws from
            // the list indexer.
            if (_bindings != null && _bindings.Count > 0)
            {
                return _bindings[index];
            }
            return null;
        }

        public Binding GetFirstAccessibleBinding(string defaultHost, bool preferSecure)
        {
            Log.WriteLine(LogLevel.MethodDetails, WebUtils.MANAGERLOG, "Searching for an accessible binding IIS WebServer '{0}'", ServerComment);
            var hasSecureBinding = HasSecureBinding;
            // Example: with AccessSSLFlags true and two bindings on ports 80 and 8080, neither
            // secure, this returns null without any connection attempt.
            if (AccessSSLFlags && !hasSecureBinding)
            {
                Log.WriteLine(WebUtils.MANAGERLOG, "WebServer '{0}' require SSL connection but there is no SSL binding(s)", Location);
                return null;
            }

            // OrderBy sorts false before true and is stable. With preferSecure, every secure
            // binding is tried before the non-secure ones, and each group keeps its insertion
            // order; without it the order is unchanged.
            foreach (Binding binding in _bindings.OrderBy(b => preferSecure && !b.Secure))
            {
                // The host header wins over the IP address, which wins over defaultHost; a binding
                // with both set connects by its header name. Both fields must be non-null because
                // their Length is read.
                string bHost = defaultHost;
                if (binding.IPAddress.Length > 0)
                {
                    bHost = binding.IPAddress;
                }

                if (binding.HostHeaderName.Length > 0)
                {
                    bHost = binding.HostHeaderName;
                }

                // Under preferSecure a secure binding is tried here and, if it fails, skipped with
                // continue, so it never reaches the checks below.
                if (hasSecureBinding && preferSecure && binding.Secure)
                {
                    if (!TryConnect(bHost, binding.TCPPort)) continue;
                    return binding;
                }

                // With AccessSSLFlags set, secure bindings are tried here and non-secure ones fail
                // both this check and the next, so they are never tried.
                if (AccessSSLFlags && binding.Secure)
                {
                    if (!TryConnect(bHost, binding.TCPPort)) continue;
                    return binding;
                }

                // Without AccessSSLFlags, any binding not yet handled is tried, so with
                // preferSecure off every binding is probed in list order.
                if (!AccessSSLFlags)
                    if (TryConnect(bHost, binding.TCPPort))
                        return binding;
            }

            Log.WriteLine(WebUtils.MANAGERLOG, "No accessible binding was found for WebServer '{0}'", Location);
            return null;
        }

        private static bool TryConnect(string host, string port)
        {
            // An empty host or port counts as unreachable without a probe, for example a binding
            // with no IP, no host header and an empty defaultHost.
            if (host.Length <= 0 || port.Length <= 0)
            {
                return false;
            }

            Log.WriteLine(LogLevel.MethodDetails, WebUtils.MANAGERLOG, "GetFirstAccessibleBinding - Trying to connect to '{0}' on port '{1}'", host, port);
            // Int32.Parse throws on a non-numeric port and nothing here catches it, so the
            // exception propagates out of GetFirstAccessibleBinding.
            if (NetworkValidation.CanCreateTcpConnection(host, Int32.Parse(port)))
            {
                Log.WriteLine(LogLevel.MethodDetails, WebUtils.MANAGERLOG, "Succeeded connecting to '{0}' on TCP Port '{1}'", host, port);
                return true;
            }

            Log.WriteLine(LogLevel.MethodDetails, WebUtils.MANAGERLOG, "FAILED connecting to '{0}' on TCP Port '{1}'", host, port);
            return false;
        }

        public bool IsOnlyBasic()
        {
            try
            {
                // A value such as "AuthBasic" yields one entry and can return true; two or more
                // entries return false even if one of them is basic.
                var authTypes = Authentication.Split(StringSplits.Pipe);
                if (authTypes.Length != 1)
                    return false;
                // The comparison ignores case and surrounding spaces, so " authBASIC " also
                // matches.
                return (String.Compare(authTypes[0].Trim(), "authbasic", true) == 0);
            }
            catch
            {
                // Reached when Authentication has been set to null, since Split then throws; that
                // case counts as not basic-only.
                return false;
            }
        }
        #endregion
    }
}

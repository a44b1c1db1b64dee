/*
 * Models one IIS web site (its bindings, SSL requirement and authentication setting) and picks a
 * binding that a TCP connection can reach. Bindings are added through AddBinding.
 * GetFirstAccessibleBinding orders them, derives a host for each and passes host and port to
 * TryConnect, returning the first one that connects. IsOnlyBasic reads the Authentication string
 * separately from the bindings.
 */
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.SP2013OnlineHandler
{

    public class IIsWebServer
    {

        #region Members	
        /// <summary>
        /// Created in the parameterless constructor, which the other constructor chains to, so
        /// every instance starts with an empty list that BindingsCount and HasSecureBinding read
        /// directly.
        /// </summary>
        private List<Binding> _bindings;

        /// <summary>
        /// Starts as empty text; IsOnlyBasic splits it and treats a single entry equal to authBasic
        /// as basic-only.
        /// </summary>
        public string Authentication = "";
        /// <summary>
        /// When true, GetFirstAccessibleBinding tries only secure bindings and returns null at once
        /// if there are none.
        /// </summary>
        public bool AccessSSLFlags;
        public string Location;//Web Site Identifier (url)
        public string ServerComment;//Web Site Friendly Name	
        #endregion

        #region C'Tors
        public IIsWebServer()
        {
            _bindings = new List<Binding>();
            AccessSSLFlags = false;

        }

        public IIsWebServer(string location, string serverComment)
            : this()
        {
            Location = location;
            ServerComment = serverComment;
        }
        #endregion

        #region Properties
        public int BindingsCount { get { return _bindings.Count; } }
        public bool HasSecureBinding
        {
            get
            {
                return _bindings.Any(bind => bind.Secure);
            }
        }

        #endregion


        #region Functions

        public void AddBinding(string ip, string port, string hostHeaderName, bool isSecureBinding)
        {
            // Guards against the list having been cleared to null, re-creating it before adding.
            if (_bindings == null)
                _bindings = new List<Binding>();

            _bindings.Add(new Binding(ip, port, hostHeaderName, isSecureBinding));
        }

        public Binding GetBinding(int index)
        {
            // Returns null only for an empty list; on a non-empty list an out-of-range index still
            // throws from the List indexer.
            if (_bindings != null && _bindings.Count > 0)
                return _bindings[index];

            return null;
        }

        /// <summary>
        /// Bindings are tried in list order (with preferSecure, secure ones first), so the first
        /// reachable match wins. Returns null when
        /// SSL is required but no binding is secure, or when nothing connects.
        /// </summary>
        public Binding GetFirstAccessibleBinding(string defaultHost, bool preferSecure)
        {
            Log.WriteLine(LogLevel.FULL, WebUtils.MANAGERLOG, "Searching for an accessible binding IIS WebServer '{0}'", ServerComment);


            // Read once here because HasSecureBinding scans the whole list on each access.
            bool hasSecureBinding = HasSecureBinding;

            if (AccessSSLFlags && !hasSecureBinding)
            {
                Log.WriteLine(WebUtils.MANAGERLOG, "WebServer '{0}' require SSL connection but there is no SSL binding(s)", Location);

                return null;
            }

            // With preferSecure the sort key is false for secure bindings, and false sorts first;
            // OrderBy is stable, so otherwise list order is kept. Example: [http:80, https:443]
            // with preferSecure becomes [https:443, http:80].
            foreach (Binding binding in _bindings.OrderBy(b => preferSecure && !b.Secure))
            {
                // The host header outranks the IP address, which outranks defaultHost, so a
                // binding with both set is tried by host header name.
                string host = defaultHost;

                if (binding.IPAddress.Length > 0)
                    host = binding.IPAddress;

                if (binding.HostHeaderName.Length > 0)
                    host = binding.HostHeaderName;


                // With no SSL requirement, a secure binding that fails here still reaches the
                // third check and is tried again.
                if (hasSecureBinding && preferSecure && binding.Secure)
                {
                    if (TryConnect(host, binding.TCPPort))
                        return binding;
                }



                // With SSL required, non-secure bindings match none of the checks and are skipped.
                if (AccessSSLFlags && binding.Secure)
                {
                    if (TryConnect(host, binding.TCPPort))
                        return binding;
                }

                if (!AccessSSLFlags)
                {
                    if (TryConnect(host, binding.TCPPort))
                        return binding;
                }

            }

            Log.WriteLine(WebUtils.MANAGERLOG, "No accessible binding was found for WebServer '{0}'", Location);


            return null;
        }

        private static bool TryConnect(string host, string port)
        {
            // An empty host or port counts as unreachable without an attempt. The port text must
            // be numeric because int.Parse converts it.
            if (host.Length > 0 && port.Length > 0)
            {
                Log.WriteLine(LogLevel.FULL, WebUtils.MANAGERLOG, "GetFirstAccessibleBinding - Trying to connect to '{0}' on port '{1}'", host, port);

                if (Talnelio.Common.NetworkValidation.CanCreateTcpConnection(host, int.Parse(port)))
                {
                    Log.WriteLine(LogLevel.FULL, WebUtils.MANAGERLOG, "Succeeded connecting to '{0}' on TCP Port '{1}'", host, port);
                    return true;
                }
                else
                    Log.WriteLine(LogLevel.FULL, WebUtils.MANAGERLOG, "FAILED connecting to '{0}' on TCP Port '{1}'", host, port);
            }

            return false;
        }

        public bool IsOnlyBasic()
        {
            try
            {
                string[] auths = Authentication.Split(StringSplits.Pipe);
                // Any entry count other than one means basic is not the only method.
                if (auths.Length != 1)
                    return false;

                return string.Compare(auths[0].Trim(), "authBasic", true) == 0;
            }
            catch
            {
                // Any exception, such as one from a null Authentication, yields false.
                return false;
            }
        }

        #endregion

        #region Nested class Binding
        /// <summary>
        /// Holds one binding's raw text values. TCPPort stays a string and is parsed only in
        /// TryConnect.
        /// </summary>
        public class Binding
        {
            public string HostHeaderName;
            public string IPAddress;
            public bool Secure;
            public string TCPPort;

            public Binding()
            {

            }
            public Binding(string ip, string port, string hhName, bool secure)
            {
                IPAddress = ip;
                TCPPort = port;
                HostHeaderName = hhName;
                Secure = secure;
            }
        }
        #endregion
    }
}

using System;
using System.Net;
using System.Xml.Serialization;

namespace Talnelio.Common.SPHandlerBase
{
    /// <summary>
    /// Network settings every SharePoint handler shares: the credentials the web services are
    /// called with and the proxy they go through. SPS2003NetworkConfiguration adds the farm's own.
    /// </summary>
    public class SPNetworkConfiguration
    {
        protected NetworkCredentialHolder _targetCredentials = new NetworkCredentialHolder();
        private ProxyHandlingMode _proxyHandlingMode = ProxyHandlingMode.Global;
        private ProxyHandlingMode _currentProxyHandlingMode = ProxyHandlingMode.CopyOfOriginal;

        /// <summary>
        /// Raised whenever a setting changes.
        /// </summary>
        public event EventHandler Modified;

        protected void RaiseModifiedEvent()
        {
            EventHandler handler = Modified;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        [XmlIgnore]
        public NetworkCredential TargetCredentials
        {
            get { return _targetCredentials.NetCredential; }
            set
            {
                if (ReferenceEquals(_targetCredentials.NetCredential, value))
                {
                    return;
                }
                _targetCredentials.NetCredential = value;
                RaiseModifiedEvent();
            }
        }

        /// <summary>
        /// The configured proxy use: the machine's proxy (Global), ProxyAddress (Specific) or none.
        /// </summary>
        [XmlAttribute]
        public ProxyHandlingMode ProxyHandlingMode
        {
            get { return _proxyHandlingMode; }
            set
            {
                if (_proxyHandlingMode == value)
                {
                    return;
                }
                _proxyHandlingMode = value;
                RaiseModifiedEvent();
            }
        }

        [XmlAttribute]
        public string ProxyAddress { get; set; }

        public NetworkCredentialHolder ProxyCredentialsHolder { get; set; }

        /// <summary>
        /// The proxy use of this session: CopyOfOriginal follows ProxyHandlingMode (read back as
        /// UseProxy or Ignore); set to Ignore, the calls go without proxy whatever is configured.
        /// </summary>
        [XmlIgnore]
        public ProxyHandlingMode CurrentProxyHandlingMode
        {
            get
            {
                if (_currentProxyHandlingMode != ProxyHandlingMode.CopyOfOriginal)
                {
                    return _currentProxyHandlingMode;
                }
                return _proxyHandlingMode == ProxyHandlingMode.Ignore ? ProxyHandlingMode.Ignore : ProxyHandlingMode.UseProxy;
            }
            set { _currentProxyHandlingMode = value; }
        }

        /// <summary>
        /// The proxy a web service client goes through; an empty proxy when none is to be used.
        /// </summary>
        public IWebProxy GetProxySettings()
        {
            if (CurrentProxyHandlingMode == ProxyHandlingMode.Ignore)
            {
                return new WebProxy();
            }
            if (_proxyHandlingMode == ProxyHandlingMode.Specific && !string.IsNullOrEmpty(ProxyAddress))
            {
                var proxy = new WebProxy(ProxyAddress, true);
                if (ProxyCredentialsHolder != null && ProxyCredentialsHolder.NetCredential != null)
                {
                    proxy.Credentials = ProxyCredentialsHolder.NetCredential;
                }
                return proxy;
            }
            return WebRequest.DefaultWebProxy;
        }
    }

    /// <summary>
    /// Keeps a NetworkCredential in a form the configuration's XML can hold.
    /// </summary>
    public class NetworkCredentialHolder
    {
        [XmlAttribute]
        public string UserName { get; set; }

        [XmlAttribute]
        public string Domain { get; set; }

        [XmlAttribute]
        public string Password { get; set; }

        private NetworkCredential _credential;

        [XmlIgnore]
        public NetworkCredential NetCredential
        {
            get
            {
                if (_credential == null && UserName != null)
                {
                    _credential = new NetworkCredential(UserName, Password ?? "", Domain ?? "");
                }
                return _credential;
            }
            set
            {
                _credential = value;
                UserName = value == null ? null : value.UserName;
                Password = value == null ? null : value.Password;
                Domain = value == null ? null : value.Domain;
            }
        }
    }
}

/*
 * Calls the Sites web service's GetSiteTemplates operation, following the same pattern as the
 * other wrappers. GetService builds a Sites client for the URL with either the explicit
 * Credentials or the configuration's TargetCredentials. It applies the explicit Proxy or a proxy
 * from the configuration, which it then caches. The public method logs, makes one call and
 * disposes the client.
 */
using System;
using System.Net;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.Common.SPWebServicesHelper.SPS2003SitesWs;
using Talnelio.Common.SPWebServicesHelper.WSWrappers;

namespace Talnelio.Common.SPHandlerBase.WSWrappers
{
    public class SPS2003SitesWsWrapper : WSWrapperBase
    {
        /// <summary>
        /// Null after the parameterless constructor. In that case Credentials must be set before
        /// GetSiteTemplates is called, because the credential fallback reads this object.
        /// </summary>
        private SPNetworkConfiguration _config;
        private ICredentials _credentials;
        private IWebProxy _proxy;

        public SPS2003SitesWsWrapper()
        {
        }

        public SPS2003SitesWsWrapper(SPNetworkConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            this._config = config;
        }

        public SPNetworkConfiguration NetworkConfiguration { 
            get {
                return _config; 
            }
            set { 
                this._config = value; 
            }
        }

        public ICredentials Credentials {
            get {
                 return _credentials; 
            }
            set {
                _credentials = value;
            }
        }

        public IWebProxy Proxy
        {
            get { return _proxy; }
            set { _proxy = value; }
        }

        /// <summary>
        /// Explicit Credentials take priority over TargetCredentials. An explicit Proxy takes
        /// priority over GetProxySettings, and a non-null result from GetProxySettings is stored in
        /// _proxy for reuse.
        /// </summary>
        private Sites GetService(string serviceUrl)
        {
            ICredentials cred = _credentials != null? _credentials : _config.TargetCredentials;
            Sites service = new Sites(serviceUrl, cred);
            if (service == null)
            {
                throw new Exception("Failed creating web service 'Sites'");
            }
            IWebProxy proxy = _proxy;
            if (_proxy == null && _config != null)
            {
                proxy = _proxy = _config.GetProxySettings();
            }
            
            if (proxy != null)
            {
                service.Proxy = proxy;
            }
            return service;
        }
        
        /// <summary>
        /// LCID is forwarded unchanged; the uint status and the template array come straight from
        /// the service.
        /// </summary>
        public uint GetSiteTemplates(string serviceUrl, uint LCID, out Template[] TemplateList)
        {
            uint _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetSiteTemplates WebService", args0);

                _return = service.GetSiteTemplates(LCID, out TemplateList);

            
            }
            return _return;
        }
    }
}

/*
 * Each public method calls a SiteData web service operation for one URL. GetService builds a new
 * SiteData client for each call. It uses the explicit Credentials if set, otherwise the
 * configuration's TargetCredentials. It applies the explicit Proxy, or else proxy settings read
 * from the configuration and kept in _proxy for later calls. The public method then writes a debug
 * log line, makes exactly one remote call and disposes the client when the using block ends.
 * Status codes and out values pass back to the caller without checks.
 */
using System;
using System.Net;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.Common.SPWebServicesHelper.SPS2003SiteDataWs;
using Talnelio.Common.SPWebServicesHelper.WSWrappers;

namespace Talnelio.Common.SPHandlerBase.WSWrappers
{
    public class SPS2003SiteDataWsWrapper : WSWrapperBase
    {
        /// <summary>
        /// Null after the parameterless constructor. In that case Credentials must be set before
        /// the first call, because otherwise GetService falls back to TargetCredentials on this
        /// object.
        /// </summary>
        private SPNetworkConfiguration _config;
        private ICredentials _credentials;
        /// <summary>
        /// Once this is non-null, every later GetService call reuses it and does not ask the
        /// configuration again.
        /// </summary>
        private IWebProxy _proxy;

        public SPS2003SiteDataWsWrapper()
        {
        }

        /// <summary>
        /// Only this constructor rejects null. The NetworkConfiguration setter stores whatever it
        /// is given.
        /// </summary>
        public SPS2003SiteDataWsWrapper(SPNetworkConfiguration config)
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

        /// <summary>
        /// Read on every GetService call, so a new value applies to the next request. Setting it
        /// back to null returns to the configuration's TargetCredentials.
        /// </summary>
        public ICredentials Credentials {
            get {
                 return _credentials; 
            }
            set {
                _credentials = value;
            }
        }

        /// <summary>
        /// Assigning null makes the next call read proxy settings from the configuration again and
        /// cache the result.
        /// </summary>
        public IWebProxy Proxy
        {
            get { return _proxy; }
            set { _proxy = value; }
        }

        /// <summary>
        /// Creates a new client on every call, and the calling method disposes it. Example: with
        /// Proxy unset and GetProxySettings returning proxy P, the first call stores P in _proxy;
        /// the second call uses P without consulting the configuration. If GetProxySettings returns
        /// null, nothing is cached and the next call asks again.
        /// </summary>
        private SiteData GetService(string serviceUrl)
        {
            ICredentials cred = _credentials != null? _credentials : _config.TargetCredentials;
            SiteData service = new SiteData(serviceUrl, cred);
            if (service == null)
            {
                throw new Exception("Failed creating web service 'SiteData'");
            }
            IWebProxy proxy = _proxy;
            if (_proxy == null && _config != null)
            {
                proxy = _proxy = _config.GetProxySettings();
            }
            
            // When neither source gives a proxy, the client's own proxy setting is left as it is.
            if (proxy != null)
            {
                service.Proxy = proxy;
            }
            return service;
        }
        
        /// <summary>
        /// Every public method here has the same shape: build a client, log, make one remote call,
        /// dispose. serviceUrl only picks the endpoint and is not forwarded. The other arguments go
        /// to the service in the same order, and its uint status and out values come back
        /// unexamined.
        /// </summary>
        public uint GetListCollection(string serviceUrl, out _sList[] vLists)
        {
            uint _return;
            // The client is disposed even when the remote call throws, and the exception then
            // reaches the caller.
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                // The message is fixed text with an empty argument array, so neither the URL nor
                // the call arguments are logged. Because the line is written after GetService, a
                // failure while building the client leaves no log entry.
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetListCollection WebService", args0);

                _return = service.GetListCollection(out vLists);

            
            }
            return _return;
        }
        public bool GetURLSegments(string serviceUrl, string strURL, out string strWebID, out string strBucketID, out string strListID, out string strItemID)
        {
            bool _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetURLSegments WebService", args0);

                _return = service.GetURLSegments(strURL, out strWebID, out strBucketID, out strListID, out strItemID);

            
            }
            return _return;
        }
        public uint EnumerateFolder(string serviceUrl, string strFolderUrl, out _sFPUrl[] vUrls)
        {
            uint _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling EnumerateFolder WebService", args0);

                _return = service.EnumerateFolder(strFolderUrl, out vUrls);

            
            }
            return _return;
        }
        public uint GetAttachments(string serviceUrl, string strListName, string strItemId, out string[] vAttachments)
        {
            uint _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetAttachments WebService", args0);

                _return = service.GetAttachments(strListName, strItemId, out vAttachments);

            
            }
            return _return;
        }
        /// <summary>
        /// This SiteData call returns a string rather than a uint status. uRowLimit is passed
        /// through without any range check.
        /// </summary>
        public string GetListItems(string serviceUrl, string strListName, string strQuery, string strViewFields, uint uRowLimit)
        {
            string _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetListItems WebService", args0);

                _return = service.GetListItems(strListName, strQuery, strViewFields, uRowLimit);

            
            }
            return _return;
        }
        public uint GetList(string serviceUrl, string strListName, out _sListMetadata sListMetadata, out _sProperty[] vProperties)
        {
            uint _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetList WebService", args0);

                _return = service.GetList(strListName, out sListMetadata, out vProperties);

            
            }
            return _return;
        }
        /// <summary>
        /// All seven out values are filled by this one service call.
        /// </summary>
        public uint GetWeb(string serviceUrl, out _sWebMetadata sWebMetadata, out _sWebWithTime[] vWebs, out _sListWithTime[] vLists, out _sFPUrl[] vFPUrls, out string strRoles, out string[] vRolesUsers, out string[] vRolesGroups)
        {
            uint _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetWeb WebService", args0);

                _return = service.GetWeb(out sWebMetadata, out vWebs, out vLists, out vFPUrls, out strRoles, out vRolesUsers, out vRolesGroups);

            
            }
            return _return;
        }
        public uint GetSite(string serviceUrl, out _sSiteMetadata sSiteMetadata, out _sWebWithTime[] vWebs, out string strUsers, out string strGroups, out string[] vGroups)
        {
            uint _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetSite WebService", args0);

                _return = service.GetSite(out sSiteMetadata, out vWebs, out strUsers, out strGroups, out vGroups);

            
            }
            return _return;
        }
        /// <summary>
        /// strUrl is the address the service is asked about; it is separate from serviceUrl, which
        /// only selects the endpoint.
        /// </summary>
        public uint GetSiteAndWeb(string serviceUrl, string strUrl, out string strSite, out string strWeb)
        {
            uint _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetSiteAndWeb WebService", args0);

                _return = service.GetSiteAndWeb(strUrl, out strSite, out strWeb);

            
            }
            return _return;
        }
    }
}

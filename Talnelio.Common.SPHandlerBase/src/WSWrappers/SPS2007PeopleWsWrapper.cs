/*
 * Exposes two People web service operations. Each one opens a client through GetService for the
 * given endpoint, logs a debug line, forwards its arguments and disposes the client before
 * returning the array. GetService prefers Credentials over the network configuration's
 * TargetCredentials and caches the configuration's proxy in _proxy on first use. When the
 * parameterless constructor is used, Credentials or NetworkConfiguration must therefore be set
 * first.
 */
using Talnelio.Common.SPWebServicesHelper.WSWrappers;
using System;
using System.Net;

namespace Talnelio.Common.SPHandlerBase.WSWrappers
{
    public class SPS2007PeopleWsWrapper : WSWrapperBase
    {
        private SPNetworkConfiguration _config;
        private ICredentials _credentials;

        #region ctors

        public SPS2007PeopleWsWrapper()
        {
        }

        public SPS2007PeopleWsWrapper(SPNetworkConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            _config = config;
        }

        public SPNetworkConfiguration NetworkConfiguration
        {
            get { return _config; }
            set { _config = value; }
        }

        /// <summary>
        /// GetService caches the configuration's proxy here when this is null; setting it back to
        /// null forces a fresh lookup on the next call.
        /// </summary>
        private IWebProxy _proxy;
        public ICredentials Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }

        public IWebProxy Proxy
        {
            get { return _proxy; }
            set { _proxy = value; }
        }
        #endregion

        #region web proxy functions

        private SPWebServicesHelper.SPS2007PeopleWs.People GetService(string serviceUrl)
        {
            // Explicit Credentials win; the configuration's TargetCredentials is read only when
            // they are null.
            var credentials = _credentials ?? _config.TargetCredentials;
            var service = new SPWebServicesHelper.SPS2007PeopleWs.People(serviceUrl, credentials);
            if (service == null)
            {
                throw new Exception("Failed creating web service 'People'");
            }
            var uriProxy = _proxy;
            // A configuration proxy lookup happens only while no proxy is cached.
            if (_proxy == null && _config != null)
            {
                _proxy = _config.GetProxySettings();
                uriProxy = _proxy;
            }
            if (uriProxy != null)
            {
                service.Proxy = uriProxy;
            }
            return service;
        }
        #endregion

        #region web service functions

        /// <summary>
        /// principalKeys, principalType and addToUserInfoList go to the client unchanged, and the
        /// client's array is returned as is.
        /// </summary>
        public SPWebServicesHelper.SPS2007PeopleWs.PrincipalInfo[] ResolvePrincipals(string serviceUrl,
            string[] principalKeys,
            SPWebServicesHelper.SPS2007PeopleWs.SPPrincipalType principalType, bool addToUserInfoList)
        {
            SPWebServicesHelper.SPS2007PeopleWs.PrincipalInfo[] serviceResult;

            //since this is web service and object is proxy. I have dispose it explicitly 
            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling ResolvePrincipals WebService");
                serviceResult = instance.ResolvePrincipals(principalKeys, principalType, addToUserInfoList);
            }
            return serviceResult;
        }

        /// <summary>
        /// maxResults is forwarded without a range check, so any limit is applied by the service.
        /// </summary>
        public SPWebServicesHelper.SPS2007PeopleWs.PrincipalInfo[] SearchPrincipals(string serviceUrl, string searchText,
            int maxResults,
            SPWebServicesHelper.SPS2007PeopleWs.SPPrincipalType principalType)
        {
            SPWebServicesHelper.SPS2007PeopleWs.PrincipalInfo[] serviceResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling SearchPrincipals WebService");
                serviceResult = instance.SearchPrincipals(searchText, maxResults, principalType);
            }
            return serviceResult;

        }
        #endregion

    }
}

/*
 * Wraps the SiteData web service client, built from the SPS2003SiteDataWs types, with the same
 * per-call pattern as the other wrappers. GetService builds a client for the endpoint using
 * Credentials or the configuration's TargetCredentials, plus a proxy cached from the
 * configuration. Each method logs, makes one call, and disposes the client. Most methods return
 * the client's uint result and hand data back through out parameters, which the client call
 * assigns inside the using block before disposal. GetListItems instead returns a string, and
 * GetURLSegments a bool.
 */
using Talnelio.Common.SPWebServicesHelper.WSWrappers;
using System;
using System.Net;

namespace Talnelio.Common.SPHandlerBase.WSWrappers
{
    public class SPS2007SiteDataWsWrapper : WSWrapperBase
    {
        /// <summary>
        /// Source of fallback credentials and the proxy; null after the parameterless constructor.
        /// </summary>
        private SPNetworkConfiguration _config;
        private ICredentials _credentials;
        #region ctors

        /// <summary>
        /// Before any call, Credentials or NetworkConfiguration must be set, because GetService
        /// reads _config.TargetCredentials when no credentials are set.
        /// </summary>
        public SPS2007SiteDataWsWrapper()
        {
        }

        public SPS2007SiteDataWsWrapper(SPNetworkConfiguration config)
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
        /// Filled once from the configuration by GetService and reused afterwards; set it to null
        /// to make the next call look it up again.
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

        /// <summary>
        /// Returns an SPS2003SiteDataWs.SiteData client, as the declared type shows; callers
        /// dispose it.
        /// </summary>
        private SPWebServicesHelper.SPS2003SiteDataWs.SiteData GetService(string serviceUrl)
        {
            // Explicit Credentials take priority over the configuration's TargetCredentials.
            var credentials = _credentials ?? _config.TargetCredentials;
            var service = new SPWebServicesHelper.SPS2003SiteDataWs.SiteData(serviceUrl, credentials);
            if (service == null)
            {
                throw new Exception("Failed creating web service 'SiteData'");
            }
            var uriProxy = _proxy;
            // Only a missing proxy triggers the configuration lookup; if the lookup returns null,
            // it repeats on the next call.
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
        /// vLists is assigned by the client; the uint is returned unchanged with no interpretation
        /// here.
        /// </summary>
        public uint GetListCollection(string serviceUrl, out SPWebServicesHelper.SPS2003SiteDataWs._sList[] vLists)
        {
            uint serviceResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetListCollection WebService");
                serviceResult = instance.GetListCollection(out vLists);
            }
            return serviceResult;
        }

        /// <summary>
        /// strURL goes to the client, which fills the four out strings; the bool result is returned
        /// as is.
        /// </summary>
        public bool GetURLSegments(string serviceUrl, string strURL, out string strWebID, out string strBucketID,
            out string strListID,
            out string strItemID)
        {
            bool serviceResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetURLSegments WebService");
                serviceResult = instance.GetURLSegments(strURL, out strWebID, out strBucketID, out strListID,
                    out strItemID);
            }
            return serviceResult;
        }

        /// <summary>
        /// strFolderUrl is forwarded unchanged, and vUrls receives the client's array.
        /// </summary>
        public uint EnumerateFolder(string serviceUrl, string strFolderUrl, out SPWebServicesHelper.SPS2003SiteDataWs._sFPUrl[] vUrls)
        {
            uint serviceResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling EnumerateFolder WebService");
                serviceResult = instance.EnumerateFolder(strFolderUrl, out vUrls);
            }
            return serviceResult;
        }

        /// <summary>
        /// Takes list name and item ID as strings; vAttachments receives the client's string array.
        /// </summary>
        public uint GetAttachments(string serviceUrl, string strListName, string strItemId, out string[] vAttachments)
        {
            uint serviceResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetAttachments WebService");
                serviceResult = instance.GetAttachments(strListName, strItemId, out vAttachments);
            }
            return serviceResult;
        }

        /// <summary>
        /// strQuery and strViewFields are plain strings here, and uRowLimit is unsigned, so a
        /// negative limit cannot be passed.
        /// </summary>
        public string GetListItems(string serviceUrl, string strListName, string strQuery, string strViewFields, uint uRowLimit)
        {
            string serviceResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetListItems WebService");
                serviceResult = instance.GetListItems(strListName, strQuery, strViewFields, uRowLimit);
            }
            return serviceResult;

        }

        /// <summary>
        /// One client call fills both out values: the list metadata and its property array.
        /// </summary>
        public uint GetList(string serviceUrl, string strListName, out SPWebServicesHelper.SPS2003SiteDataWs._sListMetadata sListMetadata,
            out SPWebServicesHelper.SPS2003SiteDataWs._sProperty[] vProperties)
        {
            uint serviceResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetList WebService");
                serviceResult = instance.GetList(strListName, out sListMetadata, out vProperties);
            }
            return serviceResult;
        }

        /// <summary>
        /// Takes no argument besides serviceUrl; a single client call fills all seven out values.
        /// </summary>
        public uint GetWeb(string serviceUrl, out SPWebServicesHelper.SPS2003SiteDataWs._sWebMetadata sWebMetadata,
            out SPWebServicesHelper.SPS2003SiteDataWs._sWebWithTime[] vWebs,
            out SPWebServicesHelper.SPS2003SiteDataWs._sListWithTime[] vLists, out SPWebServicesHelper.SPS2003SiteDataWs._sFPUrl[] vFPUrls,
            out string strRoles, out string[] vRolesUsers, out string[] vRolesGroups)
        {
            uint serviceResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetWeb WebService");
                serviceResult = instance.GetWeb(out sWebMetadata, out vWebs, out vLists, out vFPUrls, out strRoles,
                    out vRolesUsers, out vRolesGroups);
            }
            return serviceResult;
        }

        /// <summary>
        /// Same shape as GetWeb, with five out values filled by one client call.
        /// </summary>
        public uint GetSite(string serviceUrl, out SPWebServicesHelper.SPS2003SiteDataWs._sSiteMetadata sSiteMetadata,
            out SPWebServicesHelper.SPS2003SiteDataWs._sWebWithTime[] vWebs,
            out string strUsers, out string strGroups, out string[] vGroups)
        {
            uint serviceResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetSite WebService");
                serviceResult = instance.GetSite(out sSiteMetadata, out vWebs, out strUsers, out strGroups,
                    out vGroups);
            }
            return serviceResult;
        }

        /// <summary>
        /// strUrl goes to the client, which fills strSite and strWeb through the out parameters.
        /// </summary>
        public uint GetSiteAndWeb(string serviceUrl, string strUrl, out string strSite, out string strWeb)
        {
            uint serviceResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetSiteAndWeb WebService");
                serviceResult = instance.GetSiteAndWeb(strUrl, out strSite, out strWeb);
            }
            return serviceResult;
        }

        #endregion

    }
}

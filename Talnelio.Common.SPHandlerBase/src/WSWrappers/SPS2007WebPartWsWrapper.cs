using System;
using System.Net;
using System.Web.Services.Protocols;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.SPWebServicesHelper.SPS2007WebPartWs;
using Talnelio.Common.SPWebServicesHelper.WSWrappers;

namespace Talnelio.Common.SPHandlerBase.WSWrappers
{
    /// <summary>
    /// Wrapper around the WebPartPages Web Service
    /// </summary>
    public class SPS2007WebPartWsWrapper : WSWrapperBase
    {
        /// <summary>
        /// Serivce network configuration object
        /// </summary>
        private SPNetworkConfiguration _config;
        /// <summary>
        /// Override network configuration target credentials
        /// </summary>
        private ICredentials _credentials;
        /// <summary>
        /// Override network configuration proxy settings
        /// </summary>
        private IWebProxy _proxy;

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public SPS2007WebPartWsWrapper() {}

        /// <summary>
        /// Constructor with network configuration
        /// </summary>
        /// <param name="config"></param>
        public SPS2007WebPartWsWrapper(SPNetworkConfiguration config)
        {
            // Rejecting null here keeps GetService from failing later on the credential or proxy
            // lookup for instances built this way.
            if (config == null) { throw new ArgumentNullException("config"); }

            _config = config;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the network configuration
        /// </summary>
        public SPNetworkConfiguration NetworkConfiguration
        {
            get { return _config; }
            // Setting null is allowed, but then GetService needs a Credentials override, or it
            // throws.
            set { _config = value; }
        }
        /// <summary>
        /// Gets or sets the credentials
        /// </summary>
        public ICredentials Credentials
        {
            get { return _credentials; }
            // Overrides the configuration's target credentials for every later call made through
            // this instance.
            set { _credentials = value; }
        }
        /// <summary>
        /// Gets or sets the proxy settings
        /// </summary>
        public IWebProxy Proxy
        {
            get { return _proxy; }
            // Once a proxy has been taken from the configuration, this property returns that
            // cached value, not null.
            set { _proxy = value; }
        }
        #endregion

        #region Misc Helper

        /// <summary>
        /// Get service instance
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <returns></returns>
        private WebPartPagesWebService GetService(string serviceUrl)
        {
            // The per-instance Credentials override wins over the configuration; with no override
            // and no configuration (default constructor), this line throws NullReferenceException,
            // so set NetworkConfiguration or Credentials before any call.
            ICredentials cred = _credentials ?? _config.TargetCredentials;

            var service = new WebPartPagesWebService(serviceUrl, cred);

            // A constructor call never yields null in C#, so this branch does not run;
            // construction failures surface as exceptions from the constructor itself.
            if (service == null)
            {
                throw new Exception("Failed creating web service 'WebPartPagesWebService'");
            }

            // An explicit Proxy override always takes precedence; the configuration is consulted
            // only when no proxy has been set.
            IWebProxy proxy = _proxy;

            if (proxy == null && _config != null)
            {
                // The proxy read from the configuration is cached in _proxy, so later calls reuse
                // it and never re-read the configuration, even if NetworkConfiguration is replaced
                // afterwards. Clear Proxy to force a fresh read.
                proxy = _proxy = _config.GetProxySettings();
            }

            // When neither an override nor a configuration supplies a proxy, the service keeps
            // whatever default proxy it was created with.
            if (proxy != null) { service.Proxy = proxy; }

            return service;
        }                

        #endregion
                       
        #region WebService Calls

        /// <summary>
        /// Gets the web part page document
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="documentName"></param>
        /// <returns></returns>
        public string GetWebPartPageDocument(string serviceUrl, string documentName)
        {
            string output;
            
            // Each call builds a fresh service instance and disposes it when the call ends, so no
            // connection state is shared between calls.
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling GetWebPartPageDocument WebService");
                // Exceptions from the service, such as SOAP faults, propagate to the caller
                // unchanged; the log line above is written before the request, so it appears even
                // when the call fails.
                output = ws.GetWebPartPageDocument(documentName);
            }
            return output;
        }

        /// <summary>
        /// Gets the web partpage
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="documentName"></param>
        /// <param name="behavior"></param>
        /// <returns></returns>
        public string GetWebPartPage(string serviceUrl, string documentName, SPWebServiceBehavior behavior)
        {
            string output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling GetWebPartPage WebService");
                // The behavior value is passed straight through to the service and selects its
                // response mode.
                output = ws.GetWebPartPage(documentName, behavior);
            }
            return output;
        }

        /// <summary>
        /// Renders a webpart for edit
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="webPartXml"></param>
        /// <returns></returns>
        public string RenderWebPartForEdit(string serviceUrl, string webPartXml)
        {
            string output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling RenderWebPartForEdit WebService");
                output = ws.RenderWebPartForEdit(webPartXml);
            }
            return output;
        }

        /// <summary>
        /// Gets XML data from Data Source Control
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="queryXml"></param>
        /// <returns></returns>
        public string GetXmlDataFromDataSource(string serviceUrl, string queryXml)
        {
            string output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling GetXmlDataFromDataSource WebService");
                output = ws.GetXmlDataFromDataSource(queryXml);
            }
            return output;
        }

        /// <summary>
        /// Gets Form Capability from Data Source Control XML
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="dscXml"></param>
        /// <returns></returns>
        public string GetFormCapabilityFromDataSourceControl(string serviceUrl, string dscXml)
        {
            string output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling GetFormCapabilityFromDataSourceControl WebService");
                output = ws.GetFormCapabilityFromDataSourceControl(dscXml);
            }
            return output;
        }

        /// <summary>
        /// Gets data from Data Source Control
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="dscXml"></param>
        /// <param name="contextUrl"></param>
        /// <returns></returns>
        public string GetDataFromDataSourceControl(string serviceUrl, string dscXml, string contextUrl)
        {
            string output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling GetDataFromDataSourceControl WebService");
                output = ws.GetDataFromDataSourceControl(dscXml, contextUrl);
            }
            return output;
        }

        /// <summary>
        /// Fetches custom workflow actions
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <returns></returns>
        public string FetchLegalWorkflowActions(string serviceUrl)
        {
            string output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling FetchLegalWorkflowActions WebService");
                output = ws.FetchLegalWorkflowActions();
            }
            return output;
        }

        /// <summary>
        /// Validates workflow markup and creates support objects
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="workflowMarkupText"></param>
        /// <param name="rulesText"></param>
        /// <param name="configBlob"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public string ValidateWorkflowMarkupAndCreateSupportObjects(string serviceUrl, string workflowMarkupText, string rulesText, string configBlob, string flag)
        {
            string output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling ValidateWorkflowMarkupAndCreateSupportObjects WebService");
                // All four markup arguments are forwarded unchanged; any validation of them
                // happens on the server.
                output = ws.ValidateWorkflowMarkupAndCreateSupportObjects(workflowMarkupText, rulesText, configBlob, flag);
            }
            return output;
        }

        /// <summary>
        /// Associates workflow markup
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="configUrl"></param>
        /// <param name="configVersion"></param>
        /// <returns></returns>
        public string AssociateWorkflowMarkup(string serviceUrl, string configUrl, string configVersion)
        {
            string output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling AssociateWorkflowMarkup WebService");
                output = ws.AssociateWorkflowMarkup(configUrl, configVersion);
            }
            return output;
        }

        /// <summary>
        /// Removes workflow association
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="configUrl"></param>
        /// <param name="configVersion"></param>
        /// <returns></returns>
        public string RemoveWorkflowAssociation(string serviceUrl, string configUrl, string configVersion)
        {
            string output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling RemoveWorkflowAssociation WebService");
                output = ws.RemoveWorkflowAssociation(configUrl, configVersion);
            }
            return output;
        }

        /// <summary>
        /// Converts a webpart format
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="inputFormat"></param>
        /// <param name="formatConversionOption"></param>
        /// <returns></returns>
        public string ConvertWebPartFormat(string serviceUrl, string inputFormat, FormatConversionOption formatConversionOption)
        {
            string output;

            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling ConvertWebPartFormat WebService");
                // The conversion option is forwarded as given; this wrapper does not check the
                // input format against it.
                output = ws.ConvertWebPartFormat(inputFormat, formatConversionOption);
            }
            return output;
        }

        /// <summary>
        /// Gets assembly meta data
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="assemblyName"></param>
        /// <param name="baseTypes"></param>
        /// <returns></returns>
        public string GetAssemblyMetaData(string serviceUrl, string assemblyName, string baseTypes)
        {
            string output;

            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling GetAssemblyMetaData WebService");
                output = ws.GetAssemblyMetaData(assemblyName, baseTypes);
            }
            return output;
        }

        /// <summary>
        /// Gets binding resource data
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="ResourceName"></param>
        /// <returns></returns>
        public string GetBindingResourceData(string serviceUrl, string ResourceName)
        {
            string output;

            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling GetBindingResourceData WebService");
                // The parameter is passed as is; its casing differs from the other parameters but
                // it has no other effect.
                output =  ws.GetBindingResourceData(ResourceName);
            }
            return output;
        }

        /// <summary>
        /// Executes proxy updates
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="updateData"></param>
        /// <returns></returns>
        public string ExecuteProxyUpdates(string serviceUrl, string updateData)
        {
            string output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling ExecuteProxyUpdates WebService");
                output = ws.ExecuteProxyUpdates(updateData);
            }
            return output;
        }

        /// <summary>
        /// Adds a web part to zone
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="pageUrl"></param>
        /// <param name="webPartXml"></param>
        /// <param name="storage"></param>
        /// <param name="zoneId"></param>
        /// <param name="zoneIndex"></param>
        /// <returns></returns>
        public Guid AddWebPartToZone(string serviceUrl, string pageUrl, string webPartXml, 
                                Storage storage, string zoneId, int zoneIndex)
        {
            Guid output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling AddWebPartToZone WebService");
                // The returned Guid is the storage key the server assigns; keep it for GetWebPart,
                // SaveWebPart and DeleteWebPart on the same page.
                output = ws.AddWebPartToZone(pageUrl, webPartXml, storage, zoneId, zoneIndex);
            }
            return output;
        }

        /// <summary>
        /// Adds a web part
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="pageUrl"></param>
        /// <param name="webPartXml"></param>
        /// <param name="storage"></param>
        /// <returns></returns>
        public Guid AddWebPart(string serviceUrl, string pageUrl, string webPartXml, Storage storage)
        {
            Guid output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling AddWebPart WebService");
                // Like AddWebPartToZone but with no zone id or index, so placement is left to the
                // server.
                output = ws.AddWebPart(pageUrl, webPartXml, storage);
            }
            return output;
        }

        /// <summary>
        /// Gets a web part
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="pageurl"></param>
        /// <param name="storageKey"></param>
        /// <param name="storage"></param>
        /// <returns></returns>
        public string GetWebPart(string serviceUrl, string pageurl, Guid storageKey, Storage storage)
        {
            string output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling GetWebPart WebService");
                // The storageKey must come from an earlier add or property query against the same
                // page and storage.
                output = ws.GetWebPart(pageurl, storageKey, storage);
            }
            return output;
        }

        /// <summary>
        /// Gets a web part (method 2)
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="pageurl"></param>
        /// <param name="storageKey"></param>
        /// <param name="storage"></param>
        /// <param name="behavior"></param>
        /// <returns></returns>
        public string GetWebPart2(string serviceUrl, string pageurl, Guid storageKey, Storage storage, 
                                SPWebServiceBehavior behavior)
        {
            string output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling GetWebPart2 WebService");
                output = ws.GetWebPart2(pageurl, storageKey, storage, behavior);
            }
            return output;
        }

        /// <summary>
        /// Gets custom control list
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <returns></returns>
        public XmlNode GetCustomControlList(string serviceUrl)
        {
            XmlNode output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling GetCustomControlList WebService");
                // The returned XmlNode is still usable after the service instance is disposed,
                // because it is held in memory.
                output = ws.GetCustomControlList();
            }
            return output;
        }

        /// <summary>
        /// Gets safe assembly info
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <returns></returns>
        public XmlNode GetSafeAssemblyInfo(string serviceUrl)
        {
            XmlNode output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling GetSafeAssemblyInfo WebService");
                output = ws.GetSafeAssemblyInfo();
            }
            return output;
        }

        /// <summary>
        /// Gets web part properties
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="pageUrl"></param>
        /// <param name="storage"></param>
        /// <returns></returns>
        public XmlNode GetWebPartProperties(string serviceUrl, string pageUrl, Storage storage)
        {
            XmlNode output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling GetWebPartProperties WebService");
                output = ws.GetWebPartProperties(pageUrl, storage);
            }
            return output;
        }

        /// <summary>
        /// Gets web part properties (method 2)
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="pageUrl"></param>
        /// <param name="storage"></param>
        /// <param name="behavior"></param>
        /// <returns></returns>
        public XmlNode GetWebPartProperties2(string serviceUrl, string pageUrl, Storage storage, 
                                            SPWebServiceBehavior behavior)
        {
            XmlNode output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling GetWebPartProperties2 WebService");
                output = ws.GetWebPartProperties2(pageUrl, storage, behavior);
            }
            return output;
        }

        /// <summary>
        /// Saves a web part
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="pageUrl"></param>
        /// <param name="storageKey"></param>
        /// <param name="webPartXml"></param>
        /// <param name="storage"></param>
        public void SaveWebPart(string serviceUrl, string pageUrl, Guid storageKey, string webPartXml, 
                                Storage storage)
        {
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling SaveWebPart WebService");
                // No result is returned; failure is only reported through an exception from the
                // service call.
                ws.SaveWebPart(pageUrl, storageKey, webPartXml, storage);
            }
        }

        /// <summary>
        /// Saves a web part (method 2)
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="pageUrl"></param>
        /// <param name="storageKey"></param>
        /// <param name="webPartXml"></param>
        /// <param name="storage"></param>
        /// <param name="allowTypeChange"></param>
        public void SaveWebPart2(string serviceUrl, string pageUrl, Guid storageKey, string webPartXml, 
                                Storage storage, bool allowTypeChange)
        {
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling SaveWebPart2 WebService");
                // The allowTypeChange flag is forwarded to the server; it is the only difference
                // from SaveWebPart.
                ws.SaveWebPart2(pageUrl, storageKey, webPartXml, storage, allowTypeChange);
            }
        }

        /// <summary>
        /// Deletes a web part
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="pageUrl"></param>
        /// <param name="storageKey"></param>
        /// <param name="storage"></param>
        public void DeleteWebPart(string serviceUrl, string pageUrl, Guid storageKey, Storage storage)
        {
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling DeleteWebPart WebService");
                // Deletion is identified only by page, key and storage, so a wrong key acts on
                // whatever part has that key.
                ws.DeleteWebPart(pageUrl, storageKey, storage);
            }
        }

        /// <summary>
        /// Gets connection info
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="sourcePageUrl"></param>
        /// <param name="sourcePageContents"></param>
        /// <param name="providerPartID"></param>
        /// <param name="lcid"></param>
        /// <returns></returns>
        public string GetWebPartPageConnectionInfo(string serviceUrl, string sourcePageUrl, string sourcePageContents, 
                                                    string providerPartID, string lcid)
        {
            string output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling GetWebPartPageConnectionInfo WebService");
                // The lcid is passed as a string, not a number, matching the service signature.
                output = ws.GetWebPartPageConnectionInfo(sourcePageUrl, sourcePageContents, providerPartID, lcid);
            }
            return output;
        }

        /// <summary>
        /// Gets web part cross-page compatibility
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="sourcePageUrl"></param>
        /// <param name="sourcePageContents"></param>
        /// <param name="targetPageUrl"></param>
        /// <param name="targetPageContents"></param>
        /// <param name="providerPartID"></param>
        /// <param name="lcid"></param>
        /// <returns></returns>
        public string GetWebPartCrossPageCompatibility(string serviceUrl, string sourcePageUrl, string sourcePageContents, 
                                                        string targetPageUrl, string targetPageContents, string providerPartID, 
                                                        string lcid)
        {
            string output;
            
            using (WebPartPagesWebService ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Verbose, Constants.MANAGERLOG, "Calling GetWebPartCrossPageCompatibility WebService");
                // Both source and target page contents are sent in full with the request, so
                // request size grows with both pages.
                output = ws.GetWebPartCrossPageCompatibility(sourcePageUrl, sourcePageContents, targetPageUrl, targetPageContents, providerPartID, lcid);
            }
            return output;
        }

        #endregion
    }
}

/*
 * Wraps the Lists web service client. Each public method builds a fresh client for the given
 * endpoint URL, logs a debug line, forwards its arguments unchanged, and disposes the client
 * before returning the result. GetService is the one place where credentials and proxy are chosen.
 * Explicitly set Credentials win over the network configuration's TargetCredentials, and a proxy
 * from the configuration is fetched once and cached in the Proxy field. With the parameterless
 * constructor, Credentials or NetworkConfiguration must be set before the first call. Only these
 * three fields are shared between calls, and exceptions from the service reach the caller after
 * the client is disposed.
 */
using Talnelio.Common.SPWebServicesHelper.WSWrappers;
using System;
using System.Net;
using System.Xml;

namespace Talnelio.Common.SPHandlerBase.WSWrappers
{
    public class SPS2007ListsWsWrapper : WSWrapperBase
    {
        /// <summary>
        /// Supplies fallback credentials and proxy settings to GetService; it stays null after the
        /// parameterless constructor until NetworkConfiguration is set.
        /// </summary>
        private SPNetworkConfiguration _config;
        /// <summary>
        /// When non-null, this takes priority over _config.TargetCredentials. GetService reads it
        /// anew on each call, so a change applies to the next request.
        /// </summary>
        private ICredentials _credentials;
        #region ctors

        /// <summary>
        /// Leaves every field null. Before any service call, Credentials or NetworkConfiguration
        /// must be assigned, because GetService reads _config.TargetCredentials whenever
        /// _credentials is null.
        /// </summary>
        public SPS2007ListsWsWrapper()
        {
        }

        /// <summary>
        /// Rejects null so that the credential fallback and proxy lookup in GetService have a
        /// configuration to read.
        /// </summary>
        public SPS2007ListsWsWrapper(SPNetworkConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            _config = config;
        }

        /// <summary>
        /// The setter takes null without a check; after that, calls need Credentials set. A proxy
        /// already cached from an earlier configuration stays in use until Proxy is set to null.
        /// </summary>
        public SPNetworkConfiguration NetworkConfiguration
        {
            get { return _config; }
            set { _config = value; }
        }

        /// <summary>
        /// Either set by the caller or filled lazily by GetService from _config.GetProxySettings().
        /// Once it is non-null, the configuration is no longer consulted for a proxy.
        /// </summary>
        private IWebProxy _proxy;
        public ICredentials Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }

        /// <summary>
        /// Assigning a proxy here overrides the configuration's, and assigning null makes the next
        /// GetService call ask the configuration again. For example, after a first call caches
        /// proxy A from the configuration, this getter returns A.
        /// </summary>
        public IWebProxy Proxy
        {
            get { return _proxy; }
            set { _proxy = value; }
        }
        #endregion

        #region web proxy functions

        /// <summary>
        /// Builds a new client for serviceUrl on every call; the caller owns it and disposes it
        /// with using.
        /// </summary>
        private SPWebServicesHelper.SPS2007ListsWs.Lists GetService(string serviceUrl)
        {
            // Explicit credentials win; the configuration's TargetCredentials is used only when
            // none are set.
            var credentials = _credentials ?? _config.TargetCredentials;
            var service = new SPWebServicesHelper.SPS2007ListsWs.Lists(serviceUrl, credentials);
            if (service == null)
            {
                throw new Exception("Failed creating web service 'Lists'");
            }
            var uriProxy = _proxy;
            // Fetches the configuration's proxy only when none is cached, and stores it in _proxy
            // so later calls skip the lookup. A null result leaves _proxy null, so the lookup
            // repeats next time.
            if (_proxy == null && _config != null)
            {
                _proxy = _config.GetProxySettings();
                uriProxy = _proxy;
            }
            // With no proxy from either source, the client's Proxy property is left untouched.
            if (uriProxy != null)
            {
                service.Proxy = uriProxy;
            }
            return service;
        }
        #endregion

        #region web service functions
        /// <summary>
        /// Every public method below follows the same steps: get a new client from GetService,
        /// write a debug log line, make one forwarded call, dispose the client, and return the
        /// captured result.
        /// </summary>
        public XmlNode GetList(string serviceUrl, string listName)
        {
            XmlNode xmlNode;
            // The result goes into a local declared outside the using block, so the client is
            // disposed before the method returns.
            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetList WebService");
                xmlNode = instance.GetList(listName);
            }
            return xmlNode;
        }

        /// <summary>
        /// Both names are forwarded as given; this method makes no null or empty check.
        /// </summary>
        public XmlNode GetListAndView(string serviceUrl, string listName, string viewName)
        {
            XmlNode xmlNode;
            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetListAndView WebService");
                xmlNode = instance.GetListAndView(listName, viewName);
            }
            return xmlNode;
        }

        /// <summary>
        /// Returns nothing, so finishing without an exception from the call is the only sign of
        /// success.
        /// </summary>
        public void DeleteList(string serviceUrl, string listName)
        {

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling DeleteList WebService");
                instance.DeleteList(listName);

            }

        }

        /// <summary>
        /// templateID is passed through as an int with no range check here.
        /// </summary>
        public XmlNode AddList(string serviceUrl, string listName, string description, int templateID)
        {
            XmlNode xmlNode;


            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling AddList WebService");
                xmlNode = instance.AddList(listName, description, templateID);

            }
            return xmlNode;
        }

        /// <summary>
        /// Like AddList, but also forwards the featureID Guid ahead of templateID, in the client's
        /// parameter order.
        /// </summary>
        public XmlNode AddListFromFeature(string serviceUrl, string listName, string description, Guid featureID, int templateID)
        {
            XmlNode xmlNode;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling AddListFromFeature WebService");
                xmlNode = instance.AddListFromFeature(listName, description, featureID, templateID);

            }
            return xmlNode;

        }

        /// <summary>
        /// listProperties and the three field nodes are forwarded in the order received, with
        /// listVersion last.
        /// </summary>
        public XmlNode UpdateList(string serviceUrl, string listName, XmlNode listProperties, XmlNode newFields,
            XmlNode updateFields, XmlNode deleteFields, string listVersion)
        {
            XmlNode nodeResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling UpdateList WebService");
                nodeResult = instance.UpdateList(listName, listProperties, newFields, updateFields,
                    deleteFields, listVersion);

            }
            return nodeResult;

        }

        /// <summary>
        /// Needs only the endpoint URL; the returned node comes straight from the client.
        /// </summary>
        public XmlNode GetListCollection(string serviceUrl)
        {
            XmlNode serviceResult;
            //since this is web service and object is proxy. I have dispose it explicitly 
            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetListCollection WebService");
                serviceResult = instance.GetListCollection();
            }

            return serviceResult;
        }

        /// <summary>
        /// rowLimit is a string and webID is forwarded as is; neither is parsed or validated here.
        /// </summary>
        public XmlNode GetListItems(string serviceUrl, string listName, string viewName, XmlNode query, XmlNode viewFields,
            string rowLimit, XmlNode queryOptions, string webID)
        {
            XmlNode xmlNodeResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetListItems WebService");
                xmlNodeResult = instance.GetListItems(listName, viewName, query, viewFields, rowLimit, queryOptions, webID);

            }
            return xmlNodeResult;
        }

        /// <summary>
        /// since is passed as a string, so any date formatting is left to the caller.
        /// </summary>
        public XmlNode GetListItemChanges(string serviceUrl, string listName, XmlNode viewFields, string since,
            XmlNode contains)
        {
            XmlNode xmlNodeResult;
            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetListItemChanges WebService");
                xmlNodeResult = instance.GetListItemChanges(listName, viewFields, since, contains);
            }

            return xmlNodeResult;
        }

        /// <summary>
        /// All eight arguments after serviceUrl reach the client in declared order, ending with
        /// changeToken and contains.
        /// </summary>
        public XmlNode GetListItemChangesSinceToken(string serviceUrl, string listName,
            string viewName, XmlNode query, XmlNode viewFields,
            string rowLimit, XmlNode queryOptions,
            string changeToken, XmlNode contains)
        {
            XmlNode xmlNodeResult;
            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetListItemChangesSinceToken WebService");
                xmlNodeResult = instance.GetListItemChangesSinceToken(listName, viewName, query, viewFields,
                    rowLimit, queryOptions, changeToken, contains);

            }
            return xmlNodeResult;

        }

        /// <summary>
        /// Updates the list items.
        /// </summary>
        /// <param name="serviceUrl">The service URL.</param>
        /// <param name="listName">web service property</param>
        /// <param name="updates">The updates.</param>
        public XmlNode UpdateListItems(string serviceUrl, string listName, XmlNode updates)
        {
            XmlNode xmlnUpdated;
            // updates is sent unchanged; this wrapper neither builds nor inspects it.
            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling UpdateListItems WebService");
                xmlnUpdated = instance.UpdateListItems(listName, updates);

            }
            return xmlnUpdated;
        }

        /// <summary>
        /// Adds the discussion board item.
        /// </summary>
        /// <param name="serviceUrl">The service URL.</param>
        /// <param name="listName">web service parameter</param>
        /// <param name="message">The message.</param>
        public XmlNode AddDiscussionBoardItem(string serviceUrl, string listName, byte[] message)
        {
            XmlNode xmlNodeResult;

            // message is a byte array forwarded with no encoding step or size check.
            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling AddDiscussionBoardItem WebService");
                xmlNodeResult = instance.AddDiscussionBoardItem(listName, message);

            }
            return xmlNodeResult;
        }

        /// <summary>
        /// Takes the list and item identifiers as strings plus a field name, not a list name; all
        /// three are forwarded unchanged.
        /// </summary>
        public XmlNode GetVersionCollection(string serviceUrl, string strlistID, string strlistItemID, string strFieldName)
        {
            XmlNode xmlNode;
            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetVersionCollection WebService");
                xmlNode = instance.GetVersionCollection(strlistID, strlistItemID, strFieldName);

            }
            return xmlNode;

        }

        /// <summary>
        /// Returns the client's string result rather than a node; the attachment bytes are sent as
        /// given.
        /// </summary>
        public string AddAttachment(string serviceUrl, string listName, string listItemID, string fileName, byte[] attachment)
        {
            string strResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling AddAttachment WebService");
                strResult = instance.AddAttachment(listName, listItemID, fileName, attachment);

            }

            return strResult;
        }

        public XmlNode GetAttachmentCollection(string serviceUrl, string listName, string listItemID)
        {
            XmlNode xmlNodeResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetAttachmentCollection WebService");
                xmlNodeResult = instance.GetAttachmentCollection(listName, listItemID);

            }

            return xmlNodeResult;
        }

        /// <summary>
        /// Returns nothing, like DeleteList; url is forwarded unchanged together with the list and
        /// item identifiers.
        /// </summary>
        public void DeleteAttachment(string serviceUrl, string listName, string listItemID, string url)
        {
            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling DeleteAttachment WebService");
                instance.DeleteAttachment(listName, listItemID, url);

            }

        }

        /// <summary>
        /// Returns the client's bool unchanged; checkoutToLocal and lastmodified stay strings and
        /// are not parsed here.
        /// </summary>
        public bool CheckOutFile(string serviceUrl, string pageUrl, string checkoutToLocal, string lastmodified)
        {
            bool bResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling CheckOutFile WebService");
                bResult = instance.CheckOutFile(pageUrl, checkoutToLocal, lastmodified);

            }

            return bResult;
        }

        /// <summary>
        /// Needs only the page URL besides the endpoint, and returns the client's bool as is.
        /// </summary>
        public bool UndoCheckOut(string serviceUrl, string pageUrl)
        {
            bool bResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling UndoCheckOut WebService");
                bResult = instance.UndoCheckOut(pageUrl);

            }
            return bResult;
        }

        /// <summary>
        /// CheckinType is forwarded as a string; no conversion happens here.
        /// </summary>
        public bool CheckInFile(string serviceUrl, string pageUrl, string comment, string CheckinType)
        {
            bool bResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling CheckInFile WebService");
                bResult = instance.CheckInFile(pageUrl, comment, CheckinType);

            }
            return bResult;
        }

        /// <summary>
        /// Plural form of the content type lookup; contentTypeId is passed through alongside
        /// listName.
        /// </summary>
        public XmlNode GetListContentTypes(string serviceUrl, string listName, string contentTypeId)
        {
            XmlNode xmlnResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetListContentTypes WebService");
                xmlnResult = instance.GetListContentTypes(listName, contentTypeId);
            }
            return xmlnResult;
        }

        /// <summary>
        /// Singular counterpart of GetListContentTypes, taking the same arguments.
        /// </summary>
        public XmlNode GetListContentType(string serviceUrl, string listName, string contentTypeId)
        {
            XmlNode xmlnResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetListContentType WebService");
                xmlnResult = instance.GetListContentType(listName, contentTypeId);
            }
            return xmlnResult;
        }//GetListContentType

        /// <summary>
        /// Returns a string from the client, unlike the other content type methods here, which
        /// return nodes.
        /// </summary>
        public string CreateContentType(string serviceUrl, string listName, string displayName, string parentType,
            XmlNode fields, XmlNode contentTypeProperties, string addToView)
        {
            string strResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling CreateContentType WebService");
                strResult = instance.CreateContentType(listName, displayName, parentType, fields, contentTypeProperties, addToView);

            }
            return strResult;

        }
        /// <summary>
        /// Uses the same field-node arguments as UpdateList, with addToView forwarded last.
        /// </summary>
        public XmlNode UpdateContentType(string serviceUrl, string listName, string contentTypeId, XmlNode contentTypeProperties,
            XmlNode newFields, XmlNode updateFields, XmlNode deleteFields, string addToView)
        {
            XmlNode xmlnResult;

            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling UpdateContentType WebService");
                xmlnResult = instance.UpdateContentType(listName, contentTypeId, contentTypeProperties, newFields,
                    updateFields, deleteFields, addToView);

            }
            return xmlnResult;
        }
        /// <summary>
        /// Forwards listName and contentTypeId and returns the client's node unchanged.
        /// </summary>
        public XmlNode DeleteContentType(string serviceUrl, string listName, string contentTypeId)
        {
            XmlNode xmlNodeResult;
            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling DeleteContentType WebService");
                xmlNodeResult = instance.DeleteContentType(listName, contentTypeId);
            }
            return xmlNodeResult;
        }//DeleteContentType

        /// <summary>
        /// Acts on the content type identified by contentTypeId; newDocument is forwarded
        /// unchanged.
        /// </summary>
        public XmlNode UpdateContentTypeXmlDocument(string serviceUrl, string listName, string contentTypeId, XmlNode newDocument)
        {
            XmlNode xmlnResult;
            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling UpdateContentTypeXmlDocument WebService");
                xmlnResult = instance.UpdateContentTypeXmlDocument(listName, contentTypeId, newDocument);

            }
            return xmlnResult;
        }

        /// <summary>
        /// Takes no contentTypeId; only listName and newDocument are forwarded.
        /// </summary>
        public XmlNode UpdateContentTypesXmlDocument(string serviceUrl, string listName, XmlNode newDocument)
        {
            XmlNode xmlnResult;
            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling UpdateContentTypesXmlDocument WebService");
                xmlnResult = instance.UpdateContentTypesXmlDocument(listName, newDocument);
            }
            return xmlnResult;
        }

        /// <summary>
        /// documentUri is forwarded unchanged after listName and contentTypeId.
        /// </summary>
        public XmlNode DeleteContentTypeXmlDocument(string serviceUrl, string listName, string contentTypeId, string documentUri)
        {
            XmlNode xmlnResult;
            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling DeleteContentTypeXmlDocument WebService");
                xmlnResult = instance.DeleteContentTypeXmlDocument(listName, contentTypeId, documentUri);
            }
            return xmlnResult;
        }

        /// <summary>
        /// serviceUrl only selects the endpoint; webUrl is a separate argument passed to the client
        /// ahead of contentTypeId and listName.
        /// </summary>
        public XmlNode ApplyContentTypeToList(string serviceUrl, string webUrl, string contentTypeId, string listName)
        {
            XmlNode xmlnResult;
            using (var instance = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling ApplyContentTypeToList WebService");
                xmlnResult = instance.ApplyContentTypeToList(webUrl, contentTypeId, listName);
            }
            return xmlnResult;
        }

        #endregion
    }
}

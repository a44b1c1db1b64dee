using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPWebServicesHelper.WSWrappers;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Wraps SharePoint 2003's Lists web service (_vti_bin/Lists.asmx) as SPHandlerBase's wrappers
    /// wrap the others: each call builds a client with the configuration's target credentials and
    /// proxy, makes one request and disposes the client.
    /// </summary>
    public class SPS2003ListsWsWrapper : WSWrapperBase
    {
        private readonly SPNetworkConfiguration _config;

        public SPS2003ListsWsWrapper(SPNetworkConfiguration config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            _config = config;
        }

        /// <summary>
        /// Sends a Batch of list item commands to the Lists service at serviceUrl; returns its Results.
        /// </summary>
        public XmlNode UpdateListItems(string serviceUrl, string listName, XmlNode updates)
        {
            using (var service = new ListsSoapClient(serviceUrl, _config.TargetCredentials))
            {
                IWebProxy proxy = _config.GetProxySettings();
                if (proxy != null)
                    service.Proxy = proxy;
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling UpdateListItems WebService");
                return service.UpdateListItems(listName, updates);
            }
        }

        [WebServiceBinding(Name = "ListsSoap", Namespace = Ns)]
        private class ListsSoapClient : SoapHttpClientProtocol
        {
            private const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

            public ListsSoapClient(string url, ICredentials credentials)
            {
                this.Url = url;
                this.Credentials = credentials;
            }

            [SoapDocumentMethod(Ns + "UpdateListItems", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public XmlNode UpdateListItems(string listName, XmlNode updates)
            {
                object[] results = this.Invoke("UpdateListItems", new object[] { listName, updates });
                return (XmlNode)results[0];
            }
        }
    }

    /// <summary>
    /// SharePoint 2003's Permissions web service; the manager holds one, none of its calls is in the
    /// first commit.
    /// </summary>
    public class SPS2003PermissionsWsWrapper : WSWrapperBase
    {
        public SPS2003PermissionsWsWrapper(SPNetworkConfiguration config)
        {
        }
    }

    /// <summary>
    /// SharePoint 2003's Admin web service (Central Administration); none of its calls is in the
    /// first commit.
    /// </summary>
    public class SPS2003AdminWsWrapper : WSWrapperBase
    {
        public SPS2003AdminWsWrapper(SPNetworkConfiguration config)
        {
        }
    }

    /// <summary>
    /// SharePoint Portal Server 2003's Area web service; none of its calls is in the first commit.
    /// </summary>
    public class SPS2003AreaServiceWsWrapper : WSWrapperBase
    {
        public SPS2003AreaServiceWsWrapper(SPNetworkConfiguration config)
        {
        }
    }
}

namespace Talnelio.Common.SPWebServicesHelper.SPS2003AreaServiceWs
{
    /// <summary>
    /// An area listing as the Area web service sends it; its members are not in the first commit.
    /// </summary>
    public class AreaListingData
    {
    }
}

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
    public partial class SPS2003ListsWsWrapper : WSWrapperBase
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
            return Call(serviceUrl, "UpdateListItems", listName, updates);
        }

        /// <summary>The lists of the web (a Lists element, one List element each).</summary>
        public XmlNode GetListCollection(string serviceUrl)
        {
            return Call(serviceUrl, "GetListCollection");
        }

        /// <summary>The list's schema: its List element with its Fields.</summary>
        public XmlNode GetList(string serviceUrl, string listName)
        {
            return Call(serviceUrl, "GetList", listName);
        }

        /// <summary>The list's items that the query selects, as rows (listitems/rs:data/z:row).</summary>
        public XmlNode GetListItems(string serviceUrl, string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions)
        {
            return Call(serviceUrl, "GetListItems", listName, viewName, query, viewFields, rowLimit, queryOptions);
        }

        /// <summary>Changes the list's properties (a List element's attributes) and fields; returns the list's schema.</summary>
        public XmlNode UpdateList(string serviceUrl, string listName, XmlNode listProperties, XmlNode newFields, XmlNode updateFields, XmlNode deleteFields, string listVersion)
        {
            return Call(serviceUrl, "UpdateList", listName, listProperties, newFields, updateFields, deleteFields, listVersion);
        }

        /// <summary>Deletes the list.</summary>
        public void DeleteList(string serviceUrl, string listName)
        {
            Call(serviceUrl, "DeleteList", listName);
        }

        private XmlNode Call(string serviceUrl, string method, params object[] args)
        {
            using (var service = new ListsSoapClient(WSWrapperBase.ServiceUrl(serviceUrl, "Lists"), _config.TargetCredentials))
            {
                IWebProxy proxy = _config.GetProxySettings();
                if (proxy != null)
                    service.Proxy = proxy;
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling {0} WebService", method);
                return service.Send(method, args);
            }
        }

        [WebServiceBinding(Name = "ListsSoap", Namespace = Ns)]
        private partial class ListsSoapClient : SoapHttpClientProtocol
        {
            private const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

            public ListsSoapClient(string url, ICredentials credentials)
            {
                this.Url = url;
                this.Credentials = credentials;
            }

            public XmlNode Send(string method, object[] args)
            {
                object[] results = this.Invoke(method, args);
                return results.Length > 0 ? (XmlNode)results[0] : null;
            }

            [SoapDocumentMethod(Ns + "UpdateList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public XmlNode UpdateList(string listName, XmlNode listProperties, XmlNode newFields, XmlNode updateFields, XmlNode deleteFields, string listVersion)
            {
                return Send("UpdateList", new object[] { listName, listProperties, newFields, updateFields, deleteFields, listVersion });
            }

            [SoapDocumentMethod(Ns + "DeleteList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public void DeleteList(string listName) { Send("DeleteList", new object[] { listName }); }

            [SoapDocumentMethod(Ns + "UpdateListItems", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public XmlNode UpdateListItems(string listName, XmlNode updates) { return Send("UpdateListItems", new object[] { listName, updates }); }

            [SoapDocumentMethod(Ns + "GetListCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public XmlNode GetListCollection() { return Send("GetListCollection", new object[0]); }

            [SoapDocumentMethod(Ns + "GetList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public XmlNode GetList(string listName) { return Send("GetList", new object[] { listName }); }

            [SoapDocumentMethod(Ns + "GetListItems", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public XmlNode GetListItems(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions)
            {
                return Send("GetListItems", new object[] { listName, viewName, query, viewFields, rowLimit, queryOptions });
            }
        }
    }

    /// <summary>
    /// SharePoint 2003's Permissions web service (_vti_bin/Permissions.asmx); its calls are in
    /// SPS2003WsWrappers.Security.cs.
    /// </summary>
    public partial class SPS2003PermissionsWsWrapper : WSWrapperBase
    {
        public SPS2003PermissionsWsWrapper(SPNetworkConfiguration config)
        {
            _config = config;
        }
    }

    /// <summary>
    /// SharePoint 2003's Admin web service (Central Administration, _vti_adm/Admin.asmx): the languages
    /// installed on the server.
    /// </summary>
    public partial class SPS2003AdminWsWrapper : WSWrapperBase
    {
        private readonly SPNetworkConfiguration _config;

        public SPS2003AdminWsWrapper(SPNetworkConfiguration config)
        {
            _config = config;
        }

        /// <summary>The installed languages (Languages/LCID elements) of the server whose Central Administration site is adminWebSiteUrl.</summary>
        public XmlNode GetLanguages(string adminWebSiteUrl)
        {
            string url = adminWebSiteUrl.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase) ? adminWebSiteUrl : adminWebSiteUrl.TrimEnd('/') + "/_vti_adm/Admin.asmx";
            using (var service = new AdminSoapClient(url, _config.TargetCredentials))
            {
                IWebProxy proxy = _config.GetProxySettings();
                if (proxy != null)
                    service.Proxy = proxy;
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling GetLanguages WebService");
                return service.GetLanguages();
            }
        }

        [WebServiceBinding(Name = "AdminSoap", Namespace = Ns)]
        private partial class AdminSoapClient : SoapHttpClientProtocol
        {
            private const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

            public AdminSoapClient(string url, ICredentials credentials)
            {
                this.Url = url;
                this.Credentials = credentials;
            }

            [SoapDocumentMethod(Ns + "GetLanguages", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public XmlNode GetLanguages()
            {
                return (XmlNode)this.Invoke("GetLanguages", new object[0])[0];
            }
        }
    }

    /// <summary>
    /// SharePoint Portal Server 2003's Area web service (_vti_bin/AreaService.asmx); its calls are in
    /// SPS2003WsWrappers.Areas.cs.
    /// </summary>
    public partial class SPS2003AreaServiceWsWrapper : WSWrapperBase
    {
        public SPS2003AreaServiceWsWrapper(SPNetworkConfiguration config)
        {
            _config = config;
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

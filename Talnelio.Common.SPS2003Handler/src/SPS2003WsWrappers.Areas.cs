using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPWebServicesHelper.SPS2003AreaServiceWs;
using Talnelio.Common.SPWebServicesHelper.WSWrappers;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// The calls of SharePoint Portal Server 2003's Area web service that the manager makes, at the
    /// portal's url; each builds a client with the configuration's target credentials and proxy.
    /// </summary>
    public partial class SPS2003AreaServiceWsWrapper
    {
        private readonly SPNetworkConfiguration _config;

        /// <summary>The id of the portal's home area.</summary>
        public Guid GetHomeAreaID(string portalUrl)
        {
            return (Guid)Call(portalUrl, "GetHomeAreaID");
        }

        /// <summary>The ids of the area's sub-areas.</summary>
        public Guid[] GetSubAreas(string portalUrl, Guid areaId)
        {
            return (Guid[])Call(portalUrl, "GetSubAreas", areaId) ?? new Guid[0];
        }

        /// <summary>The area's id, parent, title, description, web url and template.</summary>
        public AreaData GetAreaData(string portalUrl, Guid areaId)
        {
            return (AreaData)Call(portalUrl, "GetAreaData", areaId);
        }

        /// <summary>Writes the area's title and description.</summary>
        public void SetAreaData(string portalUrl, Guid areaId, AreaData areaData)
        {
            Call(portalUrl, "SetAreaData", areaId, areaData);
        }

        /// <summary>A new area of the template under the parent area; its id.</summary>
        public Guid CreateArea(string portalUrl, Guid parentId, string name, string template)
        {
            return (Guid)Call(portalUrl, "CreateArea", parentId, name, template);
        }

        /// <summary>Deletes the area with its sub-areas.</summary>
        public void DeleteArea(string portalUrl, Guid areaId)
        {
            Call(portalUrl, "DeleteArea", areaId);
        }

        private object Call(string portalUrl, string method, params object[] args)
        {
            using (var service = new AreaServiceSoapClient(WSWrapperBase.ServiceUrl(portalUrl, "AreaService"), _config.TargetCredentials))
            {
                IWebProxy proxy = _config.GetProxySettings();
                if (proxy != null)
                    service.Proxy = proxy;
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling {0} WebService", method);
                object[] results = service.Send(method, args);
                return results.Length > 0 ? results[0] : null;
            }
        }

        [WebServiceBinding(Name = "AreaServiceSoap", Namespace = Ns)]
        private class AreaServiceSoapClient : SoapHttpClientProtocol
        {
            private const string Ns = "http://microsoft.com/webservices/SharePointPortalServer/AreaService/";

            public AreaServiceSoapClient(string url, ICredentials credentials)
            {
                this.Url = url;
                this.Credentials = credentials;
            }

            public object[] Send(string method, object[] args)
            {
                return this.Invoke(method, args);
            }

            [SoapDocumentMethod(Ns + "GetHomeAreaID", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public Guid GetHomeAreaID() { return (Guid)Send("GetHomeAreaID", new object[0])[0]; }

            [SoapDocumentMethod(Ns + "GetSubAreas", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public Guid[] GetSubAreas(Guid parentID) { return (Guid[])Send("GetSubAreas", new object[] { parentID })[0]; }

            [SoapDocumentMethod(Ns + "GetAreaData", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public AreaData GetAreaData(Guid areaID) { return (AreaData)Send("GetAreaData", new object[] { areaID })[0]; }

            [SoapDocumentMethod(Ns + "SetAreaData", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public void SetAreaData(Guid areaID, AreaData areaData) { Send("SetAreaData", new object[] { areaID, areaData }); }

            [SoapDocumentMethod(Ns + "CreateArea", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public Guid CreateArea(Guid parentID, string name, string template) { return (Guid)Send("CreateArea", new object[] { parentID, name, template })[0]; }

            [SoapDocumentMethod(Ns + "DeleteArea", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public void DeleteArea(Guid areaID) { Send("DeleteArea", new object[] { areaID }); }
        }
    }
}

namespace Talnelio.Common.SPWebServicesHelper.SPS2003AreaServiceWs
{
    /// <summary>An area as the Area web service gives it.</summary>
    [System.Xml.Serialization.XmlType(Namespace = "http://microsoft.com/webservices/SharePointPortalServer/AreaService/")]
    public class AreaData
    {
        public Guid AreaID;
        public Guid ParentID;
        public string Title;
        public string Description;
        public string WebUrl;
        public string AreaTemplate;
    }
}

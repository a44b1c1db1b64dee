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
    /// The calls of SharePoint 2003's Permissions web service that the manager makes, on a web
    /// (objectType "Web") or one of its lists ("List", objectName its id or title); each builds a
    /// client with the configuration's target credentials and proxy.
    /// </summary>
    public partial class SPS2003PermissionsWsWrapper
    {
        private readonly SPNetworkConfiguration _config;

        /// <summary>The object's permissions: a Permissions element, one Permission (MemberID, Mask, MemberIsUser, MemberGlobal) each.</summary>
        public XmlNode GetPermissionCollection(string siteUrl, string objectName, string objectType)
        {
            return Call(siteUrl, "GetPermissionCollection", objectName, objectType);
        }

        /// <summary>Gives the users, cross-site groups and site groups of the Permissions element (Users, Groups, Roles) their masks on the object.</summary>
        public void AddPermissionCollection(string siteUrl, string objectName, string objectType, XmlNode permissionsInfoXml)
        {
            Call(siteUrl, "AddPermissionCollection", objectName, objectType, permissionsInfoXml);
        }

        /// <summary>Takes the permissions of the members (Members/Member ID) from the object.</summary>
        public void RemovePermissionCollection(string siteUrl, string objectName, string objectType, XmlNode memberIdsXml)
        {
            Call(siteUrl, "RemovePermissionCollection", objectName, objectType, memberIdsXml);
        }

        private XmlNode Call(string siteUrl, string method, params object[] args)
        {
            using (var service = new PermissionsSoapClient(WSWrapperBase.ServiceUrl(siteUrl, "Permissions"), _config.TargetCredentials))
            {
                IWebProxy proxy = _config.GetProxySettings();
                if (proxy != null)
                    service.Proxy = proxy;
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling {0} WebService", method);
                object[] results = service.Send(method, args);
                return results.Length > 0 ? (XmlNode)results[0] : null;
            }
        }

        [WebServiceBinding(Name = "PermissionsSoap", Namespace = Ns)]
        private class PermissionsSoapClient : SoapHttpClientProtocol
        {
            private const string Ns = "http://schemas.microsoft.com/sharepoint/soap/directory/";

            public PermissionsSoapClient(string url, ICredentials credentials)
            {
                this.Url = url;
                this.Credentials = credentials;
            }

            public object[] Send(string method, object[] args)
            {
                return this.Invoke(method, args);
            }

            [SoapDocumentMethod(Ns + "GetPermissionCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public XmlNode GetPermissionCollection(string objectName, string objectType) { return (XmlNode)Send("GetPermissionCollection", new object[] { objectName, objectType })[0]; }

            [SoapDocumentMethod(Ns + "AddPermissionCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public void AddPermissionCollection(string objectName, string objectType, XmlNode permissionsInfoXml) { Send("AddPermissionCollection", new object[] { objectName, objectType, permissionsInfoXml }); }

            [SoapDocumentMethod(Ns + "RemovePermissionCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public void RemovePermissionCollection(string objectName, string objectType, XmlNode memberIdsXml) { Send("RemovePermissionCollection", new object[] { objectName, objectType, memberIdsXml }); }
        }
    }
}

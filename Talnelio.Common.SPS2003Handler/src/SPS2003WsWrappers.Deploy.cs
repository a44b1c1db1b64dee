using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using Talnelio.Common.SPWebServicesHelper.WSWrappers;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>The Lists web service's calls that make a list and add and read an item's attachments.</summary>
    public partial class SPS2003ListsWsWrapper
    {
        /// <summary>Makes a list of the server template in the web; returns its schema (its List element with its Fields).</summary>
        public XmlNode AddList(string serviceUrl, string listName, string description, int templateID)
        {
            return Call(serviceUrl, "AddList", listName, description, templateID);
        }

        /// <summary>Adds the file as an attachment of the item; returns its url.</summary>
        public string AddAttachment(string serviceUrl, string listName, string listItemID, string fileName, byte[] attachment)
        {
            using (var service = new ListsSoapClient(WSWrapperBase.ServiceUrl(serviceUrl, "Lists"), _config.TargetCredentials))
            {
                System.Net.IWebProxy proxy = _config.GetProxySettings();
                if (proxy != null)
                    service.Proxy = proxy;
                return service.AddAttachment(listName, listItemID, fileName, attachment);
            }
        }

        /// <summary>The urls of the item's attachments (an Attachments element).</summary>
        public XmlNode GetAttachmentCollection(string serviceUrl, string listName, string listItemID)
        {
            return Call(serviceUrl, "GetAttachmentCollection", listName, listItemID);
        }

        private partial class ListsSoapClient
        {
            [SoapDocumentMethod(Ns + "AddAttachment", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public string AddAttachment(string listName, string listItemID, string fileName, byte[] attachment) { return (string)this.Invoke("AddAttachment", new object[] { listName, listItemID, fileName, attachment })[0]; }

            [SoapDocumentMethod(Ns + "GetAttachmentCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public XmlNode GetAttachmentCollection(string listName, string listItemID) { return Send("GetAttachmentCollection", new object[] { listName, listItemID }); }

            [SoapDocumentMethod(Ns + "AddList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public XmlNode AddList(string listName, string description, int templateID) { return Send("AddList", new object[] { listName, description, templateID }); }
        }
    }

    /// <summary>The Admin web service's call that makes a site collection.</summary>
    public partial class SPS2003AdminWsWrapper
    {
        /// <summary>Makes a site collection at url from the site template of that name; returns its url.</summary>
        public string CreateSite(string adminWebSiteUrl, string url, string title, string description, int lcid, string webTemplate, string ownerLogin, string ownerName, string ownerEmail, string portalUrl, string portalName)
        {
            string serviceUrl = adminWebSiteUrl.EndsWith(".asmx", System.StringComparison.OrdinalIgnoreCase) ? adminWebSiteUrl : adminWebSiteUrl.TrimEnd('/') + "/_vti_adm/Admin.asmx";
            using (var service = new AdminSoapClient(serviceUrl, _config.TargetCredentials))
            {
                System.Net.IWebProxy proxy = _config.GetProxySettings();
                if (proxy != null)
                    service.Proxy = proxy;
                return service.CreateSite(url, title, description, lcid, webTemplate, ownerLogin, ownerName, ownerEmail, portalUrl, portalName);
            }
        }

        private partial class AdminSoapClient
        {
            [SoapDocumentMethod(Ns + "CreateSite", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public string CreateSite(string Url, string Title, string Description, int Lcid, string WebTemplate, string OwnerLogin, string OwnerName, string OwnerEmail, string PortalUrl, string PortalName)
            {
                return (string)this.Invoke("CreateSite", new object[] { Url, Title, Description, Lcid, WebTemplate, OwnerLogin, OwnerName, OwnerEmail, PortalUrl, PortalName })[0];
            }
        }
    }
}

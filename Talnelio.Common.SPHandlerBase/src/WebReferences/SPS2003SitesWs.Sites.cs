// SOAP client for SharePoint's Sites web service (_vti_bin), in the form wsdl.exe gives a web
// reference: only the web methods the SPHandlerBase wrappers call.
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Talnelio.Common.SPWebServicesHelper.SPS2003SitesWs
{
    [WebServiceBinding(Name = "SitesSoap", Namespace = Ns)]
    public partial class Sites : SoapHttpClientProtocol
    {
        private const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

        public Sites(string url, ICredentials credentials)
        {
            this.Url = WSWrappers.WSWrapperBase.ServiceUrl(url, "Sites");
            this.Credentials = credentials;
        }

        public Sites(string url, bool useDefaultCredentials)
        {
            this.Url = WSWrappers.WSWrapperBase.ServiceUrl(url, "Sites");
            this.UseDefaultCredentials = useDefaultCredentials;
        }

        [SoapDocumentMethod(Ns + "GetSiteTemplates", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint GetSiteTemplates(uint LCID, out Template[] TemplateList)
        {
            object[] results = this.Invoke("GetSiteTemplates", new object[] { LCID });
            TemplateList = (Template[])results[1];
            return (uint)results[0];
        }
    }
}

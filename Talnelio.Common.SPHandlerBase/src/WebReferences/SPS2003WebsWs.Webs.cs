// SOAP client for SharePoint's Webs web service (_vti_bin), in the form wsdl.exe gives a web
// reference: only the web methods the SPHandlerBase wrappers call.
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Talnelio.Common.SPWebServicesHelper.SPS2003WebsWs
{
    [WebServiceBinding(Name = "WebsSoap", Namespace = Ns)]
    public partial class Webs : SoapHttpClientProtocol
    {
        private const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

        public Webs(string url, ICredentials credentials)
        {
            this.Url = WSWrappers.WSWrapperBase.ServiceUrl(url, "Webs");
            this.Credentials = credentials;
        }

        public Webs(string url, bool useDefaultCredentials)
        {
            this.Url = WSWrappers.WSWrapperBase.ServiceUrl(url, "Webs");
            this.UseDefaultCredentials = useDefaultCredentials;
        }

        [SoapDocumentMethod(Ns + "GetAllSubWebCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetAllSubWebCollection()
        {
            object[] results = this.Invoke("GetAllSubWebCollection", new object[] {  });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetListTemplates", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListTemplates()
        {
            object[] results = this.Invoke("GetListTemplates", new object[] {  });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetWeb", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetWeb(string webUrl)
        {
            object[] results = this.Invoke("GetWeb", new object[] { webUrl });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetWebCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetWebCollection()
        {
            object[] results = this.Invoke("GetWebCollection", new object[] {  });
            return (XmlNode)results[0];
        }
    }
}

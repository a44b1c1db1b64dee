// SOAP client for SharePoint's WebPartPagesWebService web service (_vti_bin), in the form wsdl.exe gives a web
// reference: only the web methods the SPHandlerBase wrappers call.
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Talnelio.Common.SPWebServicesHelper.SPS2003WebPartWs
{
    [WebServiceBinding(Name = "WebPartPagesWebServiceSoap", Namespace = Ns)]
    public partial class WebPartPagesWebService : SoapHttpClientProtocol
    {
        private const string Ns = "http://microsoft.com/sharepoint/webpartpages";

        public WebPartPagesWebService(string url, ICredentials credentials)
        {
            this.Url = WSWrappers.WSWrapperBase.ServiceUrl(url, "WebPartPages");
            this.Credentials = credentials;
        }

        public WebPartPagesWebService(string url, bool useDefaultCredentials)
        {
            this.Url = WSWrappers.WSWrapperBase.ServiceUrl(url, "WebPartPages");
            this.UseDefaultCredentials = useDefaultCredentials;
        }

        [SoapDocumentMethod(Ns + "GetWebPartPageDocument", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetWebPartPageDocument(string documentName)
        {
            object[] results = this.Invoke("GetWebPartPageDocument", new object[] { documentName });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "RenderWebPartForEdit", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string RenderWebPartForEdit(string webPartXml)
        {
            object[] results = this.Invoke("RenderWebPartForEdit", new object[] { webPartXml });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "GetXmlDataFromDataSource", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetXmlDataFromDataSource(string queryXml)
        {
            object[] results = this.Invoke("GetXmlDataFromDataSource", new object[] { queryXml });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "AddWebPart", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Guid AddWebPart(string pageUrl, string webPartXml, Storage storage)
        {
            object[] results = this.Invoke("AddWebPart", new object[] { pageUrl, webPartXml, storage });
            return (Guid)results[0];
        }

        [SoapDocumentMethod(Ns + "GetWebPart", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetWebPart(string pageurl, Guid storageKey, Storage storage)
        {
            object[] results = this.Invoke("GetWebPart", new object[] { pageurl, storageKey, storage });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "GetWebPartProperties", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetWebPartProperties(string pageUrl, Storage storage)
        {
            object[] results = this.Invoke("GetWebPartProperties", new object[] { pageUrl, storage });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "SaveWebPart", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SaveWebPart(string pageUrl, Guid storageKey, string webPartXml, Storage storage)
        {
            this.Invoke("SaveWebPart", new object[] { pageUrl, storageKey, webPartXml, storage });
        }

        [SoapDocumentMethod(Ns + "DeleteWebPart", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteWebPart(string pageUrl, Guid storageKey, Storage storage)
        {
            this.Invoke("DeleteWebPart", new object[] { pageUrl, storageKey, storage });
        }

        [SoapDocumentMethod(Ns + "GetWebPartPageConnectionInfo", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetWebPartPageConnectionInfo(string sourcePageUrl, string sourcePageContents, string providerPartID, string lcid)
        {
            object[] results = this.Invoke("GetWebPartPageConnectionInfo", new object[] { sourcePageUrl, sourcePageContents, providerPartID, lcid });
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "GetWebPartCrossPageCompatibility", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetWebPartCrossPageCompatibility(string sourcePageUrl, string sourcePageContents, string targetPageUrl, string targetPageContents, string providerPartID, string lcid)
        {
            object[] results = this.Invoke("GetWebPartCrossPageCompatibility", new object[] { sourcePageUrl, sourcePageContents, targetPageUrl, targetPageContents, providerPartID, lcid });
            return (string)results[0];
        }
    }
}

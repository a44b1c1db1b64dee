// SOAP client for SharePoint's Views web service (_vti_bin), in the form wsdl.exe gives a web
// reference: only the web methods the SPHandlerBase wrappers call.
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Talnelio.Common.SPWebServicesHelper.SPS2003ViewsWs
{
    [WebServiceBinding(Name = "ViewsSoap", Namespace = Ns)]
    public partial class Views : SoapHttpClientProtocol
    {
        private const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

        public Views(string url, ICredentials credentials)
        {
            this.Url = WSWrappers.WSWrapperBase.ServiceUrl(url, "Views");
            this.Credentials = credentials;
        }

        public Views(string url, bool useDefaultCredentials)
        {
            this.Url = WSWrappers.WSWrapperBase.ServiceUrl(url, "Views");
            this.UseDefaultCredentials = useDefaultCredentials;
        }

        [SoapDocumentMethod(Ns + "GetViewCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetViewCollection(string listName)
        {
            object[] results = this.Invoke("GetViewCollection", new object[] { listName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "UpdateViewHtml", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateViewHtml(string listName, string viewName, XmlNode viewProperties, XmlNode toolbar, XmlNode viewHeader, XmlNode viewBody, XmlNode viewFooter, XmlNode viewEmpty, XmlNode rowLimitExceeded, XmlNode query, XmlNode viewFields, XmlNode aggregations, XmlNode formats, XmlNode rowLimit)
        {
            object[] results = this.Invoke("UpdateViewHtml", new object[] { listName, viewName, viewProperties, toolbar, viewHeader, viewBody, viewFooter, viewEmpty, rowLimitExceeded, query, viewFields, aggregations, formats, rowLimit });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "UpdateView", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateView(string listName, string viewName, XmlNode viewProperties, XmlNode query, XmlNode viewFields, XmlNode aggregations, XmlNode formats, XmlNode rowLimit)
        {
            object[] results = this.Invoke("UpdateView", new object[] { listName, viewName, viewProperties, query, viewFields, aggregations, formats, rowLimit });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "AddView", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode AddView(string listName, string viewName, XmlNode viewFields, XmlNode query, XmlNode rowLimit, string type, bool makeViewDefault)
        {
            object[] results = this.Invoke("AddView", new object[] { listName, viewName, viewFields, query, rowLimit, type, makeViewDefault });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "DeleteView", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteView(string listName, string viewName)
        {
            this.Invoke("DeleteView", new object[] { listName, viewName });
        }

        [SoapDocumentMethod(Ns + "GetViewHtml", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetViewHtml(string listName, string viewName)
        {
            object[] results = this.Invoke("GetViewHtml", new object[] { listName, viewName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetView", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetView(string listName, string viewName)
        {
            object[] results = this.Invoke("GetView", new object[] { listName, viewName });
            return (XmlNode)results[0];
        }
    }
}

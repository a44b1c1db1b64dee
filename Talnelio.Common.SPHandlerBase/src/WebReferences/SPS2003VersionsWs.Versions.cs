// SOAP client for SharePoint's Versions web service (_vti_bin), in the form wsdl.exe gives a web
// reference: only the web methods the SPHandlerBase wrappers call.
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Talnelio.Common.SPWebServicesHelper.SPS2003VersionsWs
{
    [WebServiceBinding(Name = "VersionsSoap", Namespace = Ns)]
    public partial class Versions : SoapHttpClientProtocol
    {
        private const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

        public Versions(string url, ICredentials credentials)
        {
            this.Url = WSWrappers.WSWrapperBase.ServiceUrl(url, "Versions");
            this.Credentials = credentials;
        }

        public Versions(string url, bool useDefaultCredentials)
        {
            this.Url = WSWrappers.WSWrapperBase.ServiceUrl(url, "Versions");
            this.UseDefaultCredentials = useDefaultCredentials;
        }

        [SoapDocumentMethod(Ns + "DeleteAllVersions", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode DeleteAllVersions(string fileName)
        {
            object[] results = this.Invoke("DeleteAllVersions", new object[] { fileName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "DeleteVersion", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode DeleteVersion(string fileName, string fileVersion)
        {
            object[] results = this.Invoke("DeleteVersion", new object[] { fileName, fileVersion });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "RestoreVersion", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode RestoreVersion(string fileName, string fileVersion)
        {
            object[] results = this.Invoke("RestoreVersion", new object[] { fileName, fileVersion });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Ns + "GetVersions", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetVersions(string fileName)
        {
            object[] results = this.Invoke("GetVersions", new object[] { fileName });
            return (XmlNode)results[0];
        }
    }
}

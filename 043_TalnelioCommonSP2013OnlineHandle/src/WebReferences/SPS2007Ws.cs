// SOAP clients for SharePoint's Authentication and Lists web services (_vti_bin), in the form
// wsdl.exe gives a web reference: only the web methods this part calls.
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace Talnelio.Common.SPWebServicesHelper.SPS2007AuthenticationWs
{
    public enum AuthenticationMode
    {
        None,
        Windows,
        Passport,
        Forms
    }

    public enum LoginErrorCode
    {
        NoError,
        NotInFormsAuthenticationMode,
        PasswordNotMatch
    }

    [XmlType(Namespace = Authentication.Ns)]
    public class LoginResult
    {
        public string CookieName { get; set; }
        public LoginErrorCode ErrorCode { get; set; }
        public int TimeoutSeconds { get; set; }
    }

    [WebServiceBinding(Name = "AuthenticationSoap", Namespace = Ns)]
    public partial class Authentication : SoapHttpClientProtocol
    {
        internal const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

        public Authentication(string url)
        {
            this.Url = url;
            this.CookieContainer = new CookieContainer();
        }

        [SoapDocumentMethod(Ns + "Login", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public LoginResult Login(string username, string password)
        {
            object[] results = this.Invoke("Login", new object[] { username, password });
            return (LoginResult)results[0];
        }

        [SoapDocumentMethod(Ns + "Mode", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public AuthenticationMode Mode()
        {
            object[] results = this.Invoke("Mode", new object[0]);
            return (AuthenticationMode)results[0];
        }
    }
}

namespace Talnelio.Common.SPWebServicesHelper.SPS2007ListsWs
{
    [WebServiceBinding(Name = "ListsSoap", Namespace = Ns)]
    public partial class Lists : SoapHttpClientProtocol
    {
        private const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

        public Lists(string url, bool useDefaultCredentials)
        {
            this.Url = url;
            this.UseDefaultCredentials = useDefaultCredentials;
        }

        [SoapDocumentMethod(Ns + "GetVersionCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetVersionCollection(string strlistID, string strlistItemID, string strFieldName)
        {
            object[] results = this.Invoke("GetVersionCollection", new object[] { strlistID, strlistItemID, strFieldName });
            return (XmlNode)results[0];
        }
    }
}

// SOAP client for SharePoint's Authentication web service (_vti_bin), in the form wsdl.exe gives a
// web reference: only the web methods this part calls (its Lists client is 044's).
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

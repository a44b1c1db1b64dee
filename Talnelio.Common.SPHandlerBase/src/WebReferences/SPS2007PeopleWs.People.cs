// SOAP client for SharePoint 2007's People web service (_vti_bin), in the form wsdl.exe gives a web
// reference: only the web methods the SPHandlerBase wrappers call.
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Talnelio.Common.SPWebServicesHelper.SPS2007PeopleWs
{
    [WebServiceBinding(Name = "PeopleSoap", Namespace = Ns)]
    public partial class People : SoapHttpClientProtocol
    {
        private const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

        public People(string url, ICredentials credentials)
        {
            this.Url = url;
            this.Credentials = credentials;
        }

        [SoapDocumentMethod(Ns + "ResolvePrincipals", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public PrincipalInfo[] ResolvePrincipals(string[] principalKeys, SPPrincipalType principalType, bool addToUserInfoList)
        {
            object[] results = this.Invoke("ResolvePrincipals", new object[] { principalKeys, principalType, addToUserInfoList });
            return (PrincipalInfo[])results[0];
        }

        [SoapDocumentMethod(Ns + "SearchPrincipals", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public PrincipalInfo[] SearchPrincipals(string searchText, int maxResults, SPPrincipalType principalType)
        {
            object[] results = this.Invoke("SearchPrincipals", new object[] { searchText, maxResults, principalType });
            return (PrincipalInfo[])results[0];
        }
    }
}

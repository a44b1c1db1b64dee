using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Talnelio.SP2013Online.Utils.PeopleWS
{
    /// <summary>Client of SharePoint's People web service (/_vti_bin/People.asmx).</summary>
    [WebServiceBinding(Name = "PeopleSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class People : SoapHttpClientProtocol
    {
        public People() { }

        public People(string url) { Url = url; }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/ResolvePrincipals", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public PrincipalInfo[] ResolvePrincipals(string[] principalKeys, SPPrincipalType principalType, bool addToUserInfoList)
        {
            return (PrincipalInfo[])Invoke("ResolvePrincipals", new object[] { principalKeys, principalType, addToUserInfoList })[0];
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/SearchPrincipals", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public PrincipalInfo[] SearchPrincipals(string searchText, int maxResults, SPPrincipalType principalType)
        {
            return (PrincipalInfo[])Invoke("SearchPrincipals", new object[] { searchText, maxResults, principalType })[0];
        }
    }

    [System.Flags]
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public enum SPPrincipalType
    {
        None = 0,
        User = 1,
        DistributionList = 2,
        SecurityGroup = 4,
        SharePointGroup = 8,
        All = 15
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class PrincipalInfo
    {
        public string AccountName { get; set; }
        public int UserInfoID { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Department { get; set; }
        public string Title { get; set; }
        public bool IsResolved { get; set; }
        public PrincipalInfo[] MoreMatches { get; set; }
        public SPPrincipalType PrincipalType { get; set; }
    }
}

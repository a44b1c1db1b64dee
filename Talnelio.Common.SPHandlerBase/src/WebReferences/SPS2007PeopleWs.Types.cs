// Data types of SharePoint 2007's People web service, as wsdl.exe writes them for a web reference.
using System;
using System.Xml.Serialization;

namespace Talnelio.Common.SPWebServicesHelper.SPS2007PeopleWs
{
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class PrincipalInfo
    {
        public string AccountName;
        public int UserInfoID;
        public string DisplayName;
        public string Email;
        public bool IsResolved;
        public PrincipalInfo[] MoreMatches;
        public SPPrincipalType PrincipalType;
    }

    [Flags]
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public enum SPPrincipalType
    {
        None = 0,
        User = 1,
        DistributionList = 2,
        SecurityGroup = 4,
        SharePointGroup = 8,
        All = 15,
    }
}

// Data types of SharePoint's SiteData web service, as wsdl.exe writes them for a web reference.
using System;
using System.Xml.Serialization;

namespace Talnelio.Common.SPWebServicesHelper.SPS2003SiteDataWs
{
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class _sList
    {
        public string InternalName;
        public string Title;
        public string Description;
        public string BaseType;
        public string BaseTemplate;
        public string DefaultViewUrl;
        public string LastModified;
        public string PermId;
        public bool InheritedSecurity;
        public bool AllowAnonymousAccess;
        public bool AnonymousViewListItems;
        public int ReadSecurity;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class _sFPUrl
    {
        public string Url;
        public DateTime LastModified;
        public bool IsFolder;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class _sProperty
    {
        public string Name;
        public string Title;
        public string Type;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class _sListMetadata
    {
        public string Title;
        public string Description;
        public string BaseType;
        public string BaseTemplate;
        public string DefaultViewUrl;
        public DateTime LastModified;
        public DateTime LastModifiedForceRecrawl;
        public string Author;
        public bool ValidSecurityInfo;
        public bool InheritedSecurity;
        public bool AllowAnonymousAccess;
        public bool AnonymousViewListItems;
        public int ReadSecurity;
        public string Permissions;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class _sListWithTime
    {
        public string InternalName;
        public DateTime LastModified;
        public bool IsEmpty;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class _sWebWithTime
    {
        public string Url;
        public DateTime LastModified;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class _sWebMetadata
    {
        public string WebID;
        public string Title;
        public string Description;
        public string Author;
        public uint Language;
        public DateTime LastModified;
        public DateTime LastModifiedForceRecrawl;
        public string NoIndex;
        public bool ValidSecurityInfo;
        public bool InheritedSecurity;
        public bool AllowAnonymousAccess;
        public bool AnonymousViewListItems;
        public string Permissions;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class _sSiteMetadata
    {
        public DateTime LastModified;
        public DateTime LastModifiedForceRecrawl;
        public string SmallSiteSearch;
        public string PortalUrl;
        public string UserProfileGUID;
        public bool ValidSecurityInfo;
    }
}

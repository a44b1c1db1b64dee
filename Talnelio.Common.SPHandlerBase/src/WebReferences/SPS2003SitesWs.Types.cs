// Data type of SharePoint's Sites web service (GetSiteTemplates), as wsdl.exe writes it for a web reference.
using System;
using System.Xml.Serialization;

namespace Talnelio.Common.SPWebServicesHelper.SPS2003SitesWs
{
    [Serializable]
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Template
    {
        [XmlAttribute]
        public int ID;
        [XmlAttribute]
        public string Title;
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Description;
        [XmlAttribute]
        public string ImageUrl;
        [XmlAttribute]
        public bool IsCustom;
        [XmlAttribute]
        public bool IsSubWebOnly;
        [XmlAttribute]
        public bool IsRootWebOnly;
        [XmlAttribute]
        public bool IsUnique;
        [XmlAttribute]
        public bool IsHidden;
    }
}

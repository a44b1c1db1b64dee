// SOAP client for SharePoint's Sites web service (_vti_bin/Sites.asmx), in the form wsdl.exe gives a
// web reference: only the web method SPRemoteTemplateManager calls, and its data type.
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Talnelio.Common.SPWebServicesHelper.SPS2007SitesWs
{
    [WebServiceBinding(Name = "SitesSoap", Namespace = Sites.Ns)]
    public class Sites : SoapHttpClientProtocol
    {
        internal const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

        public Sites(string siteUrl, bool useDefaultCredentials)
        {
            this.Url = siteUrl.TrimEnd('/') + "/_vti_bin/Sites.asmx";
            this.UseDefaultCredentials = useDefaultCredentials;
        }

        [SoapDocumentMethod(Ns + "GetSiteTemplates", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint GetSiteTemplates(uint LCID, out Template[] TemplateList)
        {
            object[] results = this.Invoke("GetSiteTemplates", new object[] { LCID });
            TemplateList = (Template[])results[1];
            return (uint)results[0];
        }
    }

    [Serializable]
    [XmlType(Namespace = Sites.Ns)]
    public class Template
    {
        [XmlAttribute] public int ID { get; set; }
        [XmlAttribute] public string Title { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Description { get; set; }
        [XmlAttribute] public string ImageUrl { get; set; }
        [XmlAttribute] public bool IsCustom { get; set; }
        [XmlAttribute] public bool IsSubWebOnly { get; set; }
        [XmlAttribute] public bool IsRootWebOnly { get; set; }
        [XmlAttribute] public bool IsUnique { get; set; }
        [XmlAttribute] public bool IsHidden { get; set; }
    }
}

// Enumerations of SharePoint 2007's web part pages web service, as wsdl.exe writes them for a web reference.
using System.Xml.Serialization;

namespace Talnelio.Common.SPWebServicesHelper.SPS2007WebPartWs
{
    [XmlType(Namespace = "http://microsoft.com/sharepoint/webpartpages")]
    public enum Storage
    {
        None,
        Personal,
        Shared,
    }

    [XmlType(Namespace = "http://microsoft.com/sharepoint/webpartpages")]
    public enum SPWebServiceBehavior
    {
        Version2,
        Version3,
    }

    [XmlType(Namespace = "http://microsoft.com/sharepoint/webpartpages")]
    public enum FormatConversionOption
    {
        ConvertToWebPartDesignerPersistenceFormat,
        ConvertToWebPartXml,
    }
}

// Storage scope of SharePoint's web part pages web service, as wsdl.exe writes it for a web reference.
using System.Xml.Serialization;

namespace Talnelio.Common.SPWebServicesHelper.SPS2003WebPartWs
{
    [XmlType(Namespace = "http://microsoft.com/sharepoint/webpartpages")]
    public enum Storage
    {
        None,
        Personal,
        Shared,
    }
}

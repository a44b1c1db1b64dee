using System.Xml;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Namespace managers for XPath queries over SharePoint web service responses.
    /// </summary>
    static class XmlNamespaceContants
    {
        static XmlNamespaceContants()
        {
            SharePointSoap = new XmlNamespaceManager(new NameTable());
            SharePointSoap.AddNamespace("ns", "http://schemas.microsoft.com/sharepoint/soap/");
            SharePointSoap.AddNamespace("z", "#RowsetSchema");
        }

        public static XmlNamespaceManager SharePointSoap { get; private set; }
    }
}

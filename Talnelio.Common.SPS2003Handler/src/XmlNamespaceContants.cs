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
            RowSet = new XmlNamespaceManager(new NameTable());
            RowSet.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
            RowSet.AddNamespace("z", "#RowsetSchema");
        }

        public static XmlNamespaceManager RowSet { get; private set; }

        public static XmlNamespaceManager SharePointSoap { get; private set; }
    }
}

/*
 * Provides shared XmlNamespaceManager instances that bind the prefixes used in XPath queries over
 * SharePoint SOAP responses and rowset data, plus a UTC dateTime format string. The static
 * constructor builds all three managers once, before first use, each with its own NameTable.
 */
using System.Xml;

namespace Talnelio.Common.SP2013OnlineHandler
{
    static class XmlNamespaceContants
    {
        static XmlNamespaceContants()
        {
            SharePointSoap = new XmlNamespaceManager(new NameTable());
            SharePointSoap.AddNamespace("ns", "http://schemas.microsoft.com/sharepoint/soap/");
            // z maps to the same URI here and in RowSet, so z: row queries resolve with either
            // manager.
            SharePointSoap.AddNamespace("z", "#RowsetSchema");

            SharePointSoapDirectory = new XmlNamespaceManager(new NameTable());
            SharePointSoapDirectory.AddNamespace("ns", "http://schemas.microsoft.com/sharepoint/soap/directory/");
            RowSet = new XmlNamespaceManager(new NameTable());
            RowSet.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
            RowSet.AddNamespace("z", "#RowsetSchema");
        }

        public static XmlNamespaceManager SharePointSoap { get; private set; }

        public static XmlNamespaceManager SharePointSoapDirectory { get; private set; }

        public static XmlNamespaceManager RowSet { get; private set; }

        /// <summary>The form of an xs:dateTime value in UTC.</summary>
        public const string XsDateTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";
    }
}

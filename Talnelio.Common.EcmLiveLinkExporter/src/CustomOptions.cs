/*
 * Holds an exporter's settings as public fields: database connection details, web and HTTP
 * credentials, and switches choosing which content types to export. Every password method first
 * serializes the whole object to XML through Utils, finds the WebPassword, DBPassword and
 * HTTPPassword elements by XPath, and then removes, encrypts or decrypts them in that XML only.
 * The encrypt and decrypt variants deserialize the edited XML into a new CustomOptions, so the
 * current instance's fields are not modified. Serialize and Deserialize wrap the XML as Base64 of
 * its UTF-8 bytes, and both log failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    /// <summary>
    /// The password methods look up child elements named after the password fields under a
    /// CustomOptions root, so renaming those fields or the class changes which elements they find.
    /// </summary>
    [Serializable()]
    public class CustomOptions:ICustomOptions
    {
        public string DBServerInstance;
        public string DBDatabaseName;
        public string DBUsername;
        public string DBPassword;
        /// <summary>
        /// ConnectionString checks only for SQL; any other value produces an integrated-security
        /// connection string.
        /// </summary>
        public AuthenticationType DBAuthenticationType;
        public string DBProvider;
        public string DBSchema;

        public string ExternalSharedNetworkStorage;
        public string WebUsername;
        public string WebPassword;
        public bool RememberPassword;
        public string WebFullCGIUrl;
        public bool UseProxy;
        public bool UseHTTPTunneling;
        public string WebServer;
        public Int32 WebPort;
        public string HTTPUsername;
        public string HTTPPassword;
        public bool MergeAttributesSetValue;
        /// <summary>
        /// Fields without initializers start at false, null or zero, so ExportVersions,
        /// ExportAttachments and ExportCategories are off until set.
        /// </summary>
        public bool UseDbToExportDocument = false;
        public bool ExportVersions;
        public bool ExportAttachments;
        public LinksType GenerationAsFilesType;

        /// <summary>
        /// These content types are exported unless a caller turns them off.
        /// </summary>
        public bool ExportDiscussions = true;
        public bool ExportCompoundDocs = true;
        public bool ExportChannels = true;
        public bool ExportTasks = true;
        public bool ExportProjects = true;
        public bool ExportDocuments = true;
        public bool ExportTextDocuments = true;
        public bool ExportAliases = true;
        public bool ExportURLs = true;
        public bool ExportCompoundEmails = true;
        public bool ExportBinders = true;
        public bool ExportRenditions = true;
        public bool ExportBusinessWorkspaces = true;
        public bool ExportRelatedBusinessWorkspaces = true;
        public bool ExportGeneration = true;

        /// <summary>
        /// These optional exports stay off unless a caller enables them.
        /// </summary>
        public bool ExportGenerationAsFiles = false;
        public bool ExportSecurity = false;
        public bool ExportAdditionalNodeAttributes = false;
        public bool ExportCategories;
        public bool ExportRMAttributes = false;
        public bool ExportLinksAndAliasesAsFiles = false;
        public LinksType LinksAsFilesType;
        public bool ExportPersonalWorkspaces = false;
        public bool ExportEmailVolume = false;
        public bool ExportMultiValueAsText = false;
        public List<string> AdditionalRootFolders;
        public bool ExportAuditTrail = false;

        public string GetPasswordFreeCustomOptions()
        {
            string customOptionsString = Utils.SerializeToXml(this);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(customOptionsString);
            XPathNavigator navigator = doc.CreateNavigator();
            List<XPathNavigator> nodesToRemove = new List<XPathNavigator>();
            // SelectSingleNode returns null for an element that is not present, and the null check
            // below skips those entries.
            nodesToRemove.Add(navigator.SelectSingleNode("CustomOptions/WebPassword"));
            nodesToRemove.Add(navigator.SelectSingleNode("CustomOptions/DBPassword"));
            nodesToRemove.Add(navigator.SelectSingleNode("CustomOptions/HTTPPassword"));
            foreach (XPathNavigator node in nodesToRemove)
            {
                if (node != null)
                    node.DeleteSelf();
            }

            // InnerXml drops the CustomOptions wrapper, so the result is a run of sibling elements
            // with no single root and cannot be passed straight to Deserialize.
            return navigator.SelectSingleNode("CustomOptions").InnerXml;

        }

        /// <summary>
        /// Field values are concatenated as they are. For example, SQL authentication with server
        /// "srv" and database "ex" gives "Data Source=srv;Initial Catalog=ex;Integrated
        /// Security=False;User ID=…;Password=…;", while other types give "Data Source=srv;Initial
        /// Catalog=ex;Integrated Security=SSPI;".
        /// </summary>
        public string ConnectionString()
        {
            string connectString;

            if (DBAuthenticationType == AuthenticationType.SQL)
            {
                connectString = "Data Source=" + DBServerInstance + ";Initial Catalog=" + DBDatabaseName + ";Integrated Security=False;User ID=" + DBUsername + ";Password=" + DBPassword + ";";
            }
            else
            {
                connectString = "Data Source=" + DBServerInstance + ";Initial Catalog=" + DBDatabaseName + ";Integrated Security=SSPI;";
            }

            return connectString;
        }

        /// <summary>
        /// Each call encrypts whatever the fields currently hold, so calling it on an already
        /// encrypted copy encrypts the passwords a second time.
        /// </summary>
        public object GetPasswordEncryptedCustomOptions()
        {
            string customOptionsString = Utils.SerializeToXml(this);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(customOptionsString);
            XPathNavigator navigator = doc.CreateNavigator();
            List<XPathNavigator> nodesToEncrypt = new List<XPathNavigator>();
            nodesToEncrypt.Add(navigator.SelectSingleNode("CustomOptions/WebPassword"));
            nodesToEncrypt.Add(navigator.SelectSingleNode("CustomOptions/DBPassword"));
            nodesToEncrypt.Add(navigator.SelectSingleNode("CustomOptions/HTTPPassword"));
            foreach (XPathNavigator node in nodesToEncrypt)
            {
                if (node != null)
                    node.SetValue(Utils.EncryptString(node.Value));
            }

            // OuterXml keeps the CustomOptions root element, which the deserializer needs to
            // rebuild the object.
            return Utils.DeserializeFromXml(navigator.SelectSingleNode("CustomOptions").OuterXml, typeof(CustomOptions));
        }

        /// <summary>
        /// The inverse of GetPasswordEncryptedCustomOptions: it expects the three password fields
        /// to hold values produced by EncryptString.
        /// </summary>
        public object GetPasswordDecryptedCustomOptions()
        {
            string customOptionsString = Utils.SerializeToXml(this);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(customOptionsString);
            XPathNavigator navigator = doc.CreateNavigator();
            List<XPathNavigator> nodesToDecrypt = new List<XPathNavigator>();
            nodesToDecrypt.Add(navigator.SelectSingleNode("CustomOptions/WebPassword"));
            nodesToDecrypt.Add(navigator.SelectSingleNode("CustomOptions/DBPassword"));
            nodesToDecrypt.Add(navigator.SelectSingleNode("CustomOptions/HTTPPassword"));
            foreach (XPathNavigator node in nodesToDecrypt)
            {
                if (node != null)
                    node.SetValue(Utils.DecryptString(node.Value));
            }

            return Utils.DeserializeFromXml(navigator.SelectSingleNode("CustomOptions").OuterXml, typeof(CustomOptions));
        }

        /// <summary>
        /// An empty string signals failure after the exception is logged, so callers cannot tell it
        /// apart from an empty result.
        /// </summary>
        public string Serialize()
        {
            try
            {
                string serializedString = Utils.SerializeToXml(this);
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(serializedString));
            }
            catch (Exception ex)
            {
                Log.WriteLine("LiveLink Exporter", "Failure on getting custom options", ex);
                return "";
            }
        }

        /// <summary>
        /// Accepts only the output of Serialize. A null value, invalid Base64 or XML that does not
        /// deserialize throws inside the try block, and the method returns null after logging.
        /// </summary>
        public static CustomOptions Deserialize(string value)
        {
            try
            {
                var decodedBytes = Convert.FromBase64String(value);
                return (CustomOptions)Utils.DeserializeFromXml(Encoding.UTF8.GetString(decodedBytes), typeof(CustomOptions));
            }
            catch (Exception ex)
            {
                Log.WriteLine("LiveLink Exporter", "Failure in setting custom options", ex);
            }
            return null;
        }


    }
}

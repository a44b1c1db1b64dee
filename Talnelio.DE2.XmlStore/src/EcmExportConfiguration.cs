using System;
using Talnelio.Common.EcmExporter;

namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// Represents an export configuration
    /// </summary>
    public struct EcmExportConfiguration
    {
        /// <summary>
        /// Store which is being exported
        /// </summary>
        public XmlInfoStore InfoStore;

        /// <summary>
        /// The required parameters for export
        /// </summary>
        public ExportParams Parameters;

        /// <summary>
        /// The exporter which can perform the export
        /// </summary>
        public IEcmXmlStoreExporter EcmExporter;

        /// <summary>
        /// Constructs a new instance of EcmExportConfiguration.
        /// </summary>
        /// <param name="infoStore">The store to export</param>
        /// <param name="ecmExporter">The exporter which can perform the export</param>
        /// <param name="folders">The folders in the source store which will be exported</param>
        /// <param name="destinationFolder">The folder in which the exported files will be stored</param>
        /// <param name="xmlTitle">XML title</param>
        public EcmExportConfiguration(XmlInfoStore infoStore, IEcmXmlStoreExporter ecmExporter, Folder[] folders, string destinationFolder, string xmlTitle)
            : this(infoStore, ecmExporter, "", "", "", folders, Talnelio.Common.Collection.EmptyArray<PropertyValuePair>.Instance, destinationFolder, true, xmlTitle)
        {
        }

        /// <summary>
        /// Constructs a new instance of EcmExportConfiguration.
        /// </summary>
        /// <param name="infoStore">The store to export</param>
        /// <param name="ecmExporter">The exporter which can perform the export</param>
        /// <param name="username">User name to use for connection to the source repository</param>
        /// <param name="password">Password to use for connection to the source repository</param>
        /// <param name="connection">The name of the source repository</param>
        /// <param name="folders">The folders in the source store which will be exported</param>
        /// <param name="filters">The filters that will be used during the export process</param>
        /// <param name="destinationFolder">The folder in which the exported files will be stored</param>
        /// <param name="isRecursive">Indicates whether the subfolders of the folders will be exported as well</param>
        /// <param name="xmlTitle">XML title</param>
        public EcmExportConfiguration(XmlInfoStore infoStore, IEcmXmlStoreExporter ecmExporter, string username,
            string password, string connection, Folder[] folders,
            PropertyValuePair[] filters, string destinationFolder, bool isRecursive, string xmlTitle)
        {
            // Every argument is checked before any field is assigned, so a failed check throws
            // without leaving a half-built struct.
            if (infoStore == null)
            {
                throw new ArgumentNullException("infoStore");
            }
            if (ecmExporter == null)
            {
                throw new ArgumentNullException("ecmExporter");
            }
            if (folders == null)
            {
                throw new ArgumentNullException("folders");
            }
            // An empty folder list is rejected here as well as a null one; an export needs at
            // least one folder.
            if (folders.Length == 0)
            {
                throw new ArgumentException("folders");
            }
            if (destinationFolder == null)
            {
                throw new ArgumentNullException("destinationFolder");
            }
            // A destination made only of whitespace, such as "   ", trims to length 0 and is
            // rejected like an empty string.
            if (destinationFolder.Trim().Length == 0)
            {
                throw new ArgumentException("destinationFolder");
            }
            // Username, password, connection and xmlTitle are stored as given, null or empty
            // included; only the checks above apply.
            InfoStore = infoStore;
            EcmExporter = ecmExporter;
            Parameters = new ExportParams();
            Parameters.Connection = connection;
            Parameters.DestinationFolder = destinationFolder;
            // A null filter list becomes the shared empty array, so readers of Parameters.Filters
            // never see null.
            if (filters == null)
            {
                Parameters.Filters = Talnelio.Common.Collection.EmptyArray<PropertyValuePair>.Instance;
            }
            else
            {
                Parameters.Filters = filters;
            }
            // The caller's array is stored by reference, so later changes to it show up in
            // Parameters.
            Parameters.FoldersToExport = folders;
            Parameters.IsRecursive = isRecursive;
            Parameters.Password = password;
            Parameters.UserName = username;
            Parameters.XmlTitle = xmlTitle;
        }

        /// <summary>
        /// Constructs a new instance of EcmExportConfiguration.
        /// </summary>
        /// <param name="infoStore">The store to export</param>
        /// <param name="ecmExporter">The exporter which can perform the export</param>
        /// <param name="parameters">the parameters according to which the export will be configured</param>
        public EcmExportConfiguration(XmlInfoStore infoStore, IEcmXmlStoreExporter ecmExporter, ExportParams parameters)
        {
            // These checks match the field-by-field constructor, so both paths reject the same
            // folder and destination inputs.
            if (infoStore == null)
            {
                throw new ArgumentNullException("infoStore");
            }
            if (ecmExporter == null)
            {
                throw new ArgumentNullException("ecmExporter");
            }
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            if (parameters.FoldersToExport == null)
            {
                throw new ArgumentNullException("parameters.FoldersToExport");
            }
            if (parameters.FoldersToExport.Length == 0)
            {
                throw new ArgumentException("parameters.FoldersToExport");
            }
            if (parameters.DestinationFolder == null)
            {
                throw new ArgumentNullException("parameters.DestinationFolder");
            }
            if (parameters.DestinationFolder.Trim().Length == 0)
            {
                throw new ArgumentException("parameters.DestinationFolder");
            }
            InfoStore = infoStore;
            EcmExporter = ecmExporter;
            // The parameters object is kept by reference and not copied; changes the caller makes
            // later show up in this configuration.
            Parameters = parameters;
        }

    }
}

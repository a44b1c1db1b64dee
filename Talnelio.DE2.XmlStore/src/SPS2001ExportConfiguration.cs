using System;

namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// Represents an export configuration.
    /// </summary>
    public struct SPS2001ExportConfiguration
    {
        /// <summary>
        /// Store which is being exported
        /// </summary>
        public XmlInfoStore InfoStore;

        /// <summary>
        /// The export source
        /// </summary>
        public SPS2001SourceInfo SourceInfo;

        /// <summary>
        /// Creates a new instance of SPS2001ExportConfiguration.
        /// </summary>
        /// <param name="infoStore">The store to export</param>
        /// <param name="destinationFolder">the folder in which the export results will be stored</param>
        /// <param name="workspaceUrl">Url of the workspace in the source</param>
        /// <param name="documentsRelativePath">Path of the documents, relative to the workspace workspaceUrl</param>
        /// <param name="userName">user name for the source connection</param>
        /// <param name="password">password for the source connection</param>
        /// <param name="folderNameRangeStart">Specifies the "alphabetic" starting point from which to extract documents from SharePoint. This is used for splitting the export into several export processes</param>
        /// <param name="folderNameRangeEnd">Specifies the "alphabetic" ending point from which to extract documents from SharePoint. This is used for splitting the export into several export processes</param>
        public SPS2001ExportConfiguration(XmlInfoStore infoStore, string destinationFolder, string workspaceUrl, string documentsRelativePath,
                        string userName, string password, string folderNameRangeStart, string folderNameRangeEnd)
        {
            // Only the store, destination and workspace URL are required; the path, credentials
            // and range bounds may be null.
            if (infoStore == null)
            {
                throw new ArgumentNullException("infoStore");
            }
            if (destinationFolder == null)
            {
                throw new ArgumentNullException("destinationFolder");
            }
            // WorkspaceUrl must not be null because the export title and the load suggestion both
            // take substrings of it.
            if (workspaceUrl == null)
            {
                throw new ArgumentNullException("workspaceUrl");
            }

            InfoStore = infoStore;
            SourceInfo = new SPS2001SourceInfo(destinationFolder, workspaceUrl, documentsRelativePath,
                                                userName, password, folderNameRangeStart, folderNameRangeEnd);        
        }

        /// <summary>
        /// Constructs a new instance of SPS2001ExportConfiguration.
        /// </summary>
        /// <param name="infoStore">The store to export</param>
        /// <param name="sourceInfo">The export source</param>
        public SPS2001ExportConfiguration(XmlInfoStore infoStore, SPS2001SourceInfo sourceInfo)
        {
            // SourceInfo is a struct and cannot be null, so only its required string fields are
            // checked.
            if (infoStore == null)
            {
                throw new ArgumentNullException("infoStore");
            }
            // Unlike the ECM configuration, an empty or whitespace destination passes here; only
            // null is rejected.
            if (sourceInfo.DestinationFolder == null)
            {
                throw new ArgumentNullException("sourceInfo.DestinationFolder");
            }
            if (sourceInfo.WorkspaceUrl == null)
            {
                throw new ArgumentNullException("sourceInfo.WorkspaceUrl");
            }

            InfoStore = infoStore;
            SourceInfo = sourceInfo;
        }

    }
}

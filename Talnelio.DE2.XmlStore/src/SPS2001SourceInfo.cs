namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// Contains information required to SharePoint2001 export.
    /// </summary>
    public struct SPS2001SourceInfo
    {
        /// <summary>
        /// Folder in which the export results will be stored.
        /// </summary>
        public string DestinationFolder;
        /// <summary>
        /// WorkspaceUrl is required by SPS2001ExportConfiguration; its last path segment becomes
        /// the export title.
        /// </summary>
        public string WorkspaceUrl;
        /// <summary>
        /// The remaining fields may be null; the constructor copies every argument as given without
        /// checking it.
        /// </summary>
        public string DocumentsRelativePath;
        public string UserName;
        public string Password;
        /// <summary>
        /// The start and end bounds give a name range, so one export can be split across several
        /// runs.
        /// </summary>
        public string FolderNameRangeStart;
        public string FolderNameRangeEnd;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="destinationFolder">the folder in which the export results will be stored</param>
        /// <param name="workspaceUrl">Url of the workspace in the source</param>
        /// <param name="documentsRelativePath">Path of the documents, relative to the workspace workspaceUrl</param>
        /// <param name="userName">user name for the source connection</param>
        /// <param name="password">password for the source connection</param>
        /// <param name="folderNameRangeStart">Specifies the "alphabetic" starting point from which to extract documents from SharePoint. This is used for splitting the export into several export processes</param>
        /// <param name="folderNameRangeEnd">Specifies the "alphabetic" ending point from which to extract documents from SharePoint. This is used for splitting the export into several export processes</param>
        public SPS2001SourceInfo(string destinationFolder, string workspaceUrl, string documentsRelativePath,
                                  string userName, string password, string folderNameRangeStart, string folderNameRangeEnd)
        {
            DestinationFolder = destinationFolder;
            WorkspaceUrl = workspaceUrl;
            DocumentsRelativePath = documentsRelativePath;
            UserName = userName;
            Password = password;
            FolderNameRangeStart = folderNameRangeStart;
            FolderNameRangeEnd = folderNameRangeEnd;
        }
    }
}

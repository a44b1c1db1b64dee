using System.Collections.Generic;

namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// This should be implemented by an ecm exporter that doesn't save the parent folder details on each item
    /// so we can't just read the schema from the db and create folder structure.
    /// </summary>
    public interface IFolderByIdResolver
    {
        /// <summary>
        /// possibleParentFolders narrows the search, since items here carry no parent details;
        /// folderPath is passed with the id.
        /// </summary>
        Folder GetFolderById(string folderId, string folderPath, List<Folder> possibleParentFolders);
    }
}

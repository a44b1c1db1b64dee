using System;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.FileSystem
{
    /// <summary>
	/// Specific file information relevant only for Mobile.
	/// An InfoItem is loaded with generic information about the file.
	/// When inserting the item into the Mobile DB this information is lost.
	/// The purpose of this class is to take additional specific file information
	/// and to attach the this class to the InfoItem under extra property.
	/// This information is then serialize and encapsulate under the 
	/// DataManager class.
	/// Do not use this class for information important outside mobile.
	/// </summary>
    [Serializable]
    public class RootFolderExtraData
    {
        /// <summary>
        /// Root Type
        /// </summary>
        public RootFolderType FolderType;

        /// <summary>
        /// Default contructor of RootFolderExtraData. Required for serialization.			
        /// </summary>
        public RootFolderExtraData()
        {

        }
        /// <summary>
        /// Takes a general folder, but FolderType is set only for root folders; others keep the
        /// enum default.
        /// </summary>
        public RootFolderExtraData(FileSystemFolder rootFolder)
        {
            if (!(rootFolder is FileSystemRootFolder))
                return;

            this.FolderType = (rootFolder as FileSystemRootFolder).Type;
        }

        
    }
}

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
    public class FileSystemFileExtraData
    {
        #region Fields
		/// <summary>
		/// Never null: defaults to empty and the constructor keeps that when given a null file.
		/// </summary>
		public string Version = string.Empty;
		#endregion Fields

        #region Constructors

        /// <summary>
		/// Default contructor of FileSystemFileExtraData. Required for serialization.
		/// </summary>
		public FileSystemFileExtraData()
		{
            
		}

        /// <summary>
		/// Initializes an instance of the FileSystemFileExtraData class with the given value.
		/// </summary>
		/// <param name="file">The file object from which to take the data</param>
        public FileSystemFileExtraData(FileSystemFile file)
		{
            // A null file leaves the defaults in place, so the object can still be serialized.
            if (file != null)
            {
                this.Version = file.Version;
            }
		}
        #endregion Constructors
    }
}

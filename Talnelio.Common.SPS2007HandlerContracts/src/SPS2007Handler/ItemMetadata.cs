using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Item (file) metadata.
    /// </summary>
    [DataContract]
    public class ItemMetadata
    {
        /// <summary>
        /// Marker for an item that has no valid id. None of the constructors here assign it.
        /// </summary>
        public const int INVALID_ITEM_ID = -1;

        /// <summary>
        /// Used by code that fills in the properties after creation. The data contract serializer
        /// does not call it.
        /// </summary>
        public ItemMetadata()
        {
        }

        /// <summary>
        /// Leaves FileSize at 0 and Properties at null.
        /// </summary>
        public ItemMetadata(int itemId, string itemUrl, string versionNumber) : this(itemId, itemUrl, versionNumber, 0)
        {
        }

        /// <summary>
        /// Leaves Properties null, so a caller must check it before use.
        /// </summary>
        public ItemMetadata(int itemId, string itemUrl, string versionNumber, long fileSize) : 
            this(itemId, itemUrl, versionNumber, fileSize, null)
        {
        }

        /// <summary>
        /// The dictionary is assigned by reference, so later changes made through the caller's
        /// reference show up here too.
        /// </summary>
        public ItemMetadata(int itemId, string itemUrl, string versionNumber, long fileSize, Dictionary<string, object> properties)
        {
            ItemId = itemId;
            ItemUrl = itemUrl;
            Properties = properties;
            FileSize = fileSize;
            VersionNumber = versionNumber;
        }

        private string _itemUrl;
        private int _itemId;
        private string _versionNumber;
        private long _fileSize;
        private string _checkInComment;
        /// <summary>
        /// An enum data member. An unknown value that arrives on the wire makes deserialization
        /// fail.
        /// </summary>
        private TSPModerationStatusType _moderationStatus;
        /// <summary>
        /// Object values need known serializable types, as with the dictionaries used for site
        /// metadata.
        /// </summary>
        private Dictionary<string, object> _properties;
        private bool _isWelcomePage;

        /// <summary>
        /// Gets or sets a value for ItemUrl.
        /// The new target Url of the item.
        /// </summary>
        [DataMember]
        public string ItemUrl
        {
            get { return _itemUrl; }
            set { _itemUrl = value; }
        }

        /// <summary>
        /// Gets or sets a value for ItemId.
        /// The new target Id of the item.
        /// </summary>
        [DataMember]
        public int ItemId
        {
            get { return _itemId; }
            set { _itemId = value; }
        }

        /// <summary>
        /// Gets or sets a value for VersionNumber.
        /// The new target version of the item.
        /// </summary>
        [DataMember]
        public string VersionNumber
        {
            get { return _versionNumber; }
            set { _versionNumber = value; }
        }

        /// <summary>
        /// Gets or sets a value for FileSize.
        /// The item file size.
        /// </summary>
        [DataMember]
        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        /// <summary>
        /// Gets or sets a value for CheckInComment.
        /// The version check in comment of the item.
        /// </summary>
        [DataMember]
        public string CheckInComment
        {
            get { return _checkInComment; }
            set { _checkInComment = value; }
        }

        /// <summary>
        /// Gets or sets a value for ModerationStatus.
        /// The version moderation status of the item.
        /// </summary>
        [DataMember]
        public TSPModerationStatusType ModerationStatus
        {
            get { return _moderationStatus; }
            set { _moderationStatus = value; }
        }

        /// <summary>
        /// Gets or sets a value for Properties.
        /// The source item properties.
        /// </summary>
        [DataMember]
        public Dictionary<string, object> Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }

        /// <summary>
        /// Gets or sets a value for IsWelcomePage.
        /// Indicate whether this item is a welcome page.
        /// </summary>
        [DataMember]
        public bool IsWelcomePage
        {
            get { return _isWelcomePage; }
            set { _isWelcomePage = value; }
        }
    }
}

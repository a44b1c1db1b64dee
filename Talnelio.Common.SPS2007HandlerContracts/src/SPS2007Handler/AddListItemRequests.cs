using System;
using System.Collections.Generic;
using System.ServiceModel;
using Talnelio.Common.SPS2007LicenseService;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Add item to content type request, containing meta dat.
    /// </summary>
    [MessageContract]
    public class AddListItemsRequest
    {
        /// <summary>
        /// Site (web) URL.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string SiteUrl;

        /// <summary>
        /// List (library) Id.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public Guid ListId;

        /// <summary>
        /// The parent folder URL.
        /// Relative to the site.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string ParentFolderUrl;

        /// <summary>
        /// Parent folder id.
        /// Relevant in SPS2007 only (not in SPS2003).
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public int ParentId;

        /// <summary>
        /// Item (file) name.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string ItemName;

        /// <summary>
        /// Content type Id.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string ContentTypeId;

        /// <summary>
        /// Content type name.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string ContentTypeName;

        /// <summary>
        /// Folder, document, or welcome page.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public TSPFileSystemObjectType ObjectType;

        /// <summary>
        /// Indicates whether to use existing item or not.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public bool UseExisting;

        /// <summary>
        /// Indicates whether to ignore problematic attachments, defaults to False.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public bool IgnoreProblematicAttachments;

        /// <summary>
        /// Item (file) metadata list (for versions).
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public IList<ItemMetadata> VersionsMetadata;

        /// <summary>
        /// File attachments (for list items only).
        /// </summary>
        [MessageBodyMember(Order = 2)]
        public IList<ItemAttachment> AttachmentCollection;

        /// <summary>
        /// License Action Log Information,
        /// Caller should send action details to the license service.
        /// The action includes log report for this action to be sent by the migration to the license service.
        /// </summary>
        [MessageBodyMember(Order = 3)]
        public LicenseActionDetails LicenseActionDetails;

        /// <summary>
        /// Indicates whether to use the Link Resolver service.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public bool OptionUseLinkResolverService;	
    }

    /// <summary>
    /// Add item to content type response, containing meta dat.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class AddListItemResponse
    {
        /// <summary>
        /// When the parameterless constructor is used, this list stays null until it is set, and
        /// NewItemMetadata then returns null.
        /// </summary>
        private List<ItemMetadata> _itemVersionsMetadata;
        private  bool _reCommitProperties;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddListItemResponse"/> class.
        /// </summary>
        public AddListItemResponse()
        {
        }

        /// <summary>
        /// Builds a response for one new item, held as the only entry of the versions list.
        /// </summary>
        public AddListItemResponse(int itemId, string itemUrl, string versionNumber, long fileSize)
        {
            // Capacity is one because exactly one metadata entry is added below.
            _itemVersionsMetadata = new List<ItemMetadata>(1);

            ItemMetadata newItemMetadata = new ItemMetadata(itemId, itemUrl, versionNumber, fileSize);
            _itemVersionsMetadata.Add(newItemMetadata);
        }

        /// <summary>
        /// Returns the first version entry, or null when the list is null or empty. It is not a
        /// body member, so it is not serialized.
        /// </summary>
        public ItemMetadata NewItemMetadata
        {
            get
            {
                if (_itemVersionsMetadata != null && _itemVersionsMetadata.Count > 0)
                {
                    return _itemVersionsMetadata[0];
                }
                return null;
            }
        }
    
        /// <summary>
        /// Gets or sets a value for ItemVersionsMetadata.
        /// </summary>
        /// <value>The item versions metadata.</value>
        [MessageBodyMember]
        public List<ItemMetadata> ItemVersionsMetadata
        {
            get { return _itemVersionsMetadata; }
            set { _itemVersionsMetadata = value; }
        }

        /// <summary>
        /// Gets or sets a value for ReCommitProperties.
        /// </summary>
        /// <value>True if this item properties are recommit; false otherwise.</value>
        [MessageBodyMember]
        public bool ReCommitProperties
        {
            get { return _reCommitProperties; }
            set { _reCommitProperties = value; }
        }

    }
}

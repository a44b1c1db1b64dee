using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// List item metadata request.
    /// </summary>
    [MessageContract]
    public class ListItemRequest
    {
        /// <summary>
        /// With a wrapped contract, each of these three properties travels as its own body element.
        /// </summary>
        private string _webUrl;
        private Guid _listId;
        private int _itemId;

        /// <summary>
        /// Gets or sets a value for WebUrl.
        /// </summary>
        /// <value>The document Url.</value>
        [MessageBodyMember]
        public string WebUrl
        {
            get { return _webUrl; }
            // The setter only assigns, with no checks, so null or empty values pass through
            // unchanged.
            set
            {
                _webUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets a value for ListId.
        /// </summary>
        /// <value>The document Url.</value>
        [MessageBodyMember]
        public Guid ListId
        {
            get { return _listId; }
            set
            {
                _listId = value;
            }
        }

        /// <summary>
        /// Gets or sets a value for ItemId.
        /// </summary>
        /// <value>The document Url.</value>
        [MessageBodyMember]
        public int ItemId
        {
            get { return _itemId; }
            set
            {
                _itemId = value;
            }
        }
    }
}

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// List item metadata response.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class ItemVersionsResponse
    {
        /// <summary>
        /// This list is null until assigned, so readers must handle a null value as well as an
        /// empty list.
        /// </summary>
        private List<ItemMetadata> _itemVersionsMetadata;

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
    }
}

using System;
using System.ServiceModel;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Download request for one attachment of a list item, identified by site, list, item and
    /// attachment.
    /// </summary>
    [MessageContract]
    public class DownloadItemAttachmentRequest
    {
        /// <summary>
        /// Site (web) URL.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string WebUrl;

        /// <summary>
        /// Library (list) Id.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public Guid ListId;

        /// <summary>
        /// Item  Id.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public int ItemId;

        /// <summary>
        /// Attachment Id
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string AttachmentId;

        /// <summary>
        /// Attachment file name and extention.
        /// e.g. Form.xsn
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string AttachmentUrl;
    }
}

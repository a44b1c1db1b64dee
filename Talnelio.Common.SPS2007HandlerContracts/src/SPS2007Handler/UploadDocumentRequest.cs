using System;
using System.IO;
using System.ServiceModel;
using Talnelio.Common.SPS2007LicenseService;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// File upload request, contains the file and it's meta data.
    /// </summary>
    [MessageContract]
    public class UploadDocumentRequest
    {
        /// <summary>
        /// Gets or sets a value for WebUrl.
        /// Site (web) URL.
        /// </summary>
        /// <value>The web URL.</value>
        [MessageHeader(MustUnderstand = true)]
        public string WebUrl;

        /// <summary>
        /// Document library Id to upload to.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public Guid ListId;

        /// <summary>
        /// File properties.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public ItemMetadata Metadata;

        /// <summary>
        /// Indicates whether to overwrite the file or not.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public bool Overwrite;

        /// <summary>
        /// Maximum upload time.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public int MaximumUploadTime;

        /// <summary>
        /// Gets or sets the length of the binary stream.
        /// </summary>
        /// <value>The length of the binary stream.</value>
        [MessageHeader(MustUnderstand = true)]
        public long BinaryStreamLength;

        /// <summary>
        /// Indicates whether to stream files in chunks.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public bool IsChunkedStream;

        /// <summary>
        /// Indicates whether this is the first chunked stream
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public bool IsFirstChunkedStream;

        /// <summary>
        /// Indicates whether this is the last chunked stream
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public bool IsLastChunkedStream;

        /// <summary>
        /// Unique Id of the chunked streamed file
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string UniqueId;

        /// <summary>
        /// License Action Log Information,
        /// Caller should send action details to the license service.
        /// The action includes log report for this action to be sent by the migration to the license service.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public LicenseActionDetails LicenseActionDetails;

        /// <summary>
        /// Source item title.
        /// The source item title. If this file is an InfoPath form, the title will be used to update the new file.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string SourceItemTitle;

        /// <summary>
        /// ProgID of the application, used for launching the item.
        /// If not specified, the Link Resolver service will try to specify the ProgId itself. 
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string ProgId;

        /// <summary>
        /// The page zones, to be used in case of web part page, when doing the link resolver.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string PageZones;

        /// <summary>
        /// Every header here is MustUnderstand, so a receiver that does not know this header
        /// rejects the whole message.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public bool UseLinkResolverService;	

        /// <summary>
        /// Represents the binary stream of the file to be uploaded.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream BinaryStream;
    }
}

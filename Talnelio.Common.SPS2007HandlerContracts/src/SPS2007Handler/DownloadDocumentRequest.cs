using System;
using System.ServiceModel;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// File download request.
    /// </summary>
    [MessageContract]
    public class DownloadDocumentRequest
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
        /// Item (file) Id.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public int ItemId;

        /// <summary>
        /// Version of the file to download.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public int VersionId;
    }
}

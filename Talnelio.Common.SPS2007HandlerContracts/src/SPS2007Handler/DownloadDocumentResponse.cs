using System.IO;
using System.ServiceModel;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// File respond for download request.
    /// </summary>
    [MessageContract]
    public class DownloadDocumentResponse
    {
        /// <summary>
        /// Gets or sets a value for Length.
        /// The length of the file.
        /// </summary>
        /// <value>The length.</value>
        [MessageHeader(MustUnderstand = true)]
        public long Length;

        /// <summary>
        /// Represents the binary stream of the requested file.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream RemoteFileStream;
    }
}

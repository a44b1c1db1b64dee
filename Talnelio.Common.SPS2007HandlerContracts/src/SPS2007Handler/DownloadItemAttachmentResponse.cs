using System.IO;
using System.ServiceModel;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// File respond for download request.
    /// </summary>
    [MessageContract]
    public class DownloadItemAttachmentResponse
    {
        /// <summary>
        /// Represents the binary stream of the requested file.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream RemoteFileStream;
    }
}

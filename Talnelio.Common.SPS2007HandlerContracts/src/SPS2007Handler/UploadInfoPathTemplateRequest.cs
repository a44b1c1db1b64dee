using System;
using System.ServiceModel;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Upload request for a form template. The file travels as a byte array in the body, so the
    /// whole template is held in memory rather than streamed.
    /// </summary>
    [MessageContract]
    public class UploadInfoPathTemplateRequest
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
        ///  Info Path Template object.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public InfoPathTemplate InfoPathTemplate;

        /// <summary>
        ///  Info Path Template Handling object.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public InfoPathTemplateHandling TemplateHandlingOption;

        /// <summary>
        /// Represents the binary information of the file to be uploaded.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public byte[] BinaryData;
    }
}

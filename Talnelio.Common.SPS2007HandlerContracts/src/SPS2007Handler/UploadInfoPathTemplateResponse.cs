using System.Collections.Generic;
using System.ServiceModel;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Response to a template upload. Only the template name is MustUnderstand, and the other
    /// headers may be absent or null.
    /// </summary>
    [MessageContract]
    public class UploadInfoPathTemplateResponse
    {
        /// <summary>
        /// InfoPath template Name
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string InfoPathTemplateName;

        /// <summary>
        /// Content type ID (of the Form Template)
        /// </summary>
        [MessageHeader]
        public string ContentTypeID;

        /// <summary>
        /// List ContentType (xml format of all the ContentType in the target list)
        /// </summary>
        [MessageHeader]
        public string ListContentTypeXml;

        /// <summary>
        /// List ContentType (List of all the ContentType in the target list)
        /// </summary>
        [MessageHeader]
        public List<string> ListContentTypes;

        /// <summary>
        /// Template (InfoPath form) location.
        /// </summary>
        [MessageHeader]
        public string TemplateLocation;      
    
        /// <summary>
        /// InfoPath browser enable error message.
        /// If this string is not empty, then InfoPath file will not be migrated.        
        /// </summary>
        [MessageHeader]
        public string BrowserEnableErrorMessage;
    }
}

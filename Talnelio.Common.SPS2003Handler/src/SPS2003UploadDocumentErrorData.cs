using System;
using System.IO;
using System.Xml.Serialization;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// What a failed document upload reports in its ErrorInfo's XML data: how many versions of the
    /// document were uploaded before the failure.
    /// </summary>
    [Serializable]
    public class SPS2003UploadDocumentErrorData
    {
        public int DocumentVersions { get; set; }

        public string Serialize()
        {
            var serializer = new XmlSerializer(typeof(SPS2003UploadDocumentErrorData));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }
    }
}

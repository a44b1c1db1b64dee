using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// File attachment.
    /// </summary>
    [DataContract]
    public class ItemAttachment 
    {
        private string _name;
        /// <summary>
        /// The whole attachment is held in memory and sent inline inside the message body.
        /// </summary>
        private byte[] _binaryData;

        /// <summary>
        /// Gets or sets a value for Name.
        /// The attachment file name.
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets a value for BinaryData.
        /// The attachment file binary data.
        /// </summary>
        [DataMember]
        public byte[] BinaryData
        {
            get { return _binaryData; }
            set { _binaryData = value; }
        }
    }
}

using System;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Message from trusted AD domain.
    /// </summary>
    [Serializable, System.Runtime.Serialization.DataContract]
    public class ADStatusMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ADStatusMessage"/> class.
        /// </summary>
        /// <param name="messageType">Type of the message.</param>
        /// <param name="message">The message.</param>
        public ADStatusMessage(ADStatusMessageType messageType, string message)
        {
            // As with other data contracts, deserialization bypasses this constructor, and both
            // members come from the wire instead.
            MessageType = messageType;
            Message = message;
        }

        /// <summary>
        /// Gets or sets a value for MessageType.
        /// </summary>
        /// <value>The type of the message.</value>
        [System.Runtime.Serialization.DataMember]
        public ADStatusMessageType MessageType { get; set; }

        /// <summary>
        /// Gets or sets a value for Message.
        /// </summary>
        /// <value>The message.</value>
        [System.Runtime.Serialization.DataMember]
        public string Message { get; set; }
    }
}

using System;
using System.Runtime.Serialization;

namespace Talnelio.DE2.Common
{
	/// <summary>
    /// Custom exception that is thowm when there is a unexpected database error
	/// </summary>
    public class DEUnexpectedDbOperationException : DEException
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="Talnelio.DE2.Common.DEUnexpectedDbOperationException"/> class.
        /// This is here for Serialization support.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected DEUnexpectedDbOperationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Talnelio.DE2.Common.DEUnexpectedDbOperationException"/> class.
        /// Uses the message and the inner exception specified
        /// </summary>
        /// <param name="message">error message</param>
        /// <param name="innerException">The any exception that we need to wrap.</param>
        public DEUnexpectedDbOperationException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Talnelio.DE2.Common.DEUnexpectedDbOperationException"/> class.
        /// Uses the message specified
        /// </summary>
        /// <param name="message">error message</param>
        public DEUnexpectedDbOperationException(string message)
            : this(message, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Talnelio.DE2.Common.DEUnexpectedDbOperationException"/> class.
        /// </summary>
        public DEUnexpectedDbOperationException()
            : this("An unexpected database error has occurred", null)
        { }
	}
}

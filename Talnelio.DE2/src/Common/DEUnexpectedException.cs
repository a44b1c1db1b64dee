using System;
using System.Runtime.Serialization;

namespace Talnelio.DE2.Common
{
	/// <summary>
    /// Custom exception that is thowm when there is a unexpected exception
	/// </summary>
	public class DEUnexpectedException : DEException
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="Talnelio.DE2.Common.DEUnexpectedException"/> class.
        /// This is here for Serialization support.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected DEUnexpectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Talnelio.DE2.Common.DEUnexpectedException"/> class.
        /// Uses the message and the inner exception specified
        /// </summary>
        /// <param name="message">error message</param>
        /// <param name="innerException">The any exception that we need to wrap.</param>
        public DEUnexpectedException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Talnelio.DE2.Common.DEUnexpectedException"/> class.
        /// Uses the message specified
        /// </summary>
        /// <param name="message">error message</param>
        public DEUnexpectedException(string message)
            : this(message, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Talnelio.DE2.Common.DEUnexpectedException"/> class.
        /// </summary>
        public DEUnexpectedException()
            : this("An unexpected error has occurred", null)
        { }
	}
}

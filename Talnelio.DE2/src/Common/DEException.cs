using System;
using System.Runtime.Serialization;

namespace Talnelio.DE2.Common
{
	/// <summary>
	/// Base type for the application's own exceptions; the single-argument constructor passes a
	/// null inner exception.
	/// </summary>
	public class DEException : ApplicationException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Talnelio.DE2.Common.DEException"/> class.
		/// This is here for Serialization support.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected DEException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Talnelio.DE2.Common.DEException"/> class.
		/// Uses the message and the inner exception specified
		/// </summary>
		/// <param name="message">error message</param>
		/// <param name="innerException">The any exception that we need to wrap.</param>
		public DEException(string message, Exception innerException) : base(message, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Talnelio.DE2.Common.DEException"/> class.
		/// Uses the message specified
		/// </summary>
		/// <param name="message">error message</param>
        public DEException(string message) : this(message, null) { }
	}
}

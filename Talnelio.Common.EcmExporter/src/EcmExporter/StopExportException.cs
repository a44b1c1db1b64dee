/*
 * Exception type with only the usual four constructors, letting callers catch it apart from other
 * errors.
 */
using System;
using System.Runtime.Serialization;

namespace Talnelio.Common.EcmExporter
{
    public class StopExportException : Exception
    {
        /// <summary>
        /// Rebuilds the exception from serialized data.
        /// </summary>
        protected StopExportException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public StopExportException(string message, Exception innerException)
            : base(message, innerException) { }

        public StopExportException(string message)
            : base(message) { }

        public StopExportException() { }
    }
}

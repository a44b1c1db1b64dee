using System;
#if (!SILVERLIGHT)
using System.Runtime.Serialization;
#endif

namespace Talnelio.Common
{
    [Serializable]
    public class LicenseValidationException : Exception
    {
        public LicenseValidationException() { }
        public LicenseValidationException(string message) : base(message) { }
        public LicenseValidationException(string message, Exception inner) : base(message, inner) { }
        protected LicenseValidationException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
        public LicenseValidationException(Exception ex, string message) : base(message, ex) { }
    }
}

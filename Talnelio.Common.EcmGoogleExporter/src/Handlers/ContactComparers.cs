using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.People.v1.Data;

namespace Talnelio.Common.EcmGoogleExporter.Handlers
{
    /// <summary>
    /// Two e-mail addresses of merged contacts are one when their addresses match, ignoring case
    /// and surrounding blanks.
    /// </summary>
    internal class GoogleEmailComparer : IEqualityComparer<EmailAddress>
    {
        public bool Equals(EmailAddress x, EmailAddress y)
        {
            return string.Equals(Key(x), Key(y), StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(EmailAddress obj)
        {
            return Key(obj).ToLowerInvariant().GetHashCode();
        }

        private static string Key(EmailAddress address)
        {
            return address == null || address.Value == null ? string.Empty : address.Value.Trim();
        }
    }

    /// <summary>
    /// Two phone numbers of merged contacts are one when their digits match, so "+1 (555) 010-200"
    /// and "+15550 10200" are the same number.
    /// </summary>
    internal class GooglePhoneNumberComparer : IEqualityComparer<PhoneNumber>
    {
        public bool Equals(PhoneNumber x, PhoneNumber y)
        {
            return Key(x) == Key(y);
        }

        public int GetHashCode(PhoneNumber obj)
        {
            return Key(obj).GetHashCode();
        }

        private static string Key(PhoneNumber number)
        {
            return number == null || number.Value == null ? string.Empty : new string(number.Value.Where(char.IsDigit).ToArray());
        }
    }
}

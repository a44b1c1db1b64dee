/*
 * Extension methods that turn SDK date and decimal values into plain .NET values, returning
 * defaults instead of throwing.
 */
#region Namespace Directives

using System;
using HP.HPTRIM.SDK;

#endregion

namespace Talnelio.Common.EcmHPEContentExporter
{
    public static class HPEContentUtils
    {
        public static DateTime AsSystemDateTime(this TrimDateTime value)
        {
            // Year 0 or 1 counts as an unset date and maps to DateTime.MinValue; otherwise only
            // year through second are copied.
            if (value.Year <= 1)
            {
                return default(DateTime);
            }

            return new DateTime(
                year: value.Year,
                month: value.Month,
                day: value.DayInMonth,
                hour: value.Hour,
                minute: value.Minute,
                second: value.Second);
        }

        public static decimal AsSystemDecimal(this TrimDecimal value)
        {
            var result = default(decimal);
            // On failure TryParse sets result to 0, so unparsable text returns 0.
            decimal.TryParse(value.ToString(), out result);
            return result;
        }
    }
}

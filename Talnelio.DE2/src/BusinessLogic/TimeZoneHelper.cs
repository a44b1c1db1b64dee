/*
 * Converts DateTime values between UTC and the local time of a zone chosen by numeric id. Each
 * call reads that zone's rules from TimeZoneXmlHandler into the thread-static _tzi. Each public
 * conversion resets and reloads _tzi first, then applies Bias and DaylightBias, using
 * IsDaylightSavings to decide whether daylight time applies. The private helpers read that same
 * _tzi, so their results hold only after InitilizeTimeZoneInfo has run on the same thread. Unknown
 * ids and DateTime.MinValue are returned unchanged.
 */
#region

using System;
using Talnelio.Common.Interop.WinApi;

#endregion

namespace Talnelio.DE2.BusinessLogic
{
    internal class TimeZoneHelper
    {
        #region Fields
        /// <summary>
        /// Per-thread static state reloaded on every conversion, so concurrent calls with
        /// different zones on different threads keep their own rules.
        /// </summary>
        [ThreadStatic]
        private static TZI _tzi;
        #endregion
        #region Methods

        private static Boolean InitilizeTimeZoneInfo(UInt16 timeZoneId)
        {
            // Zeroing first means fields the parsed node leaves unset read as zero rather than as
            // the previous zone's values. A zero month then disables daylight saving in
            // IsDaylightSavings.
            ResetPreviousInfo();
            var xmlElement = TimeZoneXmlHandler.GetTimeZoneNode(timeZoneId);
            if (xmlElement != null)
            {
                TimeZoneXmlHandler.ParseTimeZoneNode(xmlElement, ref _tzi);
                return true;
            }
            return false;
        }

        private static void ResetPreviousInfo()
        {
            _tzi.Bias = 0;

            _tzi.DaylightBias = 0;

            _tzi.StandardBias = 0;

            _tzi.DaylightDate.Day = 0;
            _tzi.DaylightDate.DayOfWeek = 0;
            _tzi.DaylightDate.Hour = 0;
            _tzi.DaylightDate.Milliseconds = 0;
            _tzi.DaylightDate.Minute = 0;
            _tzi.DaylightDate.Month = 0;
            _tzi.DaylightDate.Second = 0;
            _tzi.DaylightDate.Year = 0;

            _tzi.StandardDate.Day = 0;
            _tzi.StandardDate.DayOfWeek = 0;
            _tzi.StandardDate.Hour = 0;
            _tzi.StandardDate.Milliseconds = 0;
            _tzi.StandardDate.Minute = 0;
            _tzi.StandardDate.Month = 0;
            _tzi.StandardDate.Second = 0;
            _tzi.StandardDate.Year = 0;
        }

        public static DateTime ConvertToUTC(DateTime dateTime, UInt16 timeZoneId)
        {
            // An id with no XML node leaves the input unchanged.
            if (!InitilizeTimeZoneInfo(timeZoneId))
            {
                return dateTime;
            }
            TZI tzi = TimeZoneInfo;

            // MinValue passes through, because adding a negative offset to it would throw
            // ArgumentOutOfRangeException.
            if (dateTime == DateTime.MinValue)
            {
                return dateTime;
            }

            DateTime utcTime = dateTime;

            // Daylight time is tested on the unshifted local input. With Bias 60 and DaylightBias
            // 60, a daylight-time input moves by +120 minutes and a standard-time input by +60.
            if (IsDaylightSavings(dateTime))
            {
                utcTime = utcTime.AddMinutes(tzi.DaylightBias);
            }

            utcTime = utcTime.AddMinutes(tzi.Bias); //xml file has already inverted value of bias and daylightBias

            return utcTime;
        }

        public static DateTime ConvertToLocal(DateTime dateTime, UInt16 timeZoneId)
        {
            if (!InitilizeTimeZoneInfo(timeZoneId))
            {
                return dateTime;
            }
            var tzi = TimeZoneInfo;
            if (dateTime == DateTime.MinValue)
            {
                return dateTime;
            }
            var localTime = dateTime;
            if (localTime == DateTime.MinValue)
            {
                // For undefined times, return a MinValue since MinValue+bias only results in an exception being thrown.
                // This is not a major issue, we are just keeping the export time MinValue.
                return localTime;
            }

            // This reverses ConvertToUTC: Bias is removed first, so the daylight test runs on the
            // value after removing Bias only; DaylightBias is removed afterwards.
            localTime = localTime.AddMinutes(-tzi.Bias);

            if (IsDaylightSavings(localTime))
            {
                localTime = localTime.AddMinutes(-tzi.DaylightBias);
            }

            return localTime;
        }

        protected static TZI TimeZoneInfo
        {
            get
            {
                return _tzi;
            }
        }

        /// <summary>
        /// DaylightDate.Day is passed to TransitionDate as a week ordinal, not as a day of the
        /// month.
        /// </summary>
        private static int DaylightWeek
        {
            get
            {
                return _tzi.DaylightDate.Day;
            }
        }

        private static int StandardWeek
        {
            get
            {
                return _tzi.StandardDate.Day;
            }
        }

        /// <summary>
        /// Example: if the 1st is a Wednesday (3) and dayofweek is Sunday (0), offset = -3 + 7 = 4,
        /// giving the 5th; week 2 adds 7, giving the 12th. Week 5 can overshoot into the next
        /// month, and the loop then steps back a week, so 5 means the last such weekday.
        /// </summary>
        private static DateTime TransitionDate(int year, int month, int week, int dayofweek, int hour, int minute)
        {
            // The rule's hour and minute are set on the first day, so the returned transition
            // carries that time of day, with zero seconds.
            var firstDay = new DateTime(year, month, 1, hour, minute, 0);
            var offset = dayofweek - (int) firstDay.DayOfWeek;
            if (offset < 0)
            {
                offset += 7;
            }

            var transitionDay = firstDay.AddDays(offset);
            transitionDay = transitionDay.AddDays(7 * (week - 1));

            while (transitionDay.Month != month)
            {
                transitionDay = transitionDay.AddDays(-7);
            }

            return transitionDay;
        }

        private static Boolean IsDaylightSavings(DateTime dtZoneTime)
        {
            var isDLS = false;
            var zoneMonth = dtZoneTime.Month;

            // If this zone does not have daylightsavings, just return normal time
            if (TimeZoneInfo.DaylightDate.Month == 0 || TimeZoneInfo.StandardDate.Month == 0)
            {
                return false;
            }

            if (zoneMonth == TimeZoneInfo.DaylightDate.Month)
            {
                var dtDaylight = TransitionDate(dtZoneTime.Year, TimeZoneInfo.DaylightDate.Month, DaylightWeek,
                                                TimeZoneInfo.DaylightDate.DayOfWeek, TimeZoneInfo.DaylightDate.Hour,
                                                TimeZoneInfo.DaylightDate.Minute);
                // Daylight time starts strictly after the transition instant; the exact instant
                // still counts as standard time.
                if (dtZoneTime > dtDaylight)
                {
                    isDLS = true;
                }
            }
            else if (zoneMonth == TimeZoneInfo.StandardDate.Month)
            {
                var dtStandard = TransitionDate(dtZoneTime.Year, TimeZoneInfo.StandardDate.Month, StandardWeek,
                                                TimeZoneInfo.StandardDate.DayOfWeek, TimeZoneInfo.StandardDate.Hour,
                                                TimeZoneInfo.StandardDate.Minute);
                // Daylight time ends strictly before the standard transition instant.
                if (dtZoneTime < dtStandard)
                {
                    isDLS = true;
                }
            }
            else
            {
                // When the daylight month comes first, only the months strictly between the two
                // are daylight. Otherwise the period wraps the year end: with daylight month 10
                // and standard month 3, months 11, 12, 1 and 2 are daylight.
                if (TimeZoneInfo.DaylightDate.Month < TimeZoneInfo.StandardDate.Month)
                {
                    if (zoneMonth > TimeZoneInfo.DaylightDate.Month && zoneMonth < TimeZoneInfo.StandardDate.Month)
                    {
                        isDLS = true;
                    }
                }
                else
                {
                    if (zoneMonth > TimeZoneInfo.DaylightDate.Month || zoneMonth < TimeZoneInfo.StandardDate.Month)
                    {
                        isDLS = true;
                    }
                }
            }
            return isDLS;
        }

        #endregion
    }
}

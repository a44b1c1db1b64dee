using System;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// Holds one zone's rules in a per-thread static field, so concurrent conversions for
    /// different zones on different threads each keep their own rules between loading and use.
    /// </summary>
    internal class SPS2003TimeZoneHelper
    {


        internal struct SYSTEMTIME
        {
            internal ushort Year;
            internal ushort Month;
            internal ushort DayOfWeek;
            internal ushort Day;
            internal ushort Hour;
            internal ushort Minute;
            internal ushort Second;
            internal ushort Milliseconds;
        }

		/// <summary>
		/// Bias values are minutes; local time plus Bias gives UTC, so a zone one hour ahead of UTC
		/// would carry Bias -60.
		/// </summary>
		internal struct TZI
        {
            internal int Bias;
            internal int StandardBias;
            internal int DaylightBias;
            internal SYSTEMTIME StandardDate;
            internal SYSTEMTIME DaylightDate;
        }

        #region Fields (1)

		[ThreadStatic]
		private static TZI _tzi;
		
		#endregion Fields

		#region Methods (6)

		/// <summary>
		/// Clears the previous zone first, so a zone missing from the file or missing some elements
		/// never inherits values from the last zone loaded.
		/// </summary>
		private static bool InitilizeTimeZoneInfo(ushort timeZoneId)
        {
            System.Xml.XmlNode timezoneNode;

            ResetPreviousInfo();
            timezoneNode = TimeZoneXMLHandler.GetTimeZoneNode(timeZoneId);
            if (timezoneNode != null)
            {
                TimeZoneXMLHandler.ParseTimeZoneNode(timezoneNode, ref _tzi);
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

		/// <summary>
        /// The MOSS 2007 SDC web service reurns SPDateTime in un converted format.
        /// This fucntion is used to convert the datetime to Utc from local timezonetime.
        /// </summary>
        /// <param name="dateTime">Unconvert datetime obtained from MOSS 2007 SDC web service for a specific time zone.</param>
        /// <param name="timeZoneId">The timezone that this datetime specifies.</param>
        /// <returns>Convetred datetime in UTC.</returns>
        public static DateTime ConvertToUTC(DateTime dateTime, ushort timeZoneId)
        {
            TZI tzi;

            // An unknown zone or an unreadable file returns the input unchanged instead of
            // failing.
            if (InitilizeTimeZoneInfo(timeZoneId) == false)
                return dateTime;

            tzi = TimeZoneInfo;

            // DateTime.MinValue is passed through untouched, since subtracting minutes from it
            // would throw ArgumentOutOfRangeException.
            if (dateTime == DateTime.MinValue)
            {
                return dateTime;
            }
            else
            {
                DateTime tempDateTime = dateTime;
                // Daylight saving is judged on the local value, before the bias is applied.
                if (IsDaylightSavings(dateTime))
                {
                    // With Bias 300 and DaylightBias -60, 10:00 local in summer gives 10:00 - 60 +
                    // 300 = 14:00 UTC.
                    tempDateTime = tempDateTime.AddMinutes(tzi.DaylightBias);
                }
                tempDateTime = tempDateTime.AddMinutes(tzi.Bias);
                return tempDateTime;
            }
        }

        /// <summary>
        /// The MOSS 2007 SDC web service reurns SPDateTime in UTC.
        /// This fucntion is used to convert the datetime from UTC to any other timezone.
        /// </summary>
        /// <param name="dateTime">datetime obtained from MOSS 2007 SDC web service.</param>
        /// <param name="timeZoneId">The timezone that this datetime needs to be converted to.</param>
        /// <returns>Convetred datetime in specified timezone.</returns>
        public static DateTime ConvertToLocal(DateTime dateTime, ushort timeZoneId)
        {
            TZI tzi;

            if (InitilizeTimeZoneInfo(timeZoneId) == false)
                return dateTime;

            tzi = TimeZoneInfo;

            if (dateTime == DateTime.MinValue)
            {
                return dateTime;
            }
            else
            {
                DateTime tempDateTime = dateTime;
                if (tempDateTime == DateTime.MinValue)
                    return tempDateTime;
                tempDateTime = tempDateTime.AddMinutes(-(tzi.Bias));
                // Here the test runs on the shifted local standard time, not on the UTC input.
                if (IsDaylightSavings(tempDateTime))
                {
                    // Mirrors ConvertToUTC: with Bias 300 and DaylightBias -60, 14:00 UTC gives
                    // 14:00 - 300 + 60 = 10:00 local.
                    tempDateTime = tempDateTime.AddMinutes(-(tzi.DaylightBias));
                }
                return tempDateTime;
            }
        }

		/// <summary>
        /// Computes the date at which the transition from Standard time to
        /// Daylight time or from Daylight savings to standard time occurs for the
        /// specified timezone and year.
        /// </summary>
        /// <remarks>
        /// Because for some speacial days the implementation is tricky, then it is necessary to have the algorithm that satisfies all cases.
        ///
        /// For example: If Year = 2017 Month = 3 week = 5 day = 2, day of week = 3.
        /// In this case, following the normal algorithm -without the modification-, the obtained date would be
        /// 03/08/2017, but the correct one is 03/29/2017.
        ///
        /// </remarks>
        private static DateTime TransitionDate(int year, int month, int week, int dayofweek, int hour, int minute)
        {
            // Starts on day 1 of the month at the transition hour and minute, so the result
            // carries the transition time of day.
            DateTime date = new DateTime(year, month, 1, hour, minute, 0);
            // dayofweek uses Sunday = 0 like System.DayOfWeek; adding 7 to a negative gap always
            // lands on the first matching weekday on or after the 1st.
            int diff = dayofweek - (int)date.DayOfWeek;

    
            if (diff < 0)
            {
                diff += 7;
            }

            date = date.AddDays(diff);
            // Week 5 means the last such weekday: in March 2017 the first Tuesday is the 7th, four
            // weeks on is April 4, and stepping back a week gives March 28.
            date = date.AddDays((7 * (week - 1)));

            while (date.Month != month)
            {
                date = date.AddDays(-7);
            
            }

            return date;
        }

        /// <summary>
        /// Whether given date is in Daylight savings period for the specified Time zone.
        /// </summary>
        private static bool IsDaylightSavings(DateTime dtZoneTime)
        {
            bool isDST = false;

            int month = dtZoneTime.Month;

            // A zone whose file gives no month for either transition is treated as never observing
            // daylight saving.
            if ((TimeZoneInfo.DaylightDate.Month == 0) || (TimeZoneInfo.StandardDate.Month == 0))
                return false;

            // Only in a transition month is the exact date computed; every other month is decided
            // by month number alone.
            if (month == TimeZoneInfo.DaylightDate.Month)
            {
                DateTime daylightStart = TransitionDate(dtZoneTime.Year, TimeZoneInfo.DaylightDate.Month, DaylightWeek,
                                           TimeZoneInfo.DaylightDate.DayOfWeek, TimeZoneInfo.DaylightDate.Hour,
                                           TimeZoneInfo.DaylightDate.Minute);

                if (dtZoneTime > daylightStart)
                {
                    isDST = true;
                }
            }
            else if (month == TimeZoneInfo.StandardDate.Month)
            {
                DateTime daylightEnd = TransitionDate(dtZoneTime.Year, TimeZoneInfo.StandardDate.Month, StandardWeek,
                                         TimeZoneInfo.StandardDate.DayOfWeek, TimeZoneInfo.StandardDate.Hour,
                                         TimeZoneInfo.StandardDate.Minute);

                if (dtZoneTime < daylightEnd)
                {
                    isDST = true;
                }
            }
            else if (TimeZoneInfo.DaylightDate.Month < TimeZoneInfo.StandardDate.Month)
            {
                if (month > TimeZoneInfo.DaylightDate.Month && month < TimeZoneInfo.StandardDate.Month)
                {
                    isDST = true;
                }
            }
            else
            {
                if (month > TimeZoneInfo.DaylightDate.Month || month < TimeZoneInfo.StandardDate.Month)
                {
                    isDST = true;
                }
            }
            return isDST;
        }

		#endregion Methods

		#region Properties (3)

		
		protected static TZI TimeZoneInfo
        {
            get
            {
                return _tzi;
            }
        }

        /// <summary>
        /// The file's Day value is read as the week of the month (1-5), not a calendar day.
        /// </summary>
        private static int DaylightWeek
        {
            get { return _tzi.DaylightDate.Day; }
        }

        private static int StandardWeek
        {
            get { return _tzi.StandardDate.Day; }
        }
		
		#endregion Properties
    }
}

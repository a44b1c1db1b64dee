/*
 * Builds a DateTime from a string in the fixed-position form yyyy-MM-ddTHH:mm:ss, with an optional
 * .fff fraction, by reading each field at a set offset and passing the fields to the DateTime
 * constructor with a Gregorian calendar.
 */
using System;
using System.Globalization;

namespace Talnelio.Common
{
    public static class DateUtils
    {        
        public static DateTime CreateSystemDateTimeFromXmlDataDateTimeFormat(string strDt, bool fPreserveMilliseconds)
        {
            if (string.IsNullOrEmpty(strDt))
                throw new ArgumentNullException(strDt);

            // Fields are read by position only, so the separator characters are never checked, and
            // a string shorter than 19 characters throws from Substring.
            int year = Convert.ToInt32(strDt.Substring(0,4), CultureInfo.InvariantCulture);
            int month = Convert.ToInt32(strDt.Substring(5,2), CultureInfo.InvariantCulture);
	        int day = Convert.ToInt32(strDt.Substring(8,2), CultureInfo.InvariantCulture);
	        int hour = Convert.ToInt32(strDt.Substring(11,2), CultureInfo.InvariantCulture);
            int minute = Convert.ToInt32(strDt.Substring(14,2), CultureInfo.InvariantCulture);
	        int second = Convert.ToInt32(strDt.Substring(17,2), CultureInfo.InvariantCulture);
	        int millisecond = 0;

            // Only the first three fraction digits are used: a fraction of .1234567 gives 123 ms,
            // while .12 or no fraction gives 0.
            if (fPreserveMilliseconds && strDt.Length >= 23 && strDt[19] == '.' &&
                char.IsDigit(strDt[20]) && char.IsDigit(strDt[21]) && char.IsDigit(strDt[22]))
            {
				millisecond = System.Convert.ToInt32(strDt.Substring(20,3), CultureInfo.InvariantCulture);
		    }

            return new DateTime(	
                                  year,
                                  month,
                                  day,
                                  hour,
                                  minute,
                                  second,
                                  millisecond,
                                 new GregorianCalendar()                                            
                                );

        }
    }
}

/*
 * Converts a UTC DateTime to local time in a given SharePoint time zone through
 * SPTimeZone.UTCToLocalTime.
 */
using Microsoft.SharePoint;
using System;

namespace Talnelio.Common.SPS2007Handler
{
    public class SPDateTimeUtils
    {
        public static DateTime ConvertToSPDateTime(DateTime dateTime, SPTimeZone timezone) 
        {
            return timezone.UTCToLocalTime(dateTime);
        }
    }
}

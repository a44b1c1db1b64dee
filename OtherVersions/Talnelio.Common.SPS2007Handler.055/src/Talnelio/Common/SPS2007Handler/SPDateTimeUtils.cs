/*
 * Converts a UTC DateTime into the local time of the given SharePoint time zone through
 * SPTimeZone.UTCToLocalTime. A null timezone throws.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;

namespace Talnelio.Common.SPS2007Handler
{
    public class SPDateTimeUtils
    {
        public static DateTime ConvertToSPDateTime( DateTime dateTime, SPTimeZone timezone )
        {
            return timezone.UTCToLocalTime( dateTime );
        }
    }
}

/*
 * Formats dates as ISO 8601 round-trip strings for SharePoint.
 */
using System;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public static class SPDateUtils
    {
        public static string ToSpDateTime(this DateTime localDateTime, Microsoft.SharePoint.Client.TimeZone timezone)
        {
            return ToSpDateTime(localDateTime, 0);
        }
        public static string ToSpDateTime(this DateTime localDateTime, int id = 0)
        {
            // The "o" pattern keeps fractional seconds and, depending on the value's Kind, a Z or
            // an offset.
            return localDateTime.ToString("o");
        }
    }                       
}

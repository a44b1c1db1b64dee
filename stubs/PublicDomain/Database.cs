// Stand-in for the PublicDomain library's zone database (PublicDomain.ZoneInfo.Database), which
// NuGet does not serve. Only what Talnelio.Common.TimeZoneConverter calls: zones are looked up by
// their IANA name in the machine's own time-zone data (System.TimeZoneInfo).
using System;
using System.IO;

namespace PublicDomain.ZoneInfo
{
    public static class Database
    {
        /// <summary>
        /// The folder of zone files named by the caller; the machine's own zone data is used, so
        /// only a missing folder is an error.
        /// </summary>
        public static void LoadFiles(string directory)
        {
            if (!Directory.Exists(directory))
                throw new DirectoryNotFoundException(directory);
        }

        public static TzTimeZone GetZone(string name)
        {
            return new TzTimeZone(TimeZoneInfo.FindSystemTimeZoneById(name));
        }
    }

    public class TzTimeZone
    {
        private readonly TimeZoneInfo zone;

        public TzTimeZone(TimeZoneInfo zone)
        {
            this.zone = zone;
        }

        /// <summary>Converts a time of this zone to UTC; a UTC time is returned unchanged.</summary>
        public DateTime ConvertToUtc(DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Utc)
                return dateTime;
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified), this.zone);
        }
    }
}

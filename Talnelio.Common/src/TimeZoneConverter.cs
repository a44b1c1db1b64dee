using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Talnelio.Common
{
    /// <summary>
    /// One windowsZones.xml entry pairing an "other" zone name with a Windows zone type and the
    /// text taken from the preceding comment.
    /// </summary>
    public class MapZone
    {
        public String OffSetTime;
        public String IANATimeZone;
        public String WindowsTimeZone;

        public MapZone(String iANATimeZone, String windowsTimeZone, String offSetTime)
        {
            this.IANATimeZone = iANATimeZone;
            this.WindowsTimeZone = windowsTimeZone;
            this.OffSetTime = offSetTime;
        }

        public override string ToString()
        {
            return this.OffSetTime + " - " + this.WindowsTimeZone;
        }
    }

    /// <summary>
    /// Windows uses a time zone listing that uses formatting specific to WIndows.
    /// Langugages such as Java and Python use the "Olson" naming convention for their
    /// time zone representations; sometimes referred to as the "tz" database.
    /// For a given UTC time, can determine the local time based upon the
    /// geographic area that the zone represents.
    /// 
    /// Windows Time zones can also be used to display local time for a
    /// user, though their time zone names do not follow any geographic
    /// region format.
    /// 
    /// Queries and objects such as System.DateTime use UTC times to save dates.  but
    /// may require local times to display results.
    /// 
    /// This object converts the IANA time zone to a usable
    /// windows time zone for us to display date conversions for the user.
    /// 
    /// </summary>
    public static class TimeZoneConverter
    {
        /// <summary>
        /// Filled once by the static constructor and never cleared afterwards.
        /// </summary>
        private static List<MapZone> TimeZoneList;
        public static List<MapZone> ZoneStandardMaps;
        private static Dictionary<String, String> ZoneListStandardMaps;
        private static String _selectedStandardTimeZone;
        public static String SelectedStandardTimeZone
        {
            get { return TimeZoneConverter._selectedStandardTimeZone; }
            set { TimeZoneConverter._selectedStandardTimeZone = value; }
        }
        private static String _ianaTimeZone;
        public static String IANATimeZone
        {
            get { return TimeZoneConverter._ianaTimeZone; }
            private set { TimeZoneConverter._ianaTimeZone = value; }
        }

        /// <summary>
        /// Both loads swallow and log their own errors, so a missing data file leaves the lists
        /// empty instead of failing type initialization.
        /// </summary>
        static TimeZoneConverter()
        {
            TimeZoneConverter.TimeZoneList = new List<MapZone>();
            TimeZoneConverter.ZoneStandardMaps = new List<MapZone>();
            TimeZoneConverter.ZoneListStandardMaps = new Dictionary<string, string>();
            LoadFromDisk();
            LoadTimeZoneData();
        }

        /// <summary>
        /// Reads windowsZones.xml beside the executing assembly. Returns null when the read fails,
        /// which makes the later LoadXml throw and skip the whole mapping.
        /// </summary>
        private static String LoadFile()
        {
            try
            {
                using (var zoneListReader = new StreamReader(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\windowsZones.xml"))
                {
                    return zoneListReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Normal, "An error occured loading doing Symetrys to Windows mapping: '{0}'", ex);
            }
            return null;
        }

        /// <summary>
        /// This process replaced Reflection with XML file load and parsing.
        /// </summary>
        private static void LoadTimeZoneData()
        {
            try
            {
                var fileContent = LoadFile();
                var doc = new XmlDocument();
                doc.LoadXml(fileContent);

                // A missing path gives a null node, and the catch below then logs the
                // NullReferenceException.
                var mapZones = doc.SelectSingleNode("supplementalData/windowsZones/mapTimezones");

                if (mapZones.HasChildNodes)
                {
                    MapZone mapItem = null;
                    String mapItemStandardValue = "";
                    foreach (var zoneChild in mapZones.ChildNodes)
                    {
                        if (zoneChild is XmlComment)
                        {
                            Console.WriteLine(((XmlNode)zoneChild).InnerText);
                            // Takes the text from "(" through the following ")", so
                            // "(UTC+01:00) Paris" gives "(UTC+01:00)". Without a parenthesised
                            // part the whole comment text is used.
                            var commentText = ((XmlNode)zoneChild).InnerText;
                            var openIndex = commentText.IndexOf('(');
                            var closeIndex = openIndex < 0 ? -1 : commentText.IndexOf(')', openIndex);
                            mapItemStandardValue = closeIndex < 0 ? commentText : commentText.Substring(openIndex, closeIndex - openIndex + 1);
                            continue;
                        }
                        // Every non-comment child must carry "type" and "other" attributes. A
                        // missing one throws and ends the loop, but entries already added are
                        // kept.
                        var c1RightHandType = ((XmlNode)zoneChild).Attributes["type"].Value.ToString();
                        mapItem = new MapZone(((XmlNode)zoneChild).Attributes["other"].Value.ToString(), c1RightHandType, mapItemStandardValue);
                        TimeZoneList.Add(mapItem);
                        // The key pairs the comment text with the Windows type, so
                        // ZoneStandardMaps keeps only the first entry per pair while TimeZoneList
                        // keeps every entry.
                        var mapKey = mapItemStandardValue + "-" + c1RightHandType;
                        if (ZoneListStandardMaps.ContainsKey(mapKey))
                            continue;
                        ZoneListStandardMaps.Add(mapKey, c1RightHandType);
                        ZoneStandardMaps.Add(mapItem);
                    }
                    //we no longer need this data in memory.
                    ZoneListStandardMaps.Clear();
                }

            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Normal, "An error occured loading doing Symetrys to Windows mapping: '{0}'", ex);
            }

        }
        /// <summary>
        /// Loads the zone database from the TimezoneIannaXMLExtrude folder beside the assembly. It
        /// runs before the mapping so ConvertToUtc can resolve zones.
        /// </summary>
        private static void LoadFromDisk()
        {
            try
            {
                PublicDomain.ZoneInfo.Database.LoadFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\TimezoneIannaXMLExtrude");
            }
            catch (Exception)
            {
                Log.WriteLine(LogLevel.Normal, "An error occured loading TimeZone data from Disk");
            }
        }

        /// <summary>
        /// Converts a date to a Universal Time using the zone data loaded from disk
        /// for the selected standard time zone.
        /// Falls back to the local time conversion when no zone is selected
        /// or the selected zone cannot be found.
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static DateTime ConvertToUtc(DateTime dateTime)
        {
            // A null or empty selection uses the machine's local zone through ToUniversalTime.
            if (!String.IsNullOrEmpty(SelectedStandardTimeZone))
            {
                try
                {
                    return PublicDomain.ZoneInfo.Database.GetZone(SelectedStandardTimeZone).ConvertToUtc(dateTime);
                }
                catch (Exception ex)
                {
                    // The message logs IANATimeZone, not the SelectedStandardTimeZone that failed
                    // to resolve.
                    Log.WriteLine(LogLevel.Normal, "Could not select TzTimeZone by '{0}', using local time variable.", IANATimeZone, ex);
                    // A Kind of Utc passes unchanged through ToUniversalTime, and Unspecified is
                    // treated as local.
                    return dateTime.ToUniversalTime();
                }
            }
            else
            {
                Log.WriteLine(LogLevel.Normal, "Time zone was not selected");
            }
            
            return dateTime.ToUniversalTime();
        }
    }
}

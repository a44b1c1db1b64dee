/*
 * Loads a time-zone XML file once and copies one zone's rules into the TZI struct that
 * SPS2003TimeZoneHelper converts with. GetTimeZoneNode must run first: it records the id that
 * later parse logs report, loads the document if needed and finds the zone element.
 * ParseTimeZoneNode then walks that element's children and hands StandardTime and DaylightTime to
 * their own parsers, which both feed ParseDateNode. Values are written straight into the caller's
 * struct through ref, so a field whose text fails to parse keeps what it had before; the helper
 * zeroes the struct before each load.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Talnelio.Common;

namespace Talnelio.Common.SP2013OnlineHandler
{
    internal static class TimeZoneXMLHandler
    {
        /// <summary>
        /// Tells ParseDateNode which of the two SYSTEMTIME members of TZI to fill.
        /// </summary>
        internal enum SourceDate
        {
            Standard = 0,
            Daylight
        }
        /// <summary>
        /// Set on every GetTimeZoneNode call and read only by the parse-failure log messages.
        /// </summary>
        private static UInt16 _timeZoneId;
        /// <summary>
        /// Stays null until a load succeeds, so a failed load is tried again on the next call.
        /// </summary>
        private static XmlDocument _timeZoneXmlDoc;

        #region Methods (6)

        internal static XmlNode GetTimeZoneNode(UInt16 id)
        {
            _timeZoneId = id;

            // The file is read from the executable's folder once; later calls reuse the parsed
            // document for any id.
            if (_timeZoneXmlDoc == null)
            {
                FileStream stream = null;
                try
                {
                    using (stream = File.OpenRead(Path.Combine(Utils.GetExeFilePath(), "TIMEZONE.XML")))
                    {
                        _timeZoneXmlDoc = new XmlDocument();
                        // With no resolver, the parser does not fetch external DTDs or entities
                        // that the file refers to.
                        _timeZoneXmlDoc.XmlResolver = null;
                        _timeZoneXmlDoc.Load(stream);
                    }
                }
                catch (Exception ex)
                {
                    if (stream != null)
                    {
                        stream.Dispose();
                        stream.Close();
                    }

                    Log.WriteLine("TimeZone.xml", "Failed to load the TimeZone.xml file.", ex);
                    // A null return makes the helper's conversions hand back the input time
                    // unchanged.
                    return null;
                }
            }

            XmlNode timezoneNode = null;
            try
            {
                // The id is a ushort, so the XPath literal holds only digits; SelectSingleNode
                // returns null when no TimeZone element has that ID, and the catch below runs only
                // if the query throws.
                timezoneNode = _timeZoneXmlDoc.SelectSingleNode("//TimeZone[@ID= \"" + id.ToString() + "\"]");
            }
            catch
            {
                Log.WriteLine("TimeZone.xml", 
                    String.Format("Could not find time zone id '{0}' in TimeZone.Xml file.", id));
            }
            
            return timezoneNode;
            
        }

        /// <summary>
        /// Child element names match in any letter case; unknown children are skipped, and a
        /// missing child leaves its field at the value it already had.
        /// </summary>
        internal static void ParseTimeZoneNode(XmlNode timezoneNode, ref SPS2003TimeZoneHelper.TZI tzi)
        {
            foreach (XmlNode innerTimeZoneNode in timezoneNode.ChildNodes)
            {
                if (String.Compare(innerTimeZoneNode.Name, "Bias", true, CultureInfo.InvariantCulture) == 0)
                {
                    int bias;
                    if (Int32.TryParse(innerTimeZoneNode.InnerText, out bias))
                    {
                        tzi.Bias = bias;
                    }
                    else
                    {
                        Log.WriteLine("TimeZone.Xml",
                            String.Format("Failed to parse Bias from TimeZone.xml file for time zone id '{0}' ", _timeZoneId));
                    }
                }
                else if (String.Compare(innerTimeZoneNode.Name, "StandardTime", true, CultureInfo.InvariantCulture) == 0)
                {
                    // StandardTime and DaylightTime each carry their own Bias, stored in
                    // StandardBias or DaylightBias, apart from the top-level Bias handled above.
                    ParseStandardTimeNode(innerTimeZoneNode, ref tzi);
                }
                else if (String.Compare(innerTimeZoneNode.Name, "DaylightTime", true, CultureInfo.InvariantCulture) == 0)
                {
                    ParseDaylightTimeNode(innerTimeZoneNode, ref tzi);
                }
            }
        }

        /// <summary>
        /// Same shape as ParseDaylightTimeNode; only the bias field and the SourceDate passed on
        /// differ.
        /// </summary>
        internal static void ParseStandardTimeNode(XmlNode standardTimeNode, ref SPS2003TimeZoneHelper.TZI tzi)
        {
            foreach (XmlNode innerStandardTimeNode in standardTimeNode.ChildNodes)
            {
                if (String.Compare(innerStandardTimeNode.Name, "Bias", true, CultureInfo.InvariantCulture) == 0)
                {
                    int bias;
                    if (Int32.TryParse(innerStandardTimeNode.InnerText, out bias))
                    {
                        tzi.StandardBias = bias;
                    }
                    else
                    {
                        Log.WriteLine("TimeZone.Xml",
                            String.Format("Failed to parse Bias from TimeZone.xml file for time zone id '{0}' ", _timeZoneId));
                    }
                }
                else if (String.Compare(innerStandardTimeNode.Name, "Date", true, CultureInfo.InvariantCulture) == 0)
                {
                    ParseDateNode(innerStandardTimeNode, ref tzi, SourceDate.Standard);
                }
            }
        }

        internal static void ParseDaylightTimeNode(XmlNode daylightTimeNode, ref SPS2003TimeZoneHelper.TZI tzi)
        {
            foreach (XmlNode innerDaylightTimeNode in daylightTimeNode.ChildNodes)
            {
                if (String.Compare(innerDaylightTimeNode.Name, "Bias", true, CultureInfo.InvariantCulture) == 0)
                {
                    int bias;
                    if (Int32.TryParse(innerDaylightTimeNode.InnerText, out bias))
                    {
                        tzi.DaylightBias = bias;
                    }
                    else
                    {
                        Log.WriteLine("TimeZone.Xml",
                            String.Format("Failed to parse Bias from TimeZone.xml file for time zone id '{0}' ", _timeZoneId));
                    }
                }
                else if (String.Compare(innerDaylightTimeNode.Name, "Date", true, CultureInfo.InvariantCulture) == 0)
                {
                    ParseDateNode(innerDaylightTimeNode, ref tzi, SourceDate.Daylight);
                }
            }
        }

        /// <summary>
        /// Every child of a Date element is parsed as an unsigned 16-bit number before its name is
        /// checked, so text that is negative, above 65535 or not numeric is logged even for names
        /// the switch ignores.
        /// </summary>
        internal static void ParseDateNode(XmlNode innerDateNode, ref SPS2003TimeZoneHelper.TZI tzi, SourceDate source)
        {
            foreach (XmlNode datePartNode in innerDateNode.ChildNodes)
            {
                UInt16 value;

                if (UInt16.TryParse(datePartNode.InnerText, out value))
                {
                    // Unlike the element names in the methods above, these names must match in
                    // exact case; for example, a child named "month" is parsed but not stored.
                    switch (datePartNode.Name)
                    {
                        case "Month":
                            if (source == SourceDate.Standard)
                                tzi.StandardDate.Month = value;
                            else
                                tzi.DaylightDate.Month = value;
                            break;

                        // The helper reads Day as a week of the month for TransitionDate, not as a
                        // calendar day; for example, Day 2 with DayOfWeek 0 in month 3 means the
                        // second Sunday of March.
                        case "Day":
                            if (source == SourceDate.Standard)
                                tzi.StandardDate.Day = value;
                            else
                                tzi.DaylightDate.Day = value;
                            break;

                        case "Hour":
                            if (source == SourceDate.Standard)
                                tzi.StandardDate.Hour = value;
                            else
                                tzi.DaylightDate.Hour = value;
                            break;

                        case "Minute":
                            if (source == SourceDate.Standard)
                                tzi.StandardDate.Minute = value;
                            else
                                tzi.DaylightDate.Minute = value;
                            break;

                        case "Second":
                            if (source == SourceDate.Standard)
                                tzi.StandardDate.Second = value;
                            else
                                tzi.DaylightDate.Second = value;
                            break;

                        case "Milliseconds":
                            if (source == SourceDate.Standard)
                                tzi.StandardDate.Milliseconds = value;
                            else
                                tzi.DaylightDate.Milliseconds = value;
                            break;
                        case "Year":
                            if (source == SourceDate.Standard)
                                tzi.StandardDate.Year = value;
                            else
                                tzi.DaylightDate.Year = value;
                            break;

                        // Holds the day index (0 to 6) that TransitionDate compares with the first
                        // day of the month's DayOfWeek value.
                        case "DayOfWeek":
                            if (source == SourceDate.Standard)
                                tzi.StandardDate.DayOfWeek = value;
                            else
                                tzi.DaylightDate.DayOfWeek = value;
                            break;

                    }
                }
                else
                {
                    // The field is left as it was, so a month that fails here stays 0, and a zero
                    // month makes the helper treat every date as standard time.
                    Log.WriteLine("TimeZone.xml",
                        String.Format("Could not read '{0}' for time zone id '{1}'", datePartNode.Name, _timeZoneId));
                }
            }
        }

        #endregion Methods
    }
}

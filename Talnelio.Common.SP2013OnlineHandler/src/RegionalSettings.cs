/*
 * Holds a site's regional settings as strings, with two read-only numeric views parsed from them.
 */
using System;

namespace Talnelio.Common.SP2013OnlineHandler
{
    [Serializable]
    public  class RegionalSettings
    {

        public string Language
        {
            get;
            set;
        }
        public uint LCID
        {
            get {
                uint val;
                // Language is parsed as a number, e.g. "1033" gives 1033; null or non-numeric text
                // such as "en-US" gives 0.
                return UInt32.TryParse(Language,out val) ? val : 0;
            }
            
        }
        public string Locale
        {
            get; 
            set; 
        }
        public string AdvanceHijri
        {
            get; 
            set; 
        }
        public string CalendarType
        {
            get;
            set;
        }
        public string Time24
        {
            get;
            set;
        }
        public string TimeZone
        {
           get;
            set;
        }
        public UInt16 TimeZoneId
        {
            get
            {
                UInt16 val;
                // The same rule applies to TimeZone, but limited to 0–65535, so "70000" also gives
                // 0.
                return UInt16.TryParse(TimeZone, out val) ? val : (UInt16)0;
            }
        }
        public string SortOrder
        {
            get;
            set;
        }
        public string Presence
        {
            get;
            set;
        }
    }
}

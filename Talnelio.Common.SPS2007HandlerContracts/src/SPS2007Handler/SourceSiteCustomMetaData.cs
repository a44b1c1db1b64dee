/*
 * Carries a source site's regional, calendar and work-week settings as a data contract, sent as
 * the SourceSiteCustomMetaData body member of CreateWebRequest. Each public property reads and
 * writes one private field with no checks or conversion, so whatever the caller sets is sent as
 * is. Most values are nullable, so null can mark a setting that was not supplied, while the two
 * booleans always carry a value.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Represent the source site custom metadata.
    /// </summary>
    [DataContract]
    public class SourceSiteCustomMetaData
    {
        /// <summary>
        /// Backing fields are named after their setting groups, but the serialized names come from
        /// the properties because DataMember sits on the properties. Renaming a property changes
        /// the wire contract; renaming a field does not.
        /// </summary>
        private int? _defaultLanguage;
        private int? _regionInformationTemplateID;
        private int? _regionInformationConfiguration;
        private uint? _locale;
        private short? _collation;
        private ushort? _defaultTimeZone;
        private short? _calendarInformationCalendarType;
        private short? _calendarInformationAdjustHijriDays;
        /// <summary>
        /// Not nullable, unlike its neighbours: an unset value is sent as false and cannot be told
        /// apart from an explicit false. The same holds for _time24.
        /// </summary>
        private bool _calendarInformationShowWeeks;
        private short? _alternateCalendarInformationCalendarType;
        private short? _regionalSettingsWorkWeek;
        private uint? _firstDayOfWeek;
        private short? _firstWeekOfYear;
        private short? _workDayStartHour;
        private short? _workDayEndHour;
        private bool _time24;
        /// <summary>
        /// Each dictionary's values are typed as object, so only runtime types that the data
        /// contract serializer recognizes can round-trip. A null list is sent as null, not as an
        /// empty list.
        /// </summary>
        private List<Dictionary<string, object>> _meetingSeriesCollection;

        [DataMember]
        public int? Language
        {
            get { return _defaultLanguage; }
            set { _defaultLanguage = value; }
        }

        [DataMember]
        public int? TemplateID
        {
            get { return _regionInformationTemplateID; }
            set { _regionInformationTemplateID = value; }
        }

        [DataMember]
        public int? Configuration
        {
            get { return _regionInformationConfiguration; }
            set { _regionInformationConfiguration = value; }
        }

        [DataMember]
        public uint? Locale
        {
            get { return _locale; }
            set { _locale = value; }
        }

        [DataMember]
        public short? Collation
        {
            get { return _collation; }
            set { _collation = value; }
        }

        [DataMember]
        public ushort? TimeZone
        {
            get { return _defaultTimeZone; }
            set { _defaultTimeZone = value; }
        }

        [DataMember]
        public short? CalendarType
        {
            get { return _calendarInformationCalendarType; }
            set { _calendarInformationCalendarType = value; }
        }

        [DataMember]
        public short? AdjustHijriDays
        {
            get { return _calendarInformationAdjustHijriDays; }
            set { _calendarInformationAdjustHijriDays = value; }
        }

        [DataMember]
        public bool ShowWeeks
        {
            get { return _calendarInformationShowWeeks; }
            set { _calendarInformationShowWeeks = value; }
        }

        [DataMember]
        public short? AlternateCalendarType
        {
            get { return _alternateCalendarInformationCalendarType; }
            set { _alternateCalendarInformationCalendarType = value; }
        }

        /// <summary>
        /// Exposed as WorkDays although it backs _regionalSettingsWorkWeek; the stored short is
        /// passed through without interpretation.
        /// </summary>
        [DataMember]
        public short? WorkDays
        {
            get { return _regionalSettingsWorkWeek; }
            set { _regionalSettingsWorkWeek = value; }
        }

        [DataMember]
        public uint? FirstDayOfWeek
        {
            get { return _firstDayOfWeek; }
            set { _firstDayOfWeek = value; }
        }

        [DataMember]
        public short? FirstWeekOfYear
        {
            get { return _firstWeekOfYear; }
            set { _firstWeekOfYear = value; }
        }

        /// <summary>
        /// Start and end hours are independent: nothing here checks that the start comes before the
        /// end or that either hour lies in a given range.
        /// </summary>
        [DataMember]
        public short? WorkDayStartHour
        {
            get { return _workDayStartHour; }
            set { _workDayStartHour = value; }
        }

        [DataMember]
        public short? WorkDayEndHour
        {
            get { return _workDayEndHour; }
            set { _workDayEndHour = value; }
        }

        [DataMember]
        public bool Time24
        {
            get { return _time24; }
            set { _time24 = value; }
        }

        [DataMember]
        public List<Dictionary<string, object>> MeetingSeriesCollection
        {
            get { return _meetingSeriesCollection; }
            set { _meetingSeriesCollection = value; }
        }
    }
}

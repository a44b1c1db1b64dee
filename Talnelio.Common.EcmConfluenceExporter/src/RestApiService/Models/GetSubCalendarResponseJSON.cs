/*
 * Maps the JSON of a sub-calendar lookup and flattens it, so that every payload's child
 * sub-calendars are exposed as one sequence of calendar items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models
{
    public class GetSubCalendarResponseModel
    {
        public Payload[] payload;

        public bool success;

        public bool IsSuccessful => success;

        /// <summary>
        /// A missing payload array becomes an empty sequence, so ChildCalendars can be enumerated
        /// without null checks.
        /// </summary>
        public IEnumerable<Payload> Payloads => payload ?? Enumerable.Empty<Payload>();

        public IEnumerable<ICalendarItem> ChildCalendars => Payloads.SelectMany(item => item.ChildCalendars);
    }

    public class Payload
    {
        public ChildCalendarItem[] childSubCalendars;

        public IEnumerable<ChildCalendarItem> Items => childSubCalendars ?? Enumerable.Empty<ChildCalendarItem>();

        public IEnumerable<ICalendarItem> ChildCalendars
        {
            get
            {
                return Items.Select(calendar => calendar.Calendar);
            }
        }

        public ICalendarItem FirstCalendar => ChildCalendars.FirstOrDefault();
    }

    public class ChildCalendarItem
    {
        public CalendarItem subCalendar;

        /// <summary>
        /// Null when the JSON had no subCalendar, and such nulls pass through into ChildCalendars.
        /// </summary>
        public ICalendarItem Calendar => subCalendar;
    }

    public class CalendarItem : ICalendarItem
    {
        public string timeZoneId;

        public string name;

        public string id;

        /// <summary>
        /// The raw JSON fields are exposed through the ICalendarItem names TimeZone, Id and Title.
        /// </summary>
        public string TimeZone => timeZoneId;

        public string Id => id;

        public string Title => name;
    }
}

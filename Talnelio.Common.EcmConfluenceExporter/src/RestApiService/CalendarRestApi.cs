/*
 * Builds query strings for the calendar-services REST endpoints and passes them to
 * ApiHelper.Connect, returning one part of the deserialized response: sub-calendars for a calendar
 * id, or events for a sub-calendar within a time window.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Extensions;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Models;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.RestApi;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService
{
    public class CalendarRestApi
    {
        private const string _mGetCalendarByIdApi = "rest/calendar-services/1.0/calendar/subcalendars.json";
        private const string _mGetCalendarEventApi = "rest/calendar-services/1.0/calendar/events.json";

        public static IEnumerable<ICalendarItem> GetCalendar(string id)
        {
            // The id is sent as the include query parameter, and ToParams turns the dictionary
            // into the text after the question mark; only ChildCalendars is returned.
            var pars = new Dictionary<string, string> { 
                { "include", id}, 
            };
            var resp = ApiHelper.Connect<GetSubCalendarResponseModel>(_mGetCalendarByIdApi + "?" + ApiHelper.ToParams(pars), true);
            return resp.ChildCalendars;
        }

        public static IEnumerable<ICalendarEvent> GetEvents(string id, string timeZone, DateTime start, DateTime end)
        {
            // Start and end go through ToUniversalDateString before sending, the time zone id is
            // passed unchanged, and only the Events list of the response is returned.
            var pars = new Dictionary<string, string>
            {
                { "subCalendarId", id },
                { "userTimeZoneId" , timeZone},
                { "start", start.ToUniversalDateString() },
                { "end", end.ToUniversalDateString() }
            };
            var resp = ApiHelper.Connect<GetCalendarEventsResponseModel>(_mGetCalendarEventApi + "?" + ApiHelper.ToParams(pars), true);
            return resp.Events;
        }

    }
}

// Stand-in for the generated Google Calendar API v3 client: the data classes, with the fields the exporter reads.
using System;
using System.Collections.Generic;
using Google.Apis.Requests;

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarListEntry : IDirectResponseSchema
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string TimeZone { get; set; }
        public string AccessRole { get; set; }
        public string ETag { get; set; }
    }

    public class CalendarList : IDirectResponseSchema
    {
        public IList<CalendarListEntry> Items { get; set; }
        public string NextPageToken { get; set; }
        public string ETag { get; set; }
    }

    public class EventDateTime
    {
        public string Date { get; set; }
        public DateTime? DateTime { get; set; }
        public string TimeZone { get; set; }
    }

    public class EventAttendee
    {
        public string Email { get; set; }
        public string DisplayName { get; set; }
    }

    public class EventAttachment
    {
        public string Title { get; set; }
        public string FileId { get; set; }
        public string FileUrl { get; set; }
    }

    public class EventReminder
    {
        public string Method { get; set; }
        public int? Minutes { get; set; }
    }

    public class Event : IDirectResponseSchema
    {
        public string Id { get; set; }
        public string Status { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string HtmlLink { get; set; }
        public string Kind { get; set; }
        public string Transparency { get; set; }
        public string Visibility { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }
        public CreatorData Creator { get; set; }
        public OrganizerData Organizer { get; set; }
        public EventDateTime Start { get; set; }
        public EventDateTime End { get; set; }
        public IList<string> Recurrence { get; set; }
        public string RecurringEventId { get; set; }
        public IList<EventAttendee> Attendees { get; set; }
        public IList<EventAttachment> Attachments { get; set; }
        public RemindersData Reminders { get; set; }
        public string ETag { get; set; }

        public class CreatorData
        {
            public string Email { get; set; }
            public string DisplayName { get; set; }
        }

        public class OrganizerData
        {
            public string Email { get; set; }
            public string DisplayName { get; set; }
        }

        public class RemindersData
        {
            public IList<EventReminder> Overrides { get; set; }
            public bool? UseDefault { get; set; }
        }
    }

    public class Events : IDirectResponseSchema
    {
        public IList<Event> Items { get; set; }
        public string NextPageToken { get; set; }
        public string ETag { get; set; }
    }

    public class AclRule : IDirectResponseSchema
    {
        public string Role { get; set; }
        public ScopeData Scope { get; set; }
        public string ETag { get; set; }

        public class ScopeData
        {
            public string Type { get; set; }
            public string Value { get; set; }
        }
    }

    public class Acl : IDirectResponseSchema
    {
        public IList<AclRule> Items { get; set; }
        public string ETag { get; set; }
    }
}

// Stand-in for the generated Google Calendar API v3 client (Google.Apis.Calendar.v3): a user's calendars are
// the files <content folder>\<user>\Calendars\<calendar id>.json, each a JSON array of events; an optional
// "<calendar id>.acl.json" beside it adds ACL rules to the owner's (see Google.Apis.Drive.v2/StandIn.cs).
// Recurring events are not expanded: an event's instances are the event itself. Only the members the exporter calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.StandIn;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public CalendarService(Initializer initializer) : base(initializer)
        {
            User = StandInContent.UserOf(initializer);
            StandInContent.Attach(this, User);
            CalendarList = new CalendarListResource(this);
            Events = new EventsResource(this);
            Acl = new AclResource(this);
        }

        internal string User { get; private set; }

        public CalendarListResource CalendarList { get; private set; }
        public EventsResource Events { get; private set; }
        public AclResource Acl { get; private set; }

        public override string Name { get { return "calendar"; } }
        public override string BaseUri { get { return "https://www.googleapis.com/calendar/v3/"; } }
        public override string BasePath { get { return "calendar/v3/"; } }
        public override IList<string> Features { get { return new string[0]; } }

        public static class Scope
        {
            public const string Calendar = "https://www.googleapis.com/auth/calendar";
        }

        internal string CalendarPath(string calendarId)
        {
            string path = Path.Combine(StandInContent.UserFolder(User, "Calendars"), calendarId + ".json");
            if (!File.Exists(path))
                throw new GoogleApiException(Name, "Calendar not found: " + calendarId) { HttpStatusCode = System.Net.HttpStatusCode.NotFound };
            return path;
        }

        internal CalendarListEntry Entry(string path)
        {
            string id = Path.GetFileNameWithoutExtension(path);
            return new CalendarListEntry { Id = id, Summary = id, AccessRole = "owner", TimeZone = "UTC" };
        }
    }

    public class CalendarListResource
    {
        private readonly CalendarService _service;
        internal CalendarListResource(CalendarService service) { _service = service; }

        public ListRequest List() { return new ListRequest(_service); }
        public GetRequest Get(string calendarId) { return new GetRequest(_service, calendarId); }

        public class ListRequest
        {
            private readonly CalendarService _service;
            internal ListRequest(CalendarService service) { _service = service; }

            public string PageToken { get; set; }

            /// <summary>One page of calendars, 100 as the API's default page size.</summary>
            public CalendarList Execute()
            {
                string next;
                return new CalendarList
                {
                    Items = StandInContent.Page(Directory.GetFiles(StandInContent.UserFolder(_service.User, "Calendars"), "*.json")
                        .Where(f => !f.EndsWith(".acl.json")).OrderBy(f => f, StringComparer.Ordinal).Select(_service.Entry), PageToken, 100, out next),
                    NextPageToken = next
                };
            }
        }

        public class GetRequest
        {
            private readonly CalendarService _service;
            private readonly string _calendarId;
            internal GetRequest(CalendarService service, string calendarId) { _service = service; _calendarId = calendarId; }
            public CalendarListEntry Execute() { return _service.Entry(_service.CalendarPath(_calendarId)); }
        }
    }

    public class EventsResource
    {
        private readonly CalendarService _service;
        internal EventsResource(CalendarService service) { _service = service; }

        public ListRequest List(string calendarId) { return new ListRequest(_service, calendarId); }
        public InstancesRequest Instances(string calendarId, string eventId) { return new InstancesRequest(_service, calendarId, eventId); }

        public class ListRequest
        {
            private readonly CalendarService _service;
            private readonly string _calendarId;
            internal ListRequest(CalendarService service, string calendarId) { _service = service; _calendarId = calendarId; }

            public bool? ShowDeleted { get; set; }
            public string PageToken { get; set; }

            /// <summary>One page of events, 250 as the API's default page size.</summary>
            public Events Execute()
            {
                IEnumerable<Event> events = StandInContent.ReadJson<Event>(_service.CalendarPath(_calendarId));
                if (ShowDeleted != true) events = events.Where(e => e.Status != "cancelled");
                string next;
                return new Events { Items = StandInContent.Page(events, PageToken, 250, out next), NextPageToken = next };
            }
        }

        public class InstancesRequest
        {
            private readonly CalendarService _service;
            private readonly string _calendarId;
            private readonly string _eventId;
            internal InstancesRequest(CalendarService service, string calendarId, string eventId) { _service = service; _calendarId = calendarId; _eventId = eventId; }

            public string PageToken { get; set; }

            public Events Execute()
            {
                string next;
                return new Events { Items = StandInContent.Page(StandInContent.ReadJson<Event>(_service.CalendarPath(_calendarId)).Where(e => e.Id == _eventId), PageToken, 250, out next), NextPageToken = next };
            }
        }
    }

    public class AclResource
    {
        private readonly CalendarService _service;
        internal AclResource(CalendarService service) { _service = service; }

        public ListRequest List(string calendarId) { return new ListRequest(_service, calendarId); }

        public class ListRequest
        {
            private readonly CalendarService _service;
            private readonly string _calendarId;
            internal ListRequest(CalendarService service, string calendarId) { _service = service; _calendarId = calendarId; }

            public Acl Execute()
            {
                string path = _service.CalendarPath(_calendarId);
                var rules = new List<AclRule> { new AclRule { Role = "owner", Scope = new AclRule.ScopeData { Type = "user", Value = _service.User } } };
                string aclPath = Path.ChangeExtension(path, ".acl.json");
                if (File.Exists(aclPath)) rules.AddRange(StandInContent.ReadJson<AclRule>(aclPath));
                return new Acl { Items = rules };
            }
        }
    }
}

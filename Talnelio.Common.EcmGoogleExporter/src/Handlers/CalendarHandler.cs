/*
 * Exports Google Calendar data. Each calendar a user can see becomes a folder, and each event in
 * it that has an id and is not cancelled becomes a data item carrying its fields, attendees,
 * reminders, recurrence and attachments. Every Google call goes through GetCalendarServiceSession,
 * which keeps one CalendarService per user name in the process-wide memory cache. The user name
 * travels down the tree in UserContextProperty: GetFolders reads it from the parent, CreateFolder
 * copies it onto each calendar folder, and GetGoogleItems, CreateItem and GetCalendarAcl read it
 * back along with the calendar id in IdProperty. Event property sets can be built per calendar and
 * are cached until Close.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talnelio.Common.EcmExporter;
using Talnelio.Common;
using Google.Apis.Services;
using Google.Apis.Calendar.v3;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Requests;
using System.Runtime.Caching;
using Google.Apis.Http;
using Google.Apis.Calendar.v3.Data;
using Talnelio.Common.EcmGoogleExporter.CustomOptions;
using Talnelio.Common.EcmGoogleExporter.Model;
using Talnelio.Common.ExecutionReport;
using Newtonsoft.Json;

namespace Talnelio.Common.EcmGoogleExporter.Handlers
{
    internal class CalendarHandler : ItemHandlerBase<IDirectResponseSchema>
    {
        /// <summary>
        /// Supplies CalendarsUniquePropertySet, which decides whether events share one property set
        /// or get one per calendar.
        /// </summary>
        readonly CustomOptions.CustomOptions _customOptions;
        /// <summary>
        /// The credential's UserId is compared with the requested user name to choose between using
        /// the credential directly and impersonating.
        /// </summary>
        readonly UserCredential _credential;
        /// <summary>
        /// Maps "&lt;user name&gt; &lt;calendar folder name&gt;" to the event property set built
        /// for that calendar, and is filled only when per-calendar sets are enabled.
        /// </summary>
        readonly IDictionary<string, PropertySet> _calendarsEventsPropertySets = new Dictionary<string, PropertySet>();
        public CalendarHandler(UserCredential credential, CustomOptions.CustomOptions customOptions, IExecutionReport executionReport)
            : base(executionReport)
        {
            _customOptions = customOptions;
            _credential = credential;
            // Registers both fixed sets up front, so they are known to the base class before any
            // folder or item exists.
            AllPropertySets.Add(GooglePropertySets.CalendarPropertySet);
            AllPropertySets.Add(GooglePropertySets.EventPropertySet);
        }

        private CalendarService GetCalendarServiceSession(string userName)
        {
            CalendarService calendarService = null;
            // MemoryCache.Default is shared by the whole process, so a service cached here is
            // reused by any handler that asks for the same user name.
            ObjectCache memCache = MemoryCache.Default;
            // For a user name "u", the key is "u-Google Calendars".
            string cacheKey = string.Format("{0}-{1}", userName, "Google Calendars");
            CacheItem cacheItem = memCache.GetCacheItem(cacheKey);
            if (cacheItem != null)
            {
                calendarService = cacheItem.Value as CalendarService;
                if (calendarService != null)
                {
                    // Stores the hit again with a fresh ten-minute sliding policy, so a service in
                    // steady use stays cached.
                    memCache.Set(cacheItem, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(10) });
                }
            }
            else
            {
                IConfigurableHttpClientInitializer httpClientInitializer = null;
                // When the requested user is the credential's own user, the credential authorizes
                // calls directly. Any other user goes through Utils.ImpersonateUser with the
                // Calendar scope.
                if (_credential.UserId.Equals(userName))
                {
                    httpClientInitializer = _credential;
                }
                else
                {
                    httpClientInitializer = Utils.ImpersonateUser(userName, CalendarService.Scope.Calendar);
                }

                calendarService = new CalendarService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = httpClientInitializer,
                    ApplicationName = "TalnelioExporter"
                });

                // Add inserts only when the key is absent, so if another caller stored a service
                // for this user first, that entry is kept and this freshly built one is still
                // returned.
                memCache.Add(cacheKey, calendarService, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(10) });
            }

            return calendarService;
        }

        /// <summary>
        /// Succeeds once a service for the user name can be obtained or built, and reports any
        /// exception through LastConnectionError. The password is not used. This method sets
        /// IsConnected only on failure.
        /// </summary>
        public override bool Connect(string username, string password)
        {
            try
            {
                GetCalendarServiceSession(username);
                return true;
            }
            catch (Exception ex)
            {
                IsConnected = false;
                LastConnectionError = "Failed connecting to Google Calendar service: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Lazily yields one folder per calendar-list entry for the user named in the parent's
        /// UserContextProperty. Each page is requested only when the consumer enumerates past the
        /// previous page.
        /// </summary>
        public override IEnumerable<Folder> GetFolders(Folder parent)
        {
            var item = parent.GetPropertyValue(GoogleProperties.UserContextProperty);
            CalendarService calendarService = GetCalendarServiceSession(item.ToString());

            CalendarListResource.ListRequest listRequest = calendarService.CalendarList.List();
            CalendarList calendars;
            do
            {
                calendars = listRequest.Execute();
                foreach (CalendarListEntry calendar in calendars.Items)
                {
                    yield return CreateFolder(parent, calendar);
                }
                // Copies the next-page token into the request. The loop ends when a page returns
                // no token, so a single-page list makes exactly one call.
                listRequest.PageToken = calendars.NextPageToken;
            } while (!string.IsNullOrEmpty(calendars.NextPageToken));
        }

        /// <summary>
        /// Builds the folder for one CalendarListEntry. The item must be a CalendarListEntry,
        /// because the cast result is used without a null check.
        /// </summary>
        public override Folder CreateFolder(Folder parent, IDirectResponseSchema item)
        {
            CalendarListEntry calendar = item as CalendarListEntry;

            // Utils.GetUniqueName makes the calendar summary unique among the parent's children.
            // The same unique name becomes both the folder name and TitleProperty, and later forms
            // part of the per-calendar property-set key.
            String uniqueName = Utils.GetUniqueName(parent, calendar.Summary, true);

            // The href concatenates the current tick count with the calendar id, for example ticks
            // 12345 and id "x" give "12345x", so folders built at different ticks for the same
            // calendar get different hrefs.
            GoogleFolder folder = new GoogleFolder(parent, uniqueName, DateTime.Now.Ticks + calendar.Id, GooglePropertySets.CalendarPropertySet);

            SetItemPropertyValue(folder, GoogleProperties.IdProperty, calendar.Id);
            // Tagging the folder as ItemType.Calendar is what lets GetGoogleItems list events
            // under it.
            SetItemPropertyValue(folder, GoogleProperties.ItemTypeProperty, ItemType.Calendar);
            SetItemPropertyValue(folder, GoogleProperties.TitleProperty, uniqueName);
            SetItemPropertyValue(folder, GoogleProperties.DescriptionProperty, calendar.Description);
            // Passes the user context down so that event listing and ACL calls on this folder use
            // the same user's service.
            SetItemPropertyValue(folder, GoogleProperties.UserContextProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty));
            SetItemPropertyValue(folder, GoogleProperties.LocationProperty, calendar.Location);
            SetItemPropertyValue(folder, GoogleProperties.TimeZoneProperty, calendar.TimeZone);

            return folder;
        }

        /// <summary>
        /// Renders the event's reminder overrides as HTML and returns an empty string when there
        /// are none. For a "popup" reminder of 10 minutes, the entry reads "Notification Method:
        /// popup" and "...trigger: 10 min" inside its own div.
        /// </summary>
        private string GetNotifications(Event.RemindersData remindersData)
        {
            if (remindersData == null) { return string.Empty; }

            IList<EventReminder> reminders = remindersData.Overrides;

            if (reminders == null || reminders.Count == 0) { return string.Empty; }

            StringBuilder notifications = new StringBuilder();
            notifications.AppendLine("<div>");

            foreach (EventReminder reminder in reminders)
            {
                notifications.AppendLine("<div>");

                // AppendFormat adds no line break, so both paragraphs sit between the inner
                // "<div>" line and its closing "</div>" line. Minutes is concatenated with " min"
                // before formatting.
                notifications.AppendFormat("<p>Notification Method: {0}</p>"
                                              + "<p>Number of minutes before the start of the event when the reminder should trigger: {1}</p>",
                                              reminder.Method, reminder.Minutes + " min");

                notifications.AppendLine("</div>");
            }

            notifications.AppendLine("</div>");
            return (notifications.ToString());
        }

        /// <summary>
        /// Returns the events of a calendar folder. Folders typed ItemType.Calendars yield nothing,
        /// because they hold calendars rather than events.
        /// </summary>
        protected override IEnumerable<IDirectResponseSchema> GetGoogleItems(Folder parent)
        {
            ItemType type = (ItemType)parent.GetPropertyValue(GoogleProperties.ItemTypeProperty);
            if (type == ItemType.Calendars)
                yield break;

            CalendarService service = GetCalendarServiceSession(parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString());
            // The parent's IdProperty holds the calendar id set by CreateFolder.
            EventsResource.ListRequest listRequest = service.Events.List(parent.GetPropertyValue(GoogleProperties.IdProperty).ToString());
            listRequest.ShowDeleted = false;

            Events events = null;
            List<Event> allEvents = new List<Event>();
            // Reads every page before yielding anything. A GoogleApiException on a later page is
            // logged, and the events already collected are still returned.
            try
            {
                do
                {
                    events = listRequest.Execute();
                    if (events.Items != null) allEvents.AddRange(events.Items);
                    listRequest.PageToken = events.NextPageToken;
                } while (!string.IsNullOrEmpty(events.NextPageToken));
            }
            catch (Google.GoogleApiException ex)
            {
                Log.WriteLine(LogLevel.WARNING, this, "Error when requesting events for calendar : {0}", parent.Name, ex);
            }

            if (allEvents.Count > 0)
            {
                foreach (Event gEvent in allEvents)
                {
                    // Skips events without an id and those whose status is "cancelled", in
                    // addition to ShowDeleted being false on the request.
                    if (string.IsNullOrEmpty(gEvent.Id) || gEvent.Status == "cancelled")
                        continue;
                    yield return gEvent;
                }
            }
        }

        /// <summary>
        /// Turns one Event into a single DataItem. The property set comes from
        /// GetCalendarEventsPropertySet, so it may be the shared event set or the set for this
        /// calendar.
        /// </summary>
        public override IEnumerable<Item> CreateItem(Folder parent, IDirectResponseSchema item)
        {
            string parentId = parent.GetPropertyValue(GoogleProperties.IdProperty).ToString();
            Event gEvent = item as Event;
            // The unique name is used both as the item name and as the title in log and report
            // messages below.
            String eventTitle = Utils.GetUniqueName(parent, gEvent.Summary, false);
            String title = eventTitle;

            DataItem eventItem = new DataItem(parent, eventTitle, gEvent.Id, GetCalendarEventsPropertySet(parent), string.Empty, string.Empty, null, true);

            SetItemPropertyValue(eventItem, GoogleProperties.UserContextProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty));

            SetItemPropertyValue(eventItem, GoogleProperties.TitleProperty, title);
            SetItemPropertyValue(eventItem, GoogleProperties.ItemTypeProperty, ItemType.Event);
            // The owner prefers the creator's display name and falls back to the email. The
            // calendar property does the same with the organizer.
            SetItemPropertyValue(eventItem, GoogleProperties.OwnerProperty, gEvent.Creator.DisplayName ?? gEvent.Creator.Email);
            SetItemPropertyValue(eventItem, GoogleProperties.CalendarProperty, gEvent.Organizer.DisplayName ?? gEvent.Organizer.Email);
            SetItemPropertyValue(eventItem, GoogleProperties.AlternateLinkProperty, gEvent.HtmlLink);
            SetItemPropertyValue(eventItem, GoogleProperties.KindProperty, gEvent.Kind);
            SetItemPropertyValue(eventItem, GoogleProperties.UpdatedProperty, gEvent.Updated.Value.ToUniversalTime());
            SetItemPropertyValue(eventItem, GoogleProperties.CreatedDateProperty, gEvent.Created.Value.ToUniversalTime());
            SetItemPropertyValue(eventItem, GoogleProperties.LocationProperty, gEvent.Location);
            SetItemPropertyValue(eventItem, GoogleProperties.AllDayEventProperty, IsAllDayEvent(gEvent));
            SetItemPropertyValue(eventItem, GoogleProperties.EventIdProperty, gEvent.Id);
            // An absent transparency is stored as "opaque" and an absent visibility as "default",
            // so these properties are never written as null.
            SetItemPropertyValue(eventItem, GoogleProperties.TransparencyProperty, gEvent.Transparency ?? "opaque");
            SetItemPropertyValue(eventItem, GoogleProperties.ParticipantsProperty, GetEventAttendees(gEvent));
            SetItemPropertyValue(eventItem, GoogleProperties.VisibilityProperty, gEvent.Visibility ?? "default");
            SetItemPropertyValue(eventItem, GoogleProperties.NotificationsProperty, GetNotifications(gEvent.Reminders));
            SetItemPropertyValue(eventItem, GoogleProperties.DescriptionProperty, gEvent.Description);
            // Begin and End are first set from this event's own start and end. For recurring
            // events they are overwritten below with the span of the series.
            SetItemPropertyValue(eventItem, GoogleProperties.BeginProperty, GetBeginDate(gEvent));
            SetItemPropertyValue(eventItem, GoogleProperties.EndProperty, GetEndDate(gEvent));
            SetItemPropertyValue(eventItem, GoogleProperties.EventStatusProperty, gEvent.Status);

            //recurring event
            var reccurence = gEvent.Recurrence;
            if(reccurence != null)
            {
                // Stays empty if the pattern lookup throws, and the empty string is still written
                // to ReccurenceProperty.
                string recurrencePattern = string.Empty;
                try
                {
                    RecurrenceEventUtility.GetRecurrencePattern(reccurence, GetBeginDate(gEvent), out recurrencePattern);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.ERROR, this, "Failed retrieving recurrence pattern of event titled : {0} . Parent Calender Id ({1}).", title, parentId, ex);
                    this.ExecutionReport.AddEntry(ExecutionReportEntryType.ERROR, "Failed retrieving recurrence pattern of event {0}", title);
                }

                // If the instance lookup throws, these MinValue defaults are what get written as
                // Begin and End.
                DateTime recEndDate = DateTime.MinValue;
                DateTime recStartDate = DateTime.MinValue;
                try
                {
                    // Makes extra paged Instances calls for this event id, so every recurring
                    // event costs additional requests.
                    this.GetStartAndEndDatesOfRecurringEvents(parent, gEvent.Id, out recStartDate, out recEndDate);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.ERROR, this, "Failed retrieving start and End Date for recurring event : {0} . Parent Calender Id ({1}).", title, parentId, ex);
                    this.ExecutionReport.AddEntry(ExecutionReportEntryType.ERROR, "Failed retrieving start and End Date for recurring events. {0}", title);
                }

                SetItemPropertyValue(eventItem, GoogleProperties.BeginProperty, recStartDate);
                SetItemPropertyValue(eventItem, GoogleProperties.EndProperty, recEndDate);
                SetItemPropertyValue(eventItem, GoogleProperties.ReccurenceProperty, recurrencePattern);
            }
            // Stored as the strings "True" or "False", not as a boolean.
            SetItemPropertyValue(eventItem, GoogleProperties.IsReccuringProperty, reccurence != null ? "True" : "False");

            if (gEvent.Attachments != null && gEvent.Attachments.Count > 0)
            {
                SetItemPropertyValue(eventItem, GoogleProperties.HasAttachments, true);
                foreach (EventAttachment attachment in gEvent.Attachments)
                {
                    // When an attachment has no FileId, the id is taken from its FileUrl by
                    // GenerateFileId.
                    eventItem.AddAttachment(attachment.Title, "", attachment.FileId ?? GenerateFileId(attachment));
                }
            }
            else
            {
                SetItemPropertyValue(eventItem, GoogleProperties.HasAttachments, false); 
            }

            yield return eventItem;
        }

        /// <summary>
        /// Begin comes from the first instance returned and end from the last, so the series span
        /// depends on the order and count of instances across all pages read.
        /// </summary>
        private void GetStartAndEndDatesOfRecurringEvents(Folder parent, string recurringEventId, out DateTime startDate, out DateTime endDate)
        {
            // Both dates stay at MinValue when the series returns no instances.
            startDate = endDate = DateTime.MinValue;

            string parentId = parent.GetPropertyValue(GoogleProperties.IdProperty).ToString();
            CalendarService service = GetCalendarServiceSession(parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString());

            EventsResource.InstancesRequest instancesRequest = service.Events.Instances(parentId, recurringEventId);
            List<Event> recurrenceEvents = new List<Event>();
            Events instances;
            do
            {
                instances = instancesRequest.Execute();
                if (instances.Items != null) recurrenceEvents.AddRange(instances.Items);
                instancesRequest.PageToken = instances.NextPageToken;
            } while (!string.IsNullOrEmpty(instances.NextPageToken));

            if(recurrenceEvents != null && recurrenceEvents.Count > 0)
            {
                Event firstEvent = recurrenceEvents[0];
                Event lastEvent = recurrenceEvents[recurrenceEvents.Count - 1];

                // The all-day decision is made from the first instance alone, and the last
                // instance is read in the same form.
                if(IsAllDayEvent(firstEvent))
                {
                    // all day event
                    DateTime.TryParse(firstEvent.Start.Date, out startDate);
                    // A value that fails to parse leaves the out parameter at MinValue, since
                    // TryParse sets it to default on failure.
                    DateTime.TryParse(lastEvent.End.Date, out endDate); 
                }
                else
                {
                    endDate = lastEvent.End.DateTime.Value;
                    startDate = firstEvent.Start.DateTime.Value;
                }

                // A date-only string parses to midnight with unspecified kind, which
                // ToUniversalTime treats as local time, so all-day bounds shift by the machine's
                // offset from UTC.
                endDate = endDate.ToUniversalTime();
                startDate = startDate.ToUniversalTime();
            }
        }

        /// <summary>
        /// Returns the second-to-last segment of the attachment URL split on '/'. For "a/b/X/view"
        /// the parts are a, b, X, view, and the result is "X".
        /// </summary>
        private string GenerateFileId(EventAttachment attachment)
        {
            string[] parts = attachment.FileUrl.Split('/');
            return parts[parts.Length - 2];
        }

        /// <summary>
        /// An event counts as all-day only when both start and end carry a date and neither carries
        /// a date-time. A null event is reported as not all-day.
        /// </summary>
        private bool IsAllDayEvent(Event calendarEvent)
        {
            if (calendarEvent == null) { return false; }

            // all day events doesn't have any time component
            if (calendarEvent.Start.Date != null && calendarEvent.Start.DateTime == null &&
                calendarEvent.End.Date != null && calendarEvent.End.DateTime == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists attendees as HTML, each followed by "&lt;br/&gt;", preferring the email over the
        /// display name. Two attendees p and q give "p&lt;br/&gt;q&lt;br/&gt;".
        /// </summary>
        private string GetEventAttendees(Event calendarEvent)
        {
            StringBuilder sb = new StringBuilder();
            if (calendarEvent.Attendees != null)
            {
                foreach (EventAttendee attendee in calendarEvent.Attendees)
                {
                    // Each value passes through TextUtils.EscapeCurlyBraces before being appended.
                    sb.AppendFormat("{0}<br/>", TextUtils.EscapeCurlyBraces(attendee.Email ?? attendee.DisplayName));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Timed events return their start converted to UTC. All-day events parse the date-only
        /// Start.Date, with MinValue when it is absent or unparseable.
        /// </summary>
        private DateTime GetBeginDate(Event calendarEvent)
        {
            // if there is a time & date component
            if (calendarEvent.Start.DateTime.HasValue)
            {
                return calendarEvent.Start.DateTime.Value.ToUniversalTime();
            }
            // if it's an all day event, it doesn't have both a time & date component - only a date element
            else
            {
                DateTime beginDate = DateTime.MinValue;
                DateTime.TryParse(calendarEvent.Start.Date, out beginDate);
                return beginDate.ToUniversalTime();
            }
        }

        /// <summary>
        /// Mirrors GetBeginDate for the event's end, using End.DateTime or else End.Date.
        /// </summary>
        private DateTime GetEndDate(Event calendarEvent)
        {
            // if there is a time & date component
            if (calendarEvent.End.DateTime.HasValue)
            {
                return calendarEvent.End.DateTime.Value.ToUniversalTime();
            }
            // if it's an all day event, it doesn't have both a time & date component - only a date element
            else
            {
                DateTime endDate = DateTime.MinValue;
                DateTime.TryParse(calendarEvent.End.Date, out endDate);
                return endDate.ToUniversalTime();
            }
        }

        /// <summary>
        /// The lock covers the cache lookup, the insert and the AllPropertySets addition together,
        /// so concurrent callers for the same calendar get one set.
        /// </summary>
        private PropertySet GetCalendarEventsPropertySet(Folder parent)
        {
            lock (_calendarsEventsPropertySets)
            {
                if (!_customOptions.CalendarsUniquePropertySet)
                {
                    return GooglePropertySets.EventPropertySet;
                }
                // For user "u" and calendar folder "Work", the key is "u Work", and the set is
                // named "Calendar u Work".
                String calendarId = parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString() + " " + parent.Name;
                PropertySet set;
                if (_calendarsEventsPropertySets.TryGetValue(calendarId, out set))
                {
                    return set;
                }
                set = new PropertySet("Calendar " + calendarId, "Properties of an event in calendar " + parent.Name, false);
                // The new set copies every property of the shared event set, so per-calendar items
                // carry the same fields.
                set.AddProperties(GooglePropertySets.EventPropertySet.Properties);
                _calendarsEventsPropertySets[calendarId] = set;
                // Registered once per key, because later calls return the cached set before
                // reaching this line.
                AllPropertySets.Add(set);
                return set;
            }
        }
        public override void Close()
        {
            // Emptying the cache means a later run builds and registers fresh per-calendar sets.
            _calendarsEventsPropertySets.Clear();
            base.Close();
        }

        public override IList<Google.Apis.Drive.v2.Data.Permission> GetDocumentAcl(Item item)
        {
            // This handler serves calendar ACLs only, so it refuses document ACL requests.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Expects an item whose IdProperty is a calendar id, such as a folder from CreateFolder.
        /// It returns the calendar's ACL rules, or one rule built from the user's calendar-list
        /// access role, or null when both lookups fail.
        /// </summary>
        public override IList<AclRule> GetCalendarAcl(Item item)
        {
            CalendarService service = GetCalendarServiceSession(item.GetPropertyValue(GoogleProperties.UserContextProperty).ToString());
            string calendarId = item.GetPropertyValue(GoogleProperties.IdProperty).ToString();

            try
            {
                // Returns the Items of the single ACL response.
                Acl acl = service.Acl.List(calendarId).Execute();
                return acl.Items;
            }
            catch (Exception)
            {
                //try get acl of calendar list entry
                try
                {
                    // Fallback when listing the ACL throws for any reason. The rule carries the
                    // entry's AccessRole with a "user" scope whose value is the calendar id.
                    CalendarListEntry entry = service.CalendarList.Get(calendarId).Execute();
                    AclRule aclRule = new AclRule();
                    aclRule.Role = entry.AccessRole;

                    AclRule.ScopeData scopeData = new AclRule.ScopeData();
                    scopeData.Type = "user";
                    scopeData.Value = calendarId;
                    aclRule.Scope = scopeData;

                    return new List<AclRule> { aclRule };
                }
                catch (Exception ex2)
                {
                    this.ExecutionReport.AddEntry(ExecutionReportEntryType.WARNING, "Failed exporting acl of calendar  : " + item.Name);
                    Log.WriteLine(LogLevel.WARNING, this, "Failed exporting acl of calendar '{0}'", item.Name, ex2);
                    // A null result, together with the logged warning and report entry, marks an
                    // ACL that could not be exported.
                    return null;
                }
            }
        }
    }
}

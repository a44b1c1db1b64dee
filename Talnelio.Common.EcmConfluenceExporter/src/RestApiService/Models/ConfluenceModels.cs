/*
 * Plain data holders shaped like JSON responses from a Confluence server, with lower-case public
 * fields named after the response keys. Several of them also implement exporter interfaces,
 * mapping those raw fields onto read-only properties; null arrays become empty sequences there.
 * CalendarEvent derives its times from its raw fields. End reads IsRecurring, Count, Start and
 * Duration, then hands the first occurrence's end to Recurrence.GetEndDate. The Recurrence
 * property in turn reads End and Count. ConfluenceServerManifest parses its version string once,
 * when it is set, and caches the numbers it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Extensions;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models
{
    /// <summary>
    /// One page of CQL search hits. start, limit, size and totalSize are paging counters stored as
    /// received; nothing in this class checks them against the length of results.
    /// </summary>
    public class GetCqlContentResponseModel
    {
        public global::Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.Result[] results;

        public int start;

        public int limit;

        public int size;

        public int totalSize;

        public string cqlQuery;

        public int searchDuration;

        public global::Talnelio.Common.EcmConfluenceExporter.RestApiService.Models._Links _links;
    }

    public class Result
    {
        public global::Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.Content content;

        public string title;

        public string excerpt;

        public string url;

        public global::Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.Resultglobalcontainer resultGlobalContainer;

        public string entityType;

        public string iconCssClass;

        public DateTime lastModified;

        public string friendlyLastModified;

        public long timestamp;
    }

    public class Content
    {
        public string id;

        public string type;

        public string status;

        public string title;

        public global::Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.Restrictions restrictions;

        public global::Talnelio.Common.EcmConfluenceExporter.RestApiService.Models._Links1 _links;

        public global::Talnelio.Common.EcmConfluenceExporter.RestApiService.Models._Expandable _expandable;
    }

    /// <summary>
    /// Declares no members, so none of the restrictions object's contents are held on a Content
    /// instance.
    /// </summary>
    public class Restrictions
    {
    }

    /// <summary>
    /// Link strings of a single content item. It is a separate type from the _Links used by the
    /// paged response models.
    /// </summary>
    public class _Links1
    {
        public string webui;

        public string tinyui;

        public string self;
    }

    /// <summary>
    /// Each field holds the server's string for one expandable property; only these eleven names
    /// have a place here.
    /// </summary>
    public class _Expandable
    {
        public string container;

        public string metadata;

        public string extensions;

        public string operations;

        public string children;

        public string history;

        public string ancestors;

        public string body;

        public string version;

        public string descendants;

        public string space;
    }

    public class Resultglobalcontainer
    {
        public string title;

        public string displayUrl;
    }

    /// <summary>
    /// Flat calendar event shape with no behaviour of its own. It is unrelated to CalendarEvent:
    /// the dates are DateTime values, while the localized and formatted dates and times stay as
    /// preformatted strings.
    /// </summary>
    public class ConfluenceCalendarEventItem
    {
        public string borderColor;

        public string description;

        public string className;

        public string title;

        public bool allDay;

        public string localizedStartDate;

        public string confluenceFormattedStartDate;

        public DateTime end;

        public string id;

        public string iconUrl;

        public string localizedEndDate;

        public DateTime originalStartDateTime;

        public string backgroundColor;

        public string mediumIconUrl;

        public bool expandDates;

        public string originalEndTime;

        public bool editable;

        public DateTime start;

        public string originalStartTime;

        public string eventType;

        public string textColor;

        public string subCalendarId;

        public string localizedOriginalStartDate;

        public string secondaryBorderColor;

        public string localizedEndTime;

        public bool calendarReloadRequiredOnUpdate;

        public DateTime originalEndDateTime;

        public string localizedStartTime;

        public string localizedOriginalEndDate;

        public string colorScheme;
    }

    /// <summary>
    /// A page of group members plus paging counters, adapted to the exporter's User type through
    /// Users.
    /// </summary>
    public class ConfluenceGroupMembers
    {
        public ConfluenceGroupMember[] results;

        public int start;

        public int limit;

        public int size;

        public _Links _links;

        /// <summary>
        /// The query is deferred, so each enumeration builds new User objects from the current
        /// results array. A null element in results throws when it is reached.
        /// </summary>
        public IEnumerable<User> Users
        {
            get
            {
                // Each member keeps username as both Id and Username.
                if (results != null)
                {
                    return from member in results
                           select new User(member.Id, member.Username, member.FullName, member.Email);
                           
                }
                return Enumerable.Empty<User>();
            }
        }
    }

    /// <summary>
    /// Adapts a raw member to IConfluenceGroupMember. Both Id and Username come from username; the
    /// member has no separate id field.
    /// </summary>
    public class ConfluenceGroupMember : IConfluenceGroupMember
    {
        public string username;

        public string email;

        public string displayName;

        public string Id
        {
            get
            {
                return username;
            }
        }

        public string Username
        {
            get
            {
                return username;
            }
        }

        public string FullName
        {
            get
            {
                return displayName;
            }
        }

        public string Email
        {
            get
            {
                return email;
            }
        }
    }

    /// <summary>
    /// Confluence server Version information for 5.8 page = https://jira.atlassian.com/plugins/servlet/restbrowser#/resource/server-info-resource/getServerInfo
    /// </summary>
    public class ConfluenceServerManifest : APIService.IConfluenceVersion
    {
        /// <summary>
        /// The fields mirror the server-info payload. Only url and version feed the
        /// IConfluenceVersion members below.
        /// </summary>
        public string id;

        public string name;

        public string typeId;

        public int buildNumber;

        public string applinksVersion;

        public string[] inboundAuthenticationTypes;

        public string[] outboundAuthenticationTypes;

        public bool publicSignup;

        public string url;

        public string iconUrl;

        public string iconUri;

        #region IConfluenceVersion

        private string _version;
        public string version
        {
            get { return _version; }
            set
            {
                _version = value;
                // Missing or non-numeric parts become 0, so "5.8" gives 5, 8, 0. A null version
                // throws, because Split is called before anything else.
                var ar = _version.Split('.');
                if (!int.TryParse(ar.ElementAtOrDefault(0), out _majorVersion))
                    _majorVersion = 0;
                if (!int.TryParse(ar.ElementAtOrDefault(1), out _minorVersion))
                    _minorVersion = 0;
                if (!int.TryParse(ar.ElementAtOrDefault(2), out _patchLevel))
                    _patchLevel = 0;
            }
        }

        /// <summary>
        /// Returns the whole url field as given, not a host name parsed out of it.
        /// </summary>
        public string HostName
        {
            get
            {
                return url;
            }
        }

        /// <summary>
        /// These backing fields are written only by the version setter above.
        /// </summary>
        private int _majorVersion;
        public int MajorVersion
        {
            get { return _majorVersion; }
        }

        private int _minorVersion;
        public int MinorVersion
        {
            get { return _minorVersion; }
        }

        private int _patchLevel;
        public int PatchLevel
        {
            get { return _patchLevel; }
        }
        #endregion
    }

    /// <summary>
    /// Plain settable totals with no logic; whatever fills them owns the counting.
    /// </summary>
    public class ConfluenceSummary : IConfluenceSummary
    {
        public long AttachmentCount { get; set; }

        public long PageCountAllVersion { get; set; }

        public long PageCount { get; set; }

        public long CommentCount { get; set; }

        public long AttachmentSize { get; set; }

        public long AllVersionAttachmentSize { get; set; }
    }

    public class ConfluenceUser
    {
        public string type;

        public string username;

        public string userKey;

        public string displayName;
    }

    /// <summary>
    /// Same paging shape as GetCqlContentResponseModel. Here each hit keeps only the attachment's
    /// container type and its extensions (media type, file size, comment).
    /// </summary>
    public class CqlResponseModel
    {
        public CqlAttachmentResponseContent[] results;

        public int start;

        public int limit;

        public int size;

        public int totalSize;

        public string cqlQuery;

        public int searchDuration;
    }

    public class CqlAttachmentResponseContent
    {
        public CqlAttachment content;
    }

    public class CqlAttachment
    {
        public AttachmentContainer container;

        public Extensions extensions;
    }

    public class AttachmentContainer
    {
        public string type;
    }

    /// <summary>
    /// Shared by CQL attachment hits and ContentResult, so changing a field affects both responses.
    /// </summary>
    public class Extensions
    {
        public string mediaType;

        public long fileSize;

        public string comment;
    }

    /// <summary>
    /// Request body for macro output. The constructor nests the id one level down under content,
    /// beside value and representation rather than among them.
    /// </summary>
    public class GenericMacroOutputRequestModel
    {
        public string value;

        public string representation;

        public GenericMacroOutputRequestContent content;

        public GenericMacroOutputRequestModel(string id, string representation, string value)
        {
            this.value = value;
            this.representation = representation;
            content = new GenericMacroOutputRequestContent()
            {
                id = id,
            };
        }
    }

    public class GenericMacroOutputRequestContent
    {
        public string id;
    }

    /// <summary>
    /// Response counterpart of the request model. It carries value and representation back, plus
    /// links, but no content id.
    /// </summary>
    public class GenericMacroOutputResponseModel
    {
        public string value;

        public string representation;

        public global::Talnelio.Common.EcmConfluenceExporter.RestApiService.Models._Links _links;
    }

    //Calendar
    public class GetCalendarEventsResponseModel
    {
        /// <summary>
        /// The lower-case field is what the JSON fills; Success only exposes it through the
        /// interface.
        /// </summary>
        public bool success;

        public CalendarEvent[] events;

        public bool Success
        {
            get
            {
                return success;
            }
        }

        /// <summary>
        /// A CalendarEvent[] converts to IEnumerable&lt;ICalendarEvent&gt; through array
        /// covariance, which is what lets the ?? operator mix the array with the empty sequence.
        /// </summary>
        public IEnumerable<ICalendarEvent> Events
        {
            get
            {
                // A missing events array gives an empty sequence, so callers can enumerate it
                // without a null check.
                return events ?? Enumerable.Empty<ICalendarEvent>();
            }
        }
    }

    /// <summary>
    /// Raw calendar feed fields adapted to ICalendarEvent. The derived properties depend on one
    /// another: Duration feeds End, and End and Count feed Recurrence. A change to any one of them
    /// shifts the others.
    /// </summary>
    public class CalendarEvent : ICalendarEvent
    {
        public string description;

        public string title;

        public bool allDay;

        public DateTime end;

        public string id;

        public DateTime start;

        public string eventType;

        public Invitee[] invitees;

        public Recurrence recur;

        public string rruleStr;

        public string Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// The regex is static and shared by all instances. The lazy group starts at the first '/'
        /// and runs to the first '@' after it. Example: "a/b/c@d@e" gives "b/c", and "x/evt42@host"
        /// gives "evt42".
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _regex = new System.Text.RegularExpressions.Regex(@"\/(.*?)\@");
        public string UniqueEventId
        {
            get
            {
                // The id is expected to contain a segment between a '/' and an '@'; the shortest
                // such span is returned without the two delimiters, or an empty string if there is
                // none. A null id throws.
                var mm = _regex.Match(this.id);
                if (!mm.Success)
                    return string.Empty;
                return mm.Value.Substring(1, mm.Value.Length - 2);
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
        }

        /// <summary>
        /// ToUniversalTime treats a start whose Kind is Unspecified as local time and leaves a Utc
        /// start unchanged. The result therefore depends on how the JSON date was parsed and on the
        /// machine's time zone.
        /// </summary>
        public DateTime Start
        {
            get
            {
                // All-day starts keep only the date part with no UTC conversion; timed starts are
                // converted to UTC, so Start and Duration must stay consistent with each other.
                return IsAllDay?start.Date:start.ToUniversalTime();                
            }
        }

        public string Count
        {
            get
            {
                // Throws if rruleStr is null; the result is passed straight to GetEndDate, where
                // empty means 999.
                return this.rruleStr.GetValueFromRuleString("COUNT");
            } }

        /// <summary>
        /// Example: an all-day event starting on the 5th, with a daily rule, interval 1 and COUNT
        /// 3. Start is the 5th at 00:00 and Duration is 86340, so the first occurrence ends on the
        /// 5th at 23:59. GetEndDate then adds 2 days, giving the 7th at 23:59.
        /// </summary>
        public DateTime End
        {
            get
            {
                // For a recurring event this is the end of the whole series, built from the first
                // occurrence's end; otherwise it is Start plus Duration.
                return IsRecurring ? this.recur.GetEndDate(this.Count,this.Start.AddSeconds(this.Duration)) : this.Start.AddSeconds(this.Duration);
            }
        }

        public string Category
        {
            get
            {
                return eventType;
            }
        }

        public bool IsAllDay
        {
            get
            {
                return allDay;
            }
        }

        public IEnumerable<IUser> Invitees
        {
            get
            {
                return invitees ?? Enumerable.Empty<IUser>();
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
        }

        /// <summary>
        /// recur being present is enough to make an event recurring. If freq is unrecognised and
        /// until is absent, End still equals Start plus Duration.
        /// </summary>
        public bool IsRecurring
        {
            get
            {
                return recur != null;
            }
        }

        /// <summary>
        /// Reading this also reads End, which reads Count, so a null rruleStr throws here as well.
        /// </summary>
        public string Recurrence
        {
            get
            {
                    // Throws when recur is null, so check IsRecurring before reading this.
                    return recur.AsXmlString(this.End, this.Count);
            }
        }
        /// <summary>
        /// Timed durations use the raw start and end, not the UTC-converted Start. The cast drops
        /// fractional seconds, and an end before the start gives a negative duration.
        /// </summary>
        public int Duration
        {
            get
            {
                // All-day events count as 86340 seconds, one minute short of a full day, so the
                // end stays on the same date as the start.
                return IsAllDay? 86340 : (int)(end - start).TotalSeconds;
            }
        }
    }

    /// <summary>
    /// Adapts an invitee to IUser. Id returns name; the separate id field is not exposed through
    /// the interface.
    /// </summary>
    public class Invitee : IUser
    {
        public string displayName;

        public string name;

        public string id;

        public string type;

        public string avatarIconUrl;

        public string email;

        public string Id
        {
            get
            {
                return name;
            }
        }

        public string DisplayName
        {
            get
            {
                return displayName;
            }
        }

        public string Email
        {
            get
            {
                return email;
            }
        }
    }

    /// <summary>
    /// Recurrence rule fields for a calendar event, used by CalendarEvent to work out the end of a
    /// whole series.
    /// </summary>
    public class Recurrence
    {
        /// <summary> Gets Repeat frequency for calendar events
        /// </summary>
        public RepeatFrequency Frequency
        {
            get
            {
                // Matching is case-sensitive; any other value, including null, is NONE, and NONE
                // makes GetEndDate return its input unchanged.
                switch (freq)
                {
                    case "DAILY":
                        return RepeatFrequency.DAILY;
                    case "WEEKLY":
                        return RepeatFrequency.WEEKLY;
                    case "MONTHLY":
                        return RepeatFrequency.MONTHLY;
                    case "YEARLY":
                        return RepeatFrequency.YEARLY;
                    default:
                        return RepeatFrequency.NONE;
                }
            }
        }

        public string localizedUntil;

        public string freq;

        public string byDay;

        /// <summary>
        /// Nullable so that an absent interval can be told apart from zero; Interval turns absent
        /// into 1. An explicit 0 stays 0 and makes every frequency return endDate unchanged.
        /// </summary>
        public int? interval;

        /// <summary>
        /// When present, until decides the series end outright: COUNT and the frequency are then
        /// ignored, even for NONE.
        /// </summary>
        public DateTime? until;


        /// <summary> Gets interval value as integer
        /// </summary>
        public int Interval
        {
            get
            {
                // A missing interval gives 1.
                return interval.GetValueOrDefault(1);
            }
        }

        /// <summary> Gets End date of events which are recurring
        /// </summary>
        public DateTime GetEndDate(string countValue, DateTime endDate)
        {
            //Check untilValue
            if (until.HasValue)
            {
                // A positive day count is taken from until minus the first occurrence's end,
                // ignoring time of day; the result keeps endDate's time. Example: until on the
                // 20th, endDate the 10th at 14:00, gives the 20th at 14:00.
                var days = (int)(until.Value.Date - endDate.Date).TotalDays;
                // An until earlier than the first occurrence's date gives a negative day count and
                // moves the result back. Example: until on the 3rd and endDate on the 10th give
                // the 3rd.
                return endDate.AddDays(days);
            }
            //if count is empty assume 999
            if (string.IsNullOrWhiteSpace(countValue))
                countValue = "999";
            //if we can't parse count value then take that as 0
            var cntVal = 0;
            // A COUNT that is present but not an integer gives zero, which makes every frequency
            // return endDate unchanged.
            if (!int.TryParse(countValue, out cntVal))
            {
                cntVal = 0;
            }
            // COUNT includes the first occurrence, hence the minus one; COUNT 1, 0 or a negative
            // value adds nothing. With the 999 default, a daily rule with interval 1 adds 998
            // days.
            switch (Frequency)
            {
                case RepeatFrequency.NONE:
                    return endDate;
                case RepeatFrequency.DAILY:
                    // A missing interval reads as one here.
                    // Example: interval 2, COUNT 5, daily gives endDate plus 8 days.
                    return endDate.AddDays(Interval * Math.Max(cntVal - 1, 0));
                case RepeatFrequency.WEEKLY:
                    // Example: interval 1, COUNT 3, weekly gives endDate plus 14 days.
                    return endDate.AddDays(Interval * Math.Max(cntVal - 1, 0) * 7);
                case RepeatFrequency.MONTHLY:
                    // AddMonths clamps to the last valid day, so a 31st moved by one month can
                    // land on the 30th or earlier.
                    return endDate.AddMonths(Interval * Math.Max(cntVal - 1, 0));
                // AddYears moves 29 February to 28 February when the target year is not a leap
                // year.
                case RepeatFrequency.YEARLY:
                    return endDate.AddYears(Interval * Math.Max(cntVal - 1, 0));
                default:
                    return endDate;
            }
        }

        /// <summary>
        /// True exactly when GetEndDate takes its until branch.
        /// </summary>
        public bool IsEndDateSpecified
        {
            get
            {
                return until.HasValue;
            }
        }
    }

    public class GetContentLabelsResponseModel
    {
        public ConfluenceLabel[] results;

        public int start;

        public int limit;

        public int size;

        public _Links _links;

        /// <summary>
        /// The Select is deferred and re-runs on each enumeration. A null element in results
        /// throws, and a label without a name yields null.
        /// </summary>
        public IEnumerable<string> Labels
        {
            get
            {
                // A missing results array yields no labels rather than null.
                return results?.Select(item => item.name) ?? Enumerable.Empty<string>();
            }
        }
    }

    public class ConfluenceLabel
    {
        public string prefix;

        public string name;

        public string id;
    }

    /// <summary>
    /// A page of content items. Each ContentResult can hold its attachments as further
    /// ContentResult items under children, so the same shape repeats one level down.
    /// </summary>
    public class GetContentResponseModel
    {
        public ContentResult[] results;

        public int start;

        public int limit;

        public int size;

        public _Links _links;
    }

    public class ContentResult
    {
        public string id;

        public string type;

        public string status;

        public string title;

        public Version version;

        public Children children;

        public Extensions extensions;

        public _Links _links;
    }

    /// <summary>
    /// Only the version number of the content is kept.
    /// </summary>
    public class Version
    {
        public int number;
    }

    public class Children
    {
        public Attachment attachment;

        public Comment comment;

        public _Links _links;
    }

    public class Attachment
    {
        public ContentResult[] results;

        public int start;

        public int limit;

        public int size;

        public _Links _links;
    }

    /// <summary>
    /// Holds paging counters only; no comment items are kept.
    /// </summary>
    public class Comment
    {
        public int start;

        public int limit;

        public int size;

        public _Links _links;
    }

    public class GetGroupResponseModel
    {
        public ConfluenceGroup[] results;

        public int start;

        public int limit;

        public int size;

        public _Links _links;

        /// <summary>
        /// Same pattern as Labels: deferred, a null results array yields nothing, and a null
        /// element throws.
        /// </summary>
        public IEnumerable<string> Groups
        {
            get
            {
                return results?.Select(group => group.name) ?? Enumerable.Empty<string>();
            }
        }
    }

    public class ConfluenceGroup
    {
        public string type;

        public string name;
    }

    public class GetSpacesResponseModel
    {
        public SpaceModel[] results;

        public int start;

        public int limit;

        public int size;

        public _Links _links;
    }

    /// <summary>
    /// id is a long while key and name are strings; the two identify the space in different ways.
    /// </summary>
    public class SpaceModel
    {
        public long id;

        public string key;

        public string name;

        public string type;

        public _Links _links;
    }
}

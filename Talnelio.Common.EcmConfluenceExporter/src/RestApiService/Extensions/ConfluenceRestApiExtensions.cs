/*
 * Converts Confluence permission records into access control lists, fills groups with their
 * members, and collects calendar events over a configurable date range. Permission names are
 * mapped case-insensitively to roles, and the roles' bit masks are OR'd together per user or
 * group. Event collection splits the range into month-sized windows and queries every sub-calendar
 * for each window. It then removes duplicates, matching single events by Id and recurring events
 * by their series id, and keeps the earliest occurrence of each series.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using System.Configuration;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.GroupApis;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Models;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Extensions
{
    public static class ConfluenceRestApiExtensions
    {
        /// <summary>
        /// The lookup ignores case, so "VIEWSPACE" and "viewspace" both resolve to the viewer role.
        /// Names absent from this table count as the none role.
        /// </summary>
        private static readonly Dictionary<string, Role> _mConfluenceRoleMap = new Dictionary<string, Role>(StringComparer.OrdinalIgnoreCase)
        {
            {"administer-space",ConfluenceRoles.AdminRole},
            {"create-page",ConfluenceRoles.ContributorRole},
            {"delete-page",ConfluenceRoles.ContributorRole},
            {"create-blogpost",ConfluenceRoles.ContributorRole},
            {"delete-blogpost",ConfluenceRoles.ContributorRole},
            {"create-comment",ConfluenceRoles.ContributorRole},
            {"delete-comment",ConfluenceRoles.ContributorRole},
            {"create-attachment",ConfluenceRoles.ContributorRole},
            {"delete-attachment",ConfluenceRoles.ContributorRole},
            {"read-space",ConfluenceRoles.ViewerRole},
            {"SETPAGEPERMISSIONS",ConfluenceRoles.AdminRole},
            {"REMOVEPAGE",ConfluenceRoles.ContributorRole},
            {"EDITBLOG",ConfluenceRoles.ContributorRole},
            {"REMOVEOWNCONTENT",ConfluenceRoles.ContributorRole},
            {"EDITSPACE",ConfluenceRoles.ContributorRole},
            {"REMOVEMAIL",ConfluenceRoles.ContributorRole},
            {"VIEWSPACE",ConfluenceRoles.ViewerRole},
            {"REMOVEBLOG",ConfluenceRoles.ContributorRole},
            {"EXPORTPAGE",ConfluenceRoles.ContributorRole},
            {"COMMENT",ConfluenceRoles.ContributorRole},
            {"CREATEATTACHMENT",ConfluenceRoles.ContributorRole},
            {"REMOVEATTACHMENT",ConfluenceRoles.ContributorRole},
            {"REMOVECOMMENT",ConfluenceRoles.ContributorRole},
            {"EXPORTSPACE",ConfluenceRoles.ContributorRole},
            {"View",ConfluenceRoles.ViewerRole},
            {"Edit",ConfluenceRoles.ContributorRole},
            {"MODIFY",ConfluenceRoles.ContributorRole},
            {"ADMIN",ConfluenceRoles.AdminRole}
        };

        private const string LogName = "Confluence Exporter";

        private static ulong GetMask(string name)
        {
            return (_mConfluenceRoleMap.ContainsKey(name) ? _mConfluenceRoleMap[name] : ConfluenceRoles.NoneRole).Mask;
        }

        private static ulong GetMask(this IEnumerable<string> roles)
        {
            // A user holding "read-space" and "create-page" gets Viewer.Mask | Contributor.Mask.
            // Each call site passes a non-empty grouping, so Aggregate always has a first element.
            return roles.Select(item => GetMask(item)).Aggregate((mask1, mask2) => mask1 | mask2);
        }

        public static AccessControlList ToACL(this IEnumerable<RemoteContentPermission> permissions, Func<string, SecurityEntity> GetEntity, string key = null)
        {
            if (permissions == null)
            {
                return new AccessControlList();
            }

            var acl = new AccessControlList();


            // Users are processed before groups. A record that carries both a user name and a
            // group name contributes to one entry of each kind.
            IEnumerable<IGrouping<string, RemoteContentPermission>> groups = permissions.Where(item => item.userName != null).GroupBy(item => item.userName);
            // The key only labels the debug counts, and without it nothing is logged.
            if (!string.IsNullOrEmpty(key))
            {
                Log.WriteLine(LogLevel.DEBUG, LogName, "Total users found in {0}: {1}", key, groups.Count());
            }

            foreach (var group in groups)
            {
                var entity = GetEntity(group.Key);
                // Names that GetEntity cannot resolve are skipped, so the ACL may hold fewer
                // entries than the logged count.
                if (entity != null)
                {
                    // All permission types of one user fold into a single entry rather than one
                    // entry per type.
                    var mask = GetMask(group.Select(item => item.type));
                    acl.AddEntry(new AccessControlEntry(mask, entity));
                }
            }

            var groupGroups = permissions.Where(item => item.groupName != null).GroupBy(item => item.groupName);
            if (!string.IsNullOrEmpty(key))
            {
                Log.WriteLine(LogLevel.DEBUG, LogName, "Total groups found in {0}: {1}", key, groupGroups.Count());
            }

            foreach (var group in groupGroups)
            {
                var entity = GetEntity(group.Key);
                if (entity != null)
                {
                    var mask = GetMask(group.Select(item => item.type));
                    acl.AddEntry(new AccessControlEntry(mask, entity));
                }
            }

            return acl;
        }

        /// <summary>
        /// Calls the member lookup with the group's Id as the group name. Any exception is logged,
        /// and the group is returned holding whatever users were added before the exception.
        /// </summary>
        public static Group PopulateUsers(this Group group)
        {
            try
            {
                var users = ConfluenceGroupApi.GetGroupMembers(group.Id);
                if (users == null)
                {
                    return group;
                }
                foreach (var user in users)
                {
                    group.AddUser(user);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("ConfluenceRestApiExtensions", "Error! Unable to get group memebers.", ex);
            }
            return group;
        }

        private static IEnumerable<ICalendarEvent> GetEvents(IEnumerable<ICalendarItem> items, DateTime start, DateTime end)
        {
            // Flattens the events from every sub-calendar, each queried in its own time zone for
            // the same window.
            return items.SelectMany(subCalendar => CalendarRestApi.GetEvents(subCalendar.Id, subCalendar.TimeZone, start, end));
        }

        /// <summary>
        /// The range bounds and the window size come from app settings. Missing or unparsable
        /// values fall back to five years before now, five years after now and six months.
        /// </summary>
        public static IEnumerable<ICalendarEvent> GetEvents(this IEnumerable<ICalendarItem> items)
        {
            var minimumEventStartDateSetting = ConfigurationManager.AppSettings["MinimumEventStartDate"];
            DateTime startDate;

            if (!DateTime.TryParse(minimumEventStartDateSetting, out startDate))
            {
                startDate = DateTime.Now.AddYears(-5);
            }

            var maximumEventEndDateSetting = ConfigurationManager.AppSettings["MaximumEventEndDate"];
            DateTime endDate;

            if (!DateTime.TryParse(maximumEventEndDateSetting, out endDate))
            {
                endDate = DateTime.Now.AddYears(5);
            }

            var calendarEventStepMonthSizeSettings = ConfigurationManager.AppSettings["CalendarEventStepMonthSize"];
            int monthStep;

            if (!int.TryParse(calendarEventStepMonthSizeSettings, out monthStep))
            {
                monthStep = 6;
            }
            var recurringEvents = new List<ICalendarEvent>();
            var singleEvents = new List<ICalendarEvent>();
            var start = startDate;
            var end = startDate;
            // Windows are consecutive. With a start of 2020-01-01, an end of 2021-03-01 and a 6
            // month step, the queries cover Jan 1 to Jul 1 2020, Jul 2 2020 to Jan 1 2021, and Jan
            // 2 to Mar 1 2021. The last end is clamped to endDate, which also ends the loop. The
            // body runs at least once.
            do
            {
                end = end.AddMonths(monthStep);
                if (end > endDate)
                {
                    end = endDate;
                }
                foreach (var calendarEvent in GetEvents(items, start, end))
                {
                    // Occurrences of a recurring event can show up in several windows, so they are
                    // kept aside for grouping by series.
                    if (calendarEvent.IsRecurring)
                    {
                        recurringEvents.Add(calendarEvent);
                    }
                    else
                    {
                        singleEvents.Add(calendarEvent);
                    }
                }
                start = end.AddDays(1);
            } while (end < endDate);

            // Keeps one occurrence per UniqueEventId, the one with the earliest Start.
            IEnumerable<ICalendarEvent> distinctRecurringEvents = recurringEvents
                                                                        .GroupBy(e => e.UniqueEventId)
                                                                        .Select(e => e.OrderBy(i => i.Start)
                                                                                        .FirstOrDefault());

            // A single event returned by more than one window is kept once per Id. Results list
            // single events first, then recurring ones.
            return singleEvents.DistinctBy(item => item.Id).Concat(distinctRecurringEvents);
        }

    }
}

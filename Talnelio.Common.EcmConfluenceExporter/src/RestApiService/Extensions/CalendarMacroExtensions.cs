/*
 * Turns calendar events into property/value pairs and stamps them onto data items, and links each
 * calendar macro to an exported folder. A static map, shared by every caller and guarded by a lock
 * while folders are created, remembers the folder made for each macro id. TryGetOrCreateFolder
 * must run for a macro before UpdateLink, because UpdateLink reads the folder's Href from that map
 * and otherwise writes an empty href.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Talnelio.Common.EcmConfluenceExporter.Handlers;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Models;
using Talnelio.Common.EcmExporter;
using ItemType = Talnelio.Common.EcmConfluenceExporter.EcmConfluenceExporter.ItemType;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Extensions
{
    public static class CalendarMacroExtensions
    {
        /// <summary>
        /// Maps a macro id to the folder created for it. Entries are added but never removed here,
        /// so a later macro with the same id reuses the first folder.
        /// </summary>
        private static readonly Dictionary<string, Folder> _calendarFolderMap = new Dictionary<string, Folder>();

        private static readonly object _lockForCalendarFolderMap = new object();

        /// <summary>
        /// Invitees are reduced to an array of their ids, and every other value is passed through
        /// as read from the event.
        /// </summary>
        public static IEnumerable<PropertyValuePair> GetProperties(this ICalendarEvent calendarEvent)
        {
            return new List<PropertyValuePair>
            {
                new PropertyValuePair(ConfluenceProperties.AllDayEvent, calendarEvent.IsAllDay),
                new PropertyValuePair(ConfluenceProperties.TitleProperty, calendarEvent.Title),
                new PropertyValuePair(
                    ConfluenceProperties.ParticipantsProperty,
                    calendarEvent.Invitees.Select(item => item.Id).ToArray()),
                new PropertyValuePair(ConfluenceProperties.CalendarDescriptionTextProperty, calendarEvent.Description),
                new PropertyValuePair(ConfluenceProperties.StartAtProperty, calendarEvent.Start),
                new PropertyValuePair(ConfluenceProperties.EndAtProperty, calendarEvent.End),
                new PropertyValuePair(ConfluenceProperties.Category, calendarEvent.Category),
                new PropertyValuePair(ConfluenceProperties.RecurrenceProperty, calendarEvent.Recurrence),
                new PropertyValuePair(ConfluenceProperties.DurationProperty, calendarEvent.Duration),
                new PropertyValuePair(ConfluenceProperties.IsRecurring, calendarEvent.IsRecurring)
            };
        }

        public static DataItem AddItemProperties(this DataItem item, IEnumerable<PropertyValuePair> pairs, object type)
        {
            // A null item or null pairs leave the item untouched, and the item type property is
            // not added either.
            if (item == null || pairs == null)
            {
                return item;
            }

            foreach (var pair in pairs)
            {
                item.AddPropertyValue(pair);
            }

            item.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, type);
            return item;
        }

        public static bool TryGetOrCreateFolder(this CalendarMacroItem item, Folder parent, string folderName, out Folder folder)
        {
            lock (_lockForCalendarFolderMap)
            {
                // The check and the insert happen under one lock, so two threads with the same
                // macro id cannot both create a folder. When an entry already exists, parent and
                // folderName are ignored and false is returned.
                if (!_calendarFolderMap.TryGetValue(item.Id, out folder))
                {
                    folder = parent.CreateFolder(folderName, ItemType.CalendarFolder);
                    folder.Exported = true;
                    _calendarFolderMap.Add(item.Id, folder);
                    return true;
                }

                return false;
            }
        }

        private static string GetFolderReference(CalendarMacroItem item)
        {
            if (_calendarFolderMap.ContainsKey(item.Id))
            {
                return _calendarFolderMap[item.Id].Href;
            }
            return string.Empty;
        }

        public static void UpdateLink(this CalendarMacroItem item, StringBuilder builder)
        {
            var folderReferrence = GetFolderReference(item);
            var encodedTitle = WebUtility.HtmlEncode(item.Title);
            var hyperLink = "<div><a href=\"" + WebUtility.HtmlEncode(folderReferrence) + "\" title=\"" + encodedTitle + "(" + WebUtility.HtmlEncode(item.Id) + ")\">" + encodedTitle + "</a></div>";
            // StringBuilder.Replace swaps every occurrence of the id in the text, not just the
            // first.
            builder.Replace(item.Id, hyperLink);
        }
    }
}

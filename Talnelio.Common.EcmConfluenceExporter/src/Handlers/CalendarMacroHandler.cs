/*
 * Replaces the contents of each calendar macro with its calendar id and gathers that calendar's
 * events into CalendarMacroItem objects, exposed through CalendarItems. A static, lock-guarded map
 * caches each calendar by id, so the REST lookup for an id runs once per process across all
 * handler instances. Later pages reuse the cached item as it is, including the created, modified
 * and URL values taken from the page that first loaded it. CalendarMacroItem holds a calendar's
 * events and turns them into DataItems under a folder, and CalendarMacroEvent holds one event's
 * property pairs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using Talnelio.Common.EcmConfluenceExporter.Extensions;
using Talnelio.Common.EcmConfluenceExporter.Handlers;
using Talnelio.Common.EcmConfluenceExporter.RestApiService;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Extensions;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Models;
using Talnelio.Common.EcmExporter;
using ItemType = Talnelio.Common.EcmConfluenceExporter.EcmConfluenceExporter.ItemType;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// One calendar: its id, its title and its events, which are added through Add and enumerated
    /// in insertion order.
    /// </summary>
    public class CalendarMacroItem : IEnumerable<CalendarMacroEvent>
    {
        private readonly List<CalendarMacroEvent> _events = new List<CalendarMacroEvent>();

        public string Id { get; set; }

        public string Title { get; set; }

        public void Add(CalendarMacroEvent eventItem)
        {
            _events.Add(eventItem);
        }
        
        /// <summary>
        /// Builds one DataItem per event, using the event title for both name arguments, adding the
        /// event's property pairs as CalendarEvent properties, and copying the recurring flag.
        /// </summary>
        public IEnumerable<DataItem> GetDataItems(Folder folder)
        {
            var dataItems = new List<DataItem>();
            foreach (var cItem in _events)
            {
                var dataItem = new DataItem(folder, cItem.Title, cItem.Title, ConfluencePropertySets.CalendarPropertySet)
                                       .AddItemProperties(cItem, ItemType.CalendarEvent);
                dataItem.SupportRecurring = cItem.SupportRecurring;
                dataItems.Add(dataItem);
            }
            return dataItems;
        }

        public IEnumerator<CalendarMacroEvent> GetEnumerator()
        {
            return _events.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _events.GetEnumerator();
        }
    }

    /// <summary>
    /// One event's title, recurring flag and property pairs, in the order they were added.
    /// </summary>
    public class CalendarMacroEvent : IEnumerable<PropertyValuePair>
    {
        private readonly List<PropertyValuePair> _pairs = new List<PropertyValuePair>();

        public string Title { get; set; }

        public bool SupportRecurring { get; set; }

        public void Add(PropertyValuePair pair)
        {
            _pairs.Add(pair);
        }
        
        public void AddRange(IEnumerable<PropertyValuePair> pairs)
        {
            _pairs.AddRange(pairs);
        }

        public IEnumerator<PropertyValuePair> GetEnumerator()
        {
            return _pairs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _pairs.GetEnumerator();
        }
    }

    public class CalendarMacroHandler : HandlerBase
    {
        /// <summary>
        /// Static, so the lock and the cache are shared by every handler instance. The cache is
        /// never cleared here, so entries live for the whole process.
        /// </summary>
        private static readonly object _lockForCalendar = new object();
        private static readonly Dictionary<string, CalendarMacroItem> _calendarMap = new Dictionary<string, CalendarMacroItem>();

        /// <summary>
        /// Empty until ProcessContent runs; each call replaces it with the calendars found on the
        /// current page.
        /// </summary>
        public IEnumerable<CalendarMacroItem> CalendarItems { get; private set; } = Enumerable.Empty<CalendarMacroItem>();

        public override void ProcessContent()
        {
            var xpath = $"//{ConfluenceConstants.StructuredMacroTagName}[@{ConfluenceConstants.MacroNameAttribute}=\"calendar\"]";
            // A page with no calendar macro yields an empty sequence instead of null, so the loop
            // simply does nothing.
            var nodes = Document.DocumentNode.SelectNodes(xpath) ?? Enumerable.Empty<HtmlNode>();

            var calendarItems = new List<CalendarMacroItem>();
            foreach (var node in nodes)
            {
                //get calendar id, get all nested nodes in calendar event.
                var currentNode = node;
                // This path starts with ".//", so it searches only within this macro for its id
                // parameter.
                var paramIdxpath = $".//{ConfluenceConstants.ParameterTagName}[@{ConfluenceConstants.MacroNameAttribute}=\"id\"]";
                // When the macro has no id parameter, the macro's whole inner text is used as the
                // id instead.
                var paramNode = currentNode.SelectSingleNode(paramIdxpath);
                if (paramNode != null)
                {
                    currentNode = paramNode;
                }

                var calendarId = currentNode.InnerText;
                //Remove the macro
                node.RemoveAllChildren();
                node.AppendChild(HtmlNode.CreateNode(calendarId));
                
                // The lock is held across the REST call, so concurrent pages needing any calendar
                // wait until the fetch finishes.
                lock(_lockForCalendar)
                {
                    CalendarMacroItem calendarItem;
                    if (!_calendarMap.TryGetValue(calendarId, out calendarItem))
                    {                        
                        // no cache
                        var calendarEntities = CalendarRestApi.GetCalendar(calendarId);

                        // The title comes from the first returned entity; an empty result gives an
                        // empty title.
                        var calendarTitle = calendarEntities.FirstOrDefault()?.Title ?? string.Empty;
                        var events = calendarEntities.GetEvents();

                        calendarItem = CreateCalendarMacroItem(calendarId, calendarTitle, events);
                        // Cached even when it has no events, so an empty calendar is not fetched
                        // again.
                        _calendarMap.Add(calendarId, calendarItem);
                    }
                    // Repeated macros for the same id add the same cached instance more than once.
                    calendarItems.Add(calendarItem);
                }
            }

            CalendarItems = calendarItems;
            base.ProcessContent();
        }

        private CalendarMacroItem CreateCalendarMacroItem(string calendarId, string calendarTitle, IEnumerable<ICalendarEvent> events)
        {
            var calendarMacroItem = new CalendarMacroItem { Title = calendarTitle, Id = calendarId };

            foreach (var evt in events)
            {
                // An event that throws while being built is dropped without logging, and the
                // remaining events are still added.
                try
                {
                    var macroEvent = new CalendarMacroEvent { Title = evt.Title, SupportRecurring = evt.IsRecurring };
                    macroEvent.AddRange(evt.GetProperties());
                    // These four values come from the page being processed, so every event of the
                    // calendar carries that page's dates and URLs.
                    macroEvent.Add(new PropertyValuePair(ConfluenceProperties.CreatedProperty, Item.GetPropertyValue(ConfluenceProperties.CreatedProperty.Id)));
                    macroEvent.Add(new PropertyValuePair(ConfluenceProperties.ModifiedProperty, Item.GetPropertyValue(ConfluenceProperties.ModifiedProperty.Id)));
                    macroEvent.Add(new PropertyValuePair(ConfluenceProperties.ItemUrlProperty, Item.GetPropertyValue(ConfluenceProperties.ItemUrlProperty.Id)));
                    macroEvent.Add(new PropertyValuePair(ConfluenceProperties.SourceItemUrlProperty, Item.GetPropertyValue(ConfluenceProperties.SourceItemUrlProperty.Id)));
                    calendarMacroItem.Add(macroEvent);
                }
                catch
                {
                }
            }

            return calendarMacroItem;
        }
    }
}

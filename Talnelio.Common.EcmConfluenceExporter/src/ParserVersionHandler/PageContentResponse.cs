using System.Collections.Generic;
using System.Text;
using Talnelio.Common.EcmConfluenceExporter.Handlers;
using Talnelio.Common.EcmConfluenceExporter.Models;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler
{
    /// <summary>
    /// Results of converting one page. Every list is created empty here, so AddRange always has a
    /// list to add to. Document, Tasks, Calendars, SvgItems, JiraIssues and Comments stay null
    /// until they are assigned.
    /// </summary>
    public class PageContentResponse
    {
        #region Constructors
        public PageContentResponse()
        {
            CrossSpaceAttachments = new List<CrossSpaceItem>();
            EmoticonImages = new List<string>();
            ChartImages = new List<string>();
            TaggedUsers = new List<string>();
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Formatted and parsed pagecontent with macros on it
        /// </summary>
        public StringBuilder Document { get; set; }
        /// <summary>
        /// Task object of the page.
        /// </summary>
        public TaskMacroCollection Tasks { get; set; }
        /// <summary>
        /// Jira issue object of the page.
        /// </summary>
        public IssueMacroCollection JiraIssues { get; set; }
        /// <summary>
        /// Gets the calendar object for this page.
        /// </summary>
        public IEnumerable<CalendarMacroItem> Calendars { get; set; }
        /// <summary>
        /// Comment list for this static item.
        /// </summary>
        public List<DataItem> Comments { get; set; }
        /// <summary>
        /// Sorted list of cross space attachments.
        /// </summary>
        public List<CrossSpaceItem> CrossSpaceAttachments { get; set; }
        /// <summary>
        /// List of all the emoticon images on a given page
        /// </summary>
        public List<string> EmoticonImages { get; set; }
        /// <summary>
        /// List of all the chart and diagram images on a given page
        /// </summary>
        public List<string> ChartImages { get; set; }
        /// <summary>
        /// List of all the SVG entities occurring on a given page
        /// </summary>
        public IEnumerable<ISvgItem> SvgItems { get; set; }
        /// <summary>
        /// List of all the users tagged on a given page through TinyMacro
        /// </summary>
        public List<string> TaggedUsers { get; set; }
        #endregion
    }
}

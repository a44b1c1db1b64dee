/*
 * Adds an issue's fields to a list of property/value pairs, one pair per exported property. Each
 * pair is appended to the caller's list. The same list comes back, so the call can be chained.
 */
namespace Talnelio.Common.EcmConfluenceExporter.Extensions
{
    using System.Collections.Generic;

    using Talnelio.Common.EcmConfluenceExporter.Responses;
    using Talnelio.Common.EcmExporter;

    public static class PropertyValueExtensions
    {
        /// <summary>
        /// Appends in a fixed order and never checks for existing entries, so calling it twice on
        /// one list gives duplicate pairs. The issue and its Fields, Status, Issuetype, Creator and
        /// Priority must be non-null because they are read directly. Assignee and Reporter may be
        /// null.
        /// </summary>
        public static T Populate<T>(this T source, Issue issue, string baseUrl = null) where T : IList<PropertyValuePair>
        {
            // A null list comes back as null, and the issue is never read in that case.
            if (source == null)
            {
                return source;
            }

            source.Add(new PropertyValuePair(ConfluenceProperties.IdProperty, issue.Id));
            // With baseUrl "base" and Key "ABC-1" the value is "base/browse/ABC-1". With the
            // default null baseUrl it becomes "/browse/ABC-1".
            source.Add(new PropertyValuePair(ConfluenceProperties.ItemUrlProperty, $"{baseUrl}/browse/{issue.Key}"));
            source.Add(new PropertyValuePair(ConfluenceProperties.SourceItemUrlProperty, issue.Self));
            source.Add(new PropertyValuePair(ConfluenceProperties.CreatedProperty, issue.Fields.Created));
            source.Add(new PropertyValuePair(ConfluenceProperties.DueDateProperty, issue.Fields.Duedate));
            source.Add(new PropertyValuePair(ConfluenceProperties.ModifiedProperty, issue.Fields.Updated));
            source.Add(new PropertyValuePair(ConfluenceProperties.StatusProperty, issue.Fields.Status.Name));
            source.Add(new PropertyValuePair(ConfluenceProperties.TitleProperty, issue.Key));

            // The assigned-to pair is only added when there is an assignee, so the list may lack
            // that property. Its value is a one-element list of the account id, not a plain
            // string.
            if (issue.Fields.Assignee != null)
            {
                source.Add(new PropertyValuePair(ConfluenceProperties.AssignedToProperty, new List<string> { issue.Fields.Assignee?.AccountId }));
            }

            source.Add(new PropertyValuePair(ConfluenceProperties.Category, issue.Fields.Issuetype.Name));
            source.Add(new PropertyValuePair(ConfluenceProperties.CreatorProperty, issue.Fields.Creator.AccountId));
            source.Add(new PropertyValuePair(ConfluenceProperties.CommentProperty, issue.Fields.Summary));
            source.Add(new PropertyValuePair(ConfluenceProperties.DescriptionProperty, issue.Fields.Summary));
            source.Add(new PropertyValuePair(ConfluenceProperties.PriorityProperty, issue.Fields.Priority.Name));
            source.Add(new PropertyValuePair(ConfluenceProperties.SummaryTypeProperty, issue.Fields.Summary));
            // Unlike the assignee, the reporter pair is always added, with a null value when there
            // is no reporter.
            source.Add(new PropertyValuePair(ConfluenceProperties.ReporterTypeProperty, issue.Fields.Reporter?.AccountId));
            source.Add(new PropertyValuePair(ConfluenceProperties.ResolutionTypeProperty, issue.Fields.Resolution));

            return source;
        }
    }
}

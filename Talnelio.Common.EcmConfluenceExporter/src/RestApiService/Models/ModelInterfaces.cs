using System;
using System.Collections.Generic;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models
{
    /// <summary>
    /// A calendar (sub-calendar) of the calendar plug-in.
    /// </summary>
    public interface ICalendarItem
    {
        string TimeZone { get; }
        string Id { get; }
        string Title { get; }
    }

    /// <summary>
    /// One event of a calendar, single or recurring.
    /// </summary>
    public interface ICalendarEvent
    {
        string Id { get; }
        string UniqueEventId { get; }
        string Title { get; }
        DateTime Start { get; }
        string Count { get; }
        DateTime End { get; }
        string Category { get; }
        bool IsAllDay { get; }
        IEnumerable<IUser> Invitees { get; }
        string Description { get; }
        bool IsRecurring { get; }
        string Recurrence { get; }
        int Duration { get; }
    }

    /// <summary>
    /// A person invited to a calendar event.
    /// </summary>
    public interface IUser
    {
        string Id { get; }
        string DisplayName { get; }
        string Email { get; }
    }

    /// <summary>
    /// A member of a Confluence group.
    /// </summary>
    public interface IConfluenceGroupMember
    {
        string Id { get; }
        string Username { get; }
        string FullName { get; }
        string Email { get; }
    }

    /// <summary>
    /// Counts and sizes of a space or of the whole server, for the analysis report.
    /// </summary>
    public interface IConfluenceSummary
    {
        long AttachmentCount { get; set; }
        long PageCountAllVersion { get; set; }
        long PageCount { get; set; }
        long CommentCount { get; set; }
        long AttachmentSize { get; set; }
        long AllVersionAttachmentSize { get; set; }
    }

    /// <summary>
    /// How often a recurring calendar event repeats.
    /// </summary>
    public enum RepeatFrequency
    {
        NONE,
        DAILY,
        WEEKLY,
        MONTHLY,
        YEARLY
    }
}

/*
 * Defines data classes for an issue response. Fields carries the issue attributes that
 * PropertyValueExtensions.Populate reads. Created and Updated are non-nullable DateTime values,
 * while Duedate and Statuscategorychangedate may be null.
 */
namespace Talnelio.Common.EcmConfluenceExporter.Responses
{
    using System;

    public class Aggregateprogress
    {
        public int Progress { get; set; }
        public int Total { get; set; }
    }

    /// <summary>
    /// Status, Priority, Issuetype and Creator are read without null checks by Populate, so they
    /// need values there. Assignee and Reporter are checked.
    /// </summary>
    public class Fields
    {
        public string Summary { get; set; }
        public Status Status { get; set; }
        public Priority Priority { get; set; }
        public Issuetype Issuetype { get; set; }
        public DateTime? Statuscategorychangedate { get; set; }
        public Project Project { get; set; }
        /// <summary>
        /// Resolution is a plain string here, and Populate exports it as-is.
        /// </summary>
        public string Resolution { get; set; }
        public DateTime Created { get; set; }
        public Assignee Assignee { get; set; }
        public DateTime Updated { get; set; }
        public string Description { get; set; }
        public Creator Creator { get; set; }
        public Reporter Reporter { get; set; }
        public DateTime? Duedate { get; set; }
    }

    public class Issuerestriction
    {
        public Issuerestrictions Issuerestrictions { get; set; }
        public bool ShouldDisplay { get; set; }
    }

    /// <summary>
    /// Declares no members, so an instance carries no data.
    /// </summary>
    public class Issuerestrictions
    {
    }

    public class NonEditableReason
    {
        public string Reason { get; set; }
        public string Message { get; set; }
    }

    public class ProgressResponse
    {
        public int Progress { get; set; }
        public int Total { get; set; }
    }

    /// <summary>
    /// Declares no members, so an instance carries no data.
    /// </summary>
    public class Timetracking
    {
    }

    public class VotesResponse
    {
        public string Self { get; set; }
        public int Votes { get; set; }
        public bool HasVoted { get; set; }
    }
}

namespace Talnelio.Common.EcmConfluenceExporter.Responses
{
    using System.Collections.Generic;

    /// <summary>
    /// Reply of the issue tracker's search (POST rest/api/2/search).
    /// </summary>
    public class JiraResponse
    {
        public int StartAt { get; set; }
        public int MaxResults { get; set; }
        public int Total { get; set; }
        public List<Issue> Issues { get; set; }
    }

    public class Issue
    {
        public string Id { get; set; }
        public string Key { get; set; }
        public string Self { get; set; }
        public Fields Fields { get; set; }
    }

    public class Status
    {
        public string Name { get; set; }
    }

    public class Priority
    {
        public string Name { get; set; }
    }

    public class Issuetype
    {
        public string Name { get; set; }
    }

    public class Project
    {
        public string Key { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A person on an issue; AccountId is what the exported properties keep.
    /// </summary>
    public class Assignee
    {
        public string AccountId { get; set; }
        public string DisplayName { get; set; }
    }

    public class Creator : Assignee
    {
    }

    public class Reporter : Assignee
    {
    }
}

// Stand-in for the generated Google Tasks API v1 client (Google.Apis.Tasks.v1): a user's task lists are the
// files <content folder>\<user>\Tasks\<title>.json, each a JSON array of tasks (see Google.Apis.Drive.v2/StandIn.cs).
// Only the members the exporter calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.StandIn;
using Google.Apis.Tasks.v1.Data;

namespace Google.Apis.Tasks.v1
{
    public class TasksService : BaseClientService
    {
        public TasksService(Initializer initializer) : base(initializer)
        {
            string user = StandInContent.UserOf(initializer);
            StandInContent.Attach(this, user);
            Tasklists = new TasklistsResource(user);
            Tasks = new TasksResource(user);
        }

        public TasklistsResource Tasklists { get; private set; }
        public TasksResource Tasks { get; private set; }

        public override string Name { get { return "tasks"; } }
        public override string BaseUri { get { return "https://tasks.googleapis.com/"; } }
        public override string BasePath { get { return ""; } }
        public override IList<string> Features { get { return new string[0]; } }

        public static class Scope
        {
            public const string Tasks = "https://www.googleapis.com/auth/tasks";
        }

        internal static string Folder(string user)
        {
            string folder = Path.Combine(StandInContent.Root, user ?? string.Empty, "Tasks");
            return Directory.Exists(folder) ? folder : null;
        }
    }

    public class TasklistsResource
    {
        private readonly string _user;
        internal TasklistsResource(string user) { _user = user; }

        public ListRequest List() { return new ListRequest(_user); }

        public class ListRequest
        {
            private readonly string _user;
            internal ListRequest(string user) { _user = user; }

            public string PageToken { get; set; }

            /// <summary>One page of task lists, 20 as the API's default page size.</summary>
            public TaskLists Execute()
            {
                string folder = TasksService.Folder(_user);
                var lists = folder == null ? new List<TaskList>() : Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal)
                    .Select(f => new TaskList { Id = Path.GetFileNameWithoutExtension(f), Title = Path.GetFileNameWithoutExtension(f) }).ToList();
                string next;
                return new TaskLists { Items = StandInContent.Page(lists, PageToken, 20, out next), NextPageToken = next };
            }
        }
    }

    public class TasksResource
    {
        private readonly string _user;
        internal TasksResource(string user) { _user = user; }

        public ListRequest List(string tasklist) { return new ListRequest(_user, tasklist); }

        public class ListRequest
        {
            private readonly string _user;
            private readonly string _tasklist;
            internal ListRequest(string user, string tasklist) { _user = user; _tasklist = tasklist; }

            public string PageToken { get; set; }

            /// <summary>One page of tasks, 20 as the API's default page size.</summary>
            public Data.Tasks Execute()
            {
                string folder = TasksService.Folder(_user);
                string path = folder == null ? null : Path.Combine(folder, _tasklist + ".json");
                if (path == null || !File.Exists(path))
                    throw new GoogleApiException("tasks", "Task list not found: " + _tasklist) { HttpStatusCode = System.Net.HttpStatusCode.NotFound };
                string next;
                return new Data.Tasks { Items = StandInContent.Page(StandInContent.ReadJson<Task>(path), PageToken, 20, out next), NextPageToken = next };
            }
        }
    }
}

namespace Google.Apis.Tasks.v1.Data
{
    public class TaskList : IDirectResponseSchema
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string ETag { get; set; }
    }

    public class TaskLists : IDirectResponseSchema
    {
        public IList<TaskList> Items { get; set; }
        public string NextPageToken { get; set; }
        public string ETag { get; set; }
    }

    public class Task : IDirectResponseSchema
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Kind { get; set; }
        public string Notes { get; set; }
        public string Status { get; set; }
        public DateTime? Updated { get; set; }
        public DateTime? Due { get; set; }
        public DateTime? Completed { get; set; }
        public string ETag { get; set; }
    }

    public class Tasks : IDirectResponseSchema
    {
        public IList<Task> Items { get; set; }
        public string NextPageToken { get; set; }
        public string ETag { get; set; }
    }
}

/*
 * Exports a user's Google Tasks: each task list becomes a folder, and each task in it becomes a
 * data item carrying its metadata. Every call that talks to the service first gets a TasksService
 * for the user name stored in the parent folder's user-context property. That service comes from a
 * process-wide MemoryCache entry that expires after ten idle minutes. Folders pass the user name
 * down to their children, so GetFolders must produce a folder before GetGoogleItems and CreateItem
 * can work on it. Listing is lazy and paged: requests run only as callers enumerate the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Services;
using Google.Apis.Tasks.v1;
using Google.Apis.Tasks.v1.Data;
using Talnelio.Common.EcmExporter;
using Google.Apis.Requests;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Drive.v2.Data;
using Permission = Google.Apis.Drive.v2.Data.Permission;
using Google.Apis.Auth.OAuth2;
using Talnelio.Common.EcmGoogleExporter.CustomOptions;
using System.Runtime.Caching;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmGoogleExporter.Handlers
{
    class TaskHandler : ItemHandlerBase<IDirectResponseSchema>
    {
        private readonly CustomOptions.CustomOptions _customOptions;
        private readonly UserCredential _credential;

        public TaskHandler(UserCredential credential, CustomOptions.CustomOptions customOptions, IExecutionReport executionReport)
            : base(executionReport)
        {
            _credential = credential;
            _customOptions = customOptions;
            // Registers the two property sets that CreateFolder and CreateItem assign to the
            // folders and items they build.
            AllPropertySets.Add(GooglePropertySets.TaskPropertySet);
            AllPropertySets.Add(GooglePropertySets.TaskItemPropertySet);
        }

        /// <summary>
        /// Returns the cached service for this user name when one exists, refreshing its ten-minute
        /// sliding expiry; on a miss it builds a new service and caches it. The key holds only the
        /// user name, so every handler in the process shares one service per user. If the cached
        /// value is not a TasksService, the method returns null.
        /// </summary>
        private TasksService GetTasksServiceSession(string userName)
        {
            TasksService tasksService = null;
            MemoryCache cache = MemoryCache.Default;
            var cacheKey = string.Format("{0}-{1}", userName, "Google Tasks");
            var service = cache.GetCacheItem(cacheKey);

            if (service != null)
            {
                tasksService = service.Value as TasksService;
                if (tasksService != null)
                {
                    cache.Set(service, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(10) });
                }
            }
            else
            {
                Google.Apis.Http.IConfigurableHttpClientInitializer credential = null;
                // The handler's own credential is used only when it belongs to the requested user;
                // any other user is reached through impersonation limited to the Tasks scope.
                if (_credential.UserId.Equals(userName))
                {
                    credential = _credential;
                }
                else
                {
                    credential = Utils.ImpersonateUser(userName, new[] { TasksService.Scope.Tasks });
                }

                tasksService = new TasksService(new Google.Apis.Services.BaseClientService.Initializer
                {
                    HttpClientInitializer = credential,
                    ApplicationName = "TalnelioExporter",
                });

                cache.Add(cacheKey, tasksService, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(10) });
            }

            return tasksService;
        }

        /// <summary>
        /// Succeeds as soon as the service object is built or fetched; no request is executed here,
        /// and the password is not used.
        /// </summary>
        public override bool Connect(string username, string password)
        {
            try
            {
                var tasksService = GetTasksServiceSession(username);
                return true;
            }
            catch (Exception ex)
            {
                IsConnected = false;
                LastConnectionError = "Failed connecting to Google Task service: " + ex.Message;
                return false;
            }
        }

        public override IEnumerable<Folder> GetFolders(Folder parent)
        {
            // PageToken starts unset, and each pass copies NextPageToken into it. The loop ends
            // when the service returns no token, and a missing list or item collection stops the
            // enumeration early.
            var listRequest = this.GetTasksServiceSession(parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString()).Tasklists.List();
            TaskLists taskLists;
            do
            {
                taskLists = listRequest.Execute();
                if (taskLists == null || taskLists.Items == null) { yield break; }
                foreach (TaskList tasklist in taskLists.Items.AsEnumerable())
                {
                    yield return this.CreateFolder(parent, tasklist);
                }
                listRequest.PageToken = taskLists.NextPageToken;
            } while (!string.IsNullOrEmpty(taskLists.NextPageToken));
        }

        public override Folder CreateFolder(Folder parent, IDirectResponseSchema item)
        {
            TaskList tasklist = item as TaskList;

            // The title is passed through Utils.GetUniqueName for this parent, and that one result
            // serves as both names of the folder and as its Title property.
            string proposedName = Utils.GetUniqueName(parent, tasklist.Title, true);
            var folder = new Model.GoogleFolder(parent, proposedName, proposedName, GooglePropertySets.TaskPropertySet);
            this.SetItemPropertyValue(folder, GoogleProperties.IdProperty, tasklist.Id);
            this.SetItemPropertyValue(folder, GoogleProperties.ItemTypeProperty, ItemType.Tasks);
            this.SetItemPropertyValue(folder, GoogleProperties.TitleProperty, proposedName);
            this.SetItemPropertyValue(folder, GoogleProperties.DescriptionProperty, string.Empty);
            // Copying the user name down is what lets GetGoogleItems and CreateItem find the right
            // service session for this list.
            this.SetItemPropertyValue(folder, GoogleProperties.UserContextProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty));
            folder.TaskList = tasklist;
            return folder;
        }

        protected override IEnumerable<IDirectResponseSchema> GetGoogleItems(Folder parent)
        {
            // A parent whose item type is TaskLists yields no tasks. Only folders of another type,
            // such as the Tasks folders from CreateFolder, are listed by their Id.
            if ((ItemType)parent.GetPropertyValue(GoogleProperties.ItemTypeProperty) == ItemType.TaskLists)
                yield break;
            // Lists the tasks of the list whose Id the parent folder stores, paging the same way
            // as GetFolders.
            var listRequest = this.GetTasksServiceSession(parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString()).Tasks.List(parent.GetPropertyValue(GoogleProperties.IdProperty).ToString());
            string pageToken = null;
            do
            {
                listRequest.PageToken = pageToken;
                Tasks tasks = listRequest.Execute();

                if (tasks == null || tasks.Items == null) { yield break; }
                foreach (Google.Apis.Tasks.v1.Data.Task task in tasks.Items.AsEnumerable())
                {
                    if (string.IsNullOrEmpty(task.Id) || string.IsNullOrEmpty(task.Title)) { continue; } // shouldn't happen, we are just checking for corrupted data.
                    yield return task;
                }
                pageToken = tasks.NextPageToken;
            } while (!string.IsNullOrEmpty(pageToken));
        }

        public override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// Yields exactly one DataItem per task; like folders, its name comes from
        /// Utils.GetUniqueName, here with false as the third argument.
        /// </summary>
        public override IEnumerable<Item> CreateItem(Folder parent, IDirectResponseSchema item)
        {
            Google.Apis.Tasks.v1.Data.Task task = item as Google.Apis.Tasks.v1.Data.Task;
            string id = parent.GetPropertyValue(GoogleProperties.IdProperty).ToString();

            string proposedName = Utils.GetUniqueName(parent, task.Title, false);
            DataItem doc = new DataItem(parent, proposedName ,proposedName, GooglePropertySets.TaskItemPropertySet, string.Empty, string.Empty);

            this.SetItemPropertyValue(doc, GoogleProperties.UserContextProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty));

            //set meta data on document:
            SetItemPropertyValue(doc, GoogleProperties.TitleProperty, proposedName);
            SetItemPropertyValue(doc, GoogleProperties.IdProperty, task.Id);
            SetItemPropertyValue(doc, GoogleProperties.ItemTypeProperty, ItemType.TaskItem);
            SetItemPropertyValue(doc, GoogleProperties.ItemTypeIdProperty, 15);
            SetItemPropertyValue(doc, GoogleProperties.KindProperty, task.Kind);
            // Each optional date is converted to UTC when it has a value; otherwise the empty
            // nullable is passed through unchanged instead of becoming a default date.
            SetItemPropertyValue(doc, GoogleProperties.UpdatedProperty, task.Updated.HasValue?task.Updated.Value.ToUniversalTime() : task.Updated);
            SetItemPropertyValue(doc, GoogleProperties.DescriptionProperty, task.Notes);
            SetItemPropertyValue(doc, GoogleProperties.TaskDueDate, task.Due.HasValue ? task.Due.Value.ToUniversalTime() : task.Due);
            SetItemPropertyValue(doc, GoogleProperties.TaskCompleted, task.Completed.HasValue ? task.Completed.Value.ToUniversalTime() : task.Completed);
            SetItemPropertyValue(doc, GoogleProperties.TaskStatus, task.Status);

            yield return doc;
        }

        public override IList<AclRule> GetCalendarAcl(Item item)
        {
            throw new NotImplementedException();
        }

        public override IList<Permission> GetDocumentAcl(Item item)
        {
            throw new NotImplementedException();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;
using Talnelio.Common.EcmConfluenceExporter.Authentication;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Models;

namespace Talnelio.Common.EcmConfluenceExporter.APIService
{
    /// <summary>
    /// The Confluence client the exporter uses: every remote call of ConfluenceAPIService over the
    /// server's REST API (rest/api/...), with basic authentication.
    /// </summary>
    public class ConfluenceService : ConfluenceAPIService
    {
        private const string LogName = "Confluence API Service";
        private const int PageSize = 100;

        public ConfluenceService(IAuthentication authentication) : base(authentication)
        {
        }

        #region Session

        /// <summary>
        /// Checks the credentials against the server and reads its version.
        /// </summary>
        public override bool Login()
        {
            var user = Get("rest/api/user/current");
            if (user == null || (string)user["type"] == "anonymous")
            {
                return false;
            }

            var manifest = Get("rest/applinks/1.0/manifest.json", false);
            if (manifest != null)
            {
                var version = ((string)manifest["version"] ?? string.Empty).Split('.');
                int value;
                MajorVersion = version.Length > 0 && int.TryParse(version[0], out value) ? value : 0;
                MinorVersion = version.Length > 1 && int.TryParse(version[1], out value) ? value : 0;
                PatchLevel = version.Length > 2 && int.TryParse(version[2], out value) ? value : 0;
                HostName = (string)manifest["url"] ?? BaseUrl;
            }

            return true;
        }

        public override bool Logout()
        {
            return true;
        }

        /// <summary>
        /// Major and minor version as one number, 5.3 for 5.3.x.
        /// </summary>
        public double GetMajorMinorVersion()
        {
            return double.Parse(string.Format("{0}.{1}", MajorVersion, MinorVersion), System.Globalization.CultureInfo.InvariantCulture);
        }

        #endregion

        #region Spaces

        public override RemoteSpace GetSpace(string space)
        {
            var json = Get(string.Format("rest/api/space/{0}?expand=description.plain,homepage", Uri.EscapeDataString(space)));
            if (json == null)
            {
                return null;
            }

            var result = new RemoteSpace();
            FillSpace(result, json);
            result.description = (string)json.SelectToken("description.plain.value");
            result.homePage = (long?)json.SelectToken("homepage.id") ?? 0;
            return result;
        }

        public override RemoteSpaceSummary[] GetSpaces()
        {
            return GetAll("rest/api/space?type=global").Concat(GetAll("rest/api/space?type=personal"))
                .Select(json =>
                {
                    var space = new RemoteSpaceSummary();
                    FillSpace(space, json);
                    return space;
                }).ToArray();
        }

        /// <summary>
        /// Permissions given on the space, one entry per user or group and operation.
        /// </summary>
        public IEnumerable<RemoteContentPermission> GetSpacePermissions(string spaceKey)
        {
            var json = Get(string.Format("rest/api/space/{0}?expand=permissions", Uri.EscapeDataString(spaceKey)));
            var permissions = json?["permissions"] as JArray;
            if (permissions == null)
            {
                return Enumerable.Empty<RemoteContentPermission>();
            }

            return permissions.Select(permission => new RemoteContentPermission
            {
                type = (string)permission.SelectToken("operation.operation"),
                userName = (string)permission.SelectToken("subjects.user.results[0].username"),
                groupName = (string)permission.SelectToken("subjects.group.results[0].name")
            }).ToList();
        }

        public override IEnumerable<string> GetPermissionsForUser(string spaceKey, string userName)
        {
            return GetSpacePermissions(spaceKey).Where(permission => string.Equals(permission.userName, userName, StringComparison.OrdinalIgnoreCase))
                .Select(permission => permission.type).Distinct().ToList();
        }

        #endregion

        #region Pages

        public override RemotePageSummary[] GetPages(string spaceKey)
        {
            return GetAll(string.Format("rest/api/content?type=page&spaceKey={0}&expand=ancestors,version", Uri.EscapeDataString(spaceKey)))
                .Select(json => FillPageSummary(new RemotePageSummary(), json)).ToArray();
        }

        public override RemotePageSummary[] GetChildren(long id)
        {
            return GetAll(string.Format("rest/api/content/{0}/child/page?expand=ancestors,version,space", id))
                .Select(json => FillPageSummary(new RemotePageSummary(), json)).ToArray();
        }

        public override RemotePage GetPage(long id)
        {
            var json = Get(string.Format("rest/api/content/{0}?expand=body.storage,version,space,ancestors,history", id));
            return json == null ? null : FillPage(new RemotePage(), json);
        }

        public override RemotePage GetPage(string spaceKey, string pageName)
        {
            return GetPageBySpacekeyAndPageTitle(spaceKey, pageName);
        }

        public override RemotePage GetPageBySpacekeyAndPageTitle(string spaceKey, string title)
        {
            var json = Get(string.Format("rest/api/content?type=page&spaceKey={0}&title={1}&expand=body.storage,version,space,ancestors,history",
                Uri.EscapeDataString(spaceKey), Uri.EscapeDataString(title)));
            var first = (json?["results"] as JArray)?.FirstOrDefault();
            return first == null ? null : FillPage(new RemotePage(), first);
        }

        /// <summary>
        /// The page's stored body (storage format).
        /// </summary>
        public string GetPageSource(string id)
        {
            return GetPage(long.Parse(id))?.content;
        }

        public override RemotePageHistory[] GetPageHistory(long id)
        {
            var json = Get(string.Format("rest/api/content/{0}/version?expand=content", id));
            var versions = json?["results"] as JArray;
            if (versions == null)
            {
                return new RemotePageHistory[0];
            }

            // The REST list holds the current version too; the page's history, as its callers take it, is the
            // versions before it, each by the id of its own (historical) content, which GetPage reads.
            var current = versions.Max(version => (int?)version["number"]) ?? 0;
            return versions.Select(version => new RemotePageHistory
            {
                id = (long?)version.SelectToken("content.id") ?? id,
                version = (int?)version["number"] ?? 0,
                modified = (DateTime?)version["when"],
                modifier = NameOf(version["by"])
            }).Where(history => history.version > 0 && history.version < current).ToArray();
        }

        public override RemoteLabel[] GetLabelsById(long id)
        {
            return GetAll(string.Format("rest/api/content/{0}/label", id)).Select(json => new RemoteLabel
            {
                id = (long?)json["id"] ?? 0,
                name = (string)json["name"],
                @namespace = (string)json["prefix"]
            }).ToArray();
        }

        public override RemoteContentPermissionSet[] GetContentPermissionSets(long id)
        {
            var sets = new List<RemoteContentPermissionSet>();
            foreach (var operation in new[] { "read", "update" })
            {
                var json = Get(string.Format("rest/api/content/{0}/restriction/byOperation/{1}", id, operation));
                if (json == null)
                {
                    continue;
                }

                var permissions = new List<RemoteContentPermission>();
                foreach (var user in json.SelectTokens("restrictions.user.results[*]"))
                {
                    permissions.Add(new RemoteContentPermission { type = operation, userName = NameOf(user) });
                }

                foreach (var group in json.SelectTokens("restrictions.group.results[*]"))
                {
                    permissions.Add(new RemoteContentPermission { type = operation, groupName = (string)group["name"] });
                }

                sets.Add(new RemoteContentPermissionSet { type = operation, contentPermissions = permissions.ToArray() });
            }

            return sets.ToArray();
        }

        /// <summary>
        /// Pages the signed-in user marked as favourite.
        /// </summary>
        public RemotePageSummary[] GetMyFavoritePages()
        {
            var json = Get("rest/api/search?cql=" + Uri.EscapeDataString("type=page and favourite=currentUser()"));
            var results = json?["results"] as JArray;
            if (results == null)
            {
                return new RemotePageSummary[0];
            }

            return results.Select(result => FillPageSummary(new RemotePageSummary(), result["content"] ?? result)).ToArray();
        }

        #endregion

        #region Blog posts

        public override RemoteBlogEntrySummary[] GetBlogEntries(string spaceKey)
        {
            return GetAll(string.Format("rest/api/content?type=blogpost&spaceKey={0}&expand=history,space", Uri.EscapeDataString(spaceKey)))
                .Select(json => FillBlogSummary(new RemoteBlogEntrySummary(), json)).ToArray();
        }

        public override RemoteBlogEntry GetBlogEntry(long id)
        {
            var json = Get(string.Format("rest/api/content/{0}?expand=body.storage,version,space,history", id));
            return json == null ? null : FillBlog(new RemoteBlogEntry(), json);
        }

        public override RemoteBlogEntry GetBlogEntryByDateAndTitle(string spaceKey, int year, int month, int day, string blogTitle)
        {
            var postingDay = string.Format("{0:D4}-{1:D2}-{2:D2}", year, month, day);
            var json = Get(string.Format("rest/api/content?type=blogpost&spaceKey={0}&title={1}&postingDay={2}&expand=body.storage,version,space,history",
                Uri.EscapeDataString(spaceKey), Uri.EscapeDataString(blogTitle), postingDay));
            var first = (json?["results"] as JArray)?.FirstOrDefault();
            return first == null ? null : FillBlog(new RemoteBlogEntry(), first);
        }

        #endregion

        #region Attachments and comments

        public override RemoteAttachment[] GetAttachments(long id)
        {
            return GetAll(string.Format("rest/api/content/{0}/child/attachment?expand=version,history", id))
                .Select(json => FillAttachment(new RemoteAttachment { pageId = id }, json)).ToArray();
        }

        public override RemoteAttachment GetAttachment(long id, string fileName, int version)
        {
            var attachment = GetAttachments(id).FirstOrDefault(item => string.Equals(item.fileName, fileName, StringComparison.OrdinalIgnoreCase));
            if (attachment != null && version > 0)
            {
                attachment.version = version;
            }

            return attachment;
        }

        /// <summary>
        /// Downloads one revision of an attachment; version 0 or less gives the current one.
        /// </summary>
        public override byte[] GetAttachmentData(long id, string attachmentName, int docVersion)
        {
            var url = string.Format("download/attachments/{0}/{1}", id, Uri.EscapeDataString(attachmentName));
            if (docVersion > 0)
            {
                url += "?version=" + docVersion;
            }

            var response = Execute(new RestRequest(url, Method.GET), true);
            return response.StatusCode == HttpStatusCode.OK ? response.RawBytes : null;
        }

        public override RemoteComment[] GetComments(long id)
        {
            return GetAll(string.Format("rest/api/content/{0}/child/comment?expand=body.storage,version,history,ancestors&depth=all", id))
                .Select(json => new RemoteComment
                {
                    id = (long)json["id"],
                    pageId = id,
                    title = (string)json["title"],
                    content = (string)json.SelectToken("body.storage.value"),
                    creator = NameOf(json.SelectToken("history.createdBy")),
                    created = (DateTime?)json.SelectToken("history.createdDate"),
                    modifier = NameOf(json.SelectToken("version.by")),
                    modified = (DateTime?)json.SelectToken("version.when"),
                    parentId = (long?)json.SelectTokens("ancestors[*].id").LastOrDefault() is long parent && parent != id ? parent : 0,
                    url = WebUrl(json)
                }).ToArray();
        }

        #endregion

        #region Users and groups

        public override RemoteUser GetUser(string id)
        {
            return FillUser(new RemoteUser(), Get("rest/api/user?username=" + Uri.EscapeDataString(id)));
        }

        public RemoteConfluenceUser GetUserByName(string name)
        {
            return FillUser(new RemoteConfluenceUser(), Get("rest/api/user?username=" + Uri.EscapeDataString(name)));
        }

        public override RemoteConfluenceUser GetUserByKey(string userkey)
        {
            return FillUser(new RemoteConfluenceUser(), Get("rest/api/user?key=" + Uri.EscapeDataString(userkey)));
        }

        public override bool HasUser(string id)
        {
            return Get("rest/api/user?username=" + Uri.EscapeDataString(id)) != null;
        }

        public override bool HasGroup(string id)
        {
            return Get("rest/api/group/" + Uri.EscapeDataString(id)) != null;
        }

        public override string[] GetGroups()
        {
            return GetAll("rest/api/group").Select(json => (string)json["name"]).ToArray();
        }

        /// <summary>
        /// Names of the users of the server; viewAll also takes in the deactivated ones.
        /// </summary>
        public override string[] GetActiveUsers(bool viewAll)
        {
            var names = new List<string>();
            foreach (var group in GetGroups())
            {
                names.AddRange(GetAll(string.Format("rest/api/group/{0}/member", Uri.EscapeDataString(group)))
                    .Where(user => viewAll || (string)user["status"] != "deactivated")
                    .Select(user => NameOf(user)));
            }

            return names.Where(name => !string.IsNullOrEmpty(name)).Distinct().ToArray();
        }

        #endregion

        #region Rendering

        public override string RenderContent(string spaceKey, long id)
        {
            var json = Get(string.Format("rest/api/content/{0}?expand=body.view", id));
            return (string)json?.SelectToken("body.view.value");
        }

        /// <summary>
        /// Renders storage-format markup to HTML as the server shows it for that content.
        /// </summary>
        public override string RenderContent(string spaceKey, long id, string content)
        {
            var request = new RestRequest(string.Format("rest/api/contentbody/convert/view?spaceKeyContext={0}&contentIdContext={1}", Uri.EscapeDataString(spaceKey ?? string.Empty), id), Method.POST);
            request.AddParameter("application/json; charset=utf-8",
                JsonConvert.SerializeObject(new { value = content, representation = "storage" }), ParameterType.RequestBody);
            var response = Execute(request, true);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new WebException(string.Format("Rendering content {0} of space {1} returned {2}", id, spaceKey, response.StatusCode));
            }

            return (string)JObject.Parse(response.Content)["value"];
        }

        #endregion

        #region REST

        private IRestResponse Execute(RestRequest request, bool authenticate)
        {
            var client = new RestClient(BaseUrl + "/");
            if (authenticate)
            {
                client.Authenticator = new HttpBasicAuthenticator(UserName, Password);
            }

            if (EcmConfluenceExporter._timeout > 0)
            {
                request.Timeout = EcmConfluenceExporter._timeout;
            }

            return client.Execute(request);
        }

        /// <summary>
        /// One GET; a reply other than 200 gives null (logged).
        /// </summary>
        private JObject Get(string url, bool authenticate = true)
        {
            var response = Execute(new RestRequest(url.TrimStart('/'), Method.GET), authenticate);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Log.WriteLine(LogLevel.Debug, LogName, "GET {0} returned {1}", url, response.StatusCode);
                return null;
            }

            return JObject.Parse(response.Content);
        }

        /// <summary>
        /// Every entry of a paged list, following its next links.
        /// </summary>
        private IEnumerable<JToken> GetAll(string url)
        {
            var results = new List<JToken>();
            var next = url + (url.Contains("?") ? "&" : "?") + "limit=" + PageSize;
            while (!string.IsNullOrEmpty(next))
            {
                var json = Get(next);
                if (json == null)
                {
                    break;
                }

                results.AddRange((json["results"] as JArray) ?? new JArray());
                next = (string)json.SelectToken("_links.next");
            }

            return results;
        }

        private string WebUrl(JToken json)
        {
            var webui = (string)json.SelectToken("_links.webui");
            return string.IsNullOrEmpty(webui) ? null : BaseUrl + webui;
        }

        private static string NameOf(JToken user)
        {
            return user == null ? null : (string)user["username"] ?? (string)user["accountId"];
        }

        private void FillSpace(RemoteSpaceSummary space, JToken json)
        {
            space.key = (string)json["key"];
            space.name = (string)json["name"];
            space.type = (string)json["type"];
            space.url = WebUrl(json);
        }

        private T FillPageSummary<T>(T page, JToken json) where T : RemotePageSummary
        {
            page.id = (long)json["id"];
            page.title = (string)json["title"];
            page.space = (string)json.SelectToken("space.key") ?? page.space;
            page.url = WebUrl(json);
            page.version = (int?)json.SelectToken("version.number") ?? 0;
            page.ansistorIds = json.SelectTokens("ancestors[*].id").Select(ancestor => (string)ancestor).ToArray();
            page.parentId = long.TryParse(page.ansistorIds.LastOrDefault(), out var parentId) ? parentId : 0;
            return page;
        }

        private RemotePage FillPage(RemotePage page, JToken json)
        {
            FillPageSummary(page, json);
            page.weburl = page.url;
            page.content = (string)json.SelectToken("body.storage.value");
            page.contentStatus = (string)json["status"];
            page.current = (string)json["status"] == "current";
            page.creator = NameOf(json.SelectToken("history.createdBy"));
            page.created = (DateTime?)json.SelectToken("history.createdDate");
            page.modifier = NameOf(json.SelectToken("version.by"));
            page.modified = (DateTime?)json.SelectToken("version.when");
            page.homePage = (long?)json.SelectToken("space.homepage.id") == page.id;
            return page;
        }

        private RemoteBlogEntrySummary FillBlogSummary(RemoteBlogEntrySummary blog, JToken json)
        {
            blog.id = (long)json["id"];
            blog.title = (string)json["title"];
            blog.space = (string)json.SelectToken("space.key");
            blog.url = WebUrl(json);
            blog.author = NameOf(json.SelectToken("history.createdBy"));
            blog.publishDate = (DateTime?)json.SelectToken("history.createdDate");
            return blog;
        }

        private RemoteBlogEntry FillBlog(RemoteBlogEntry blog, JToken json)
        {
            FillBlogSummary(blog, json);
            blog.content = (string)json.SelectToken("body.storage.value");
            blog.version = (int?)json.SelectToken("version.number") ?? 0;
            return blog;
        }

        private RemoteAttachment FillAttachment(RemoteAttachment attachment, JToken json)
        {
            attachment.id = long.Parse((string)json["id"]);
            attachment.title = (string)json["title"];
            attachment.fileName = (string)json["title"];
            attachment.fileSize = (long?)json.SelectToken("extensions.fileSize") ?? 0;
            attachment.contentType = (string)json.SelectToken("extensions.mediaType");
            attachment.comment = (string)json.SelectToken("extensions.comment");
            attachment.version = (long?)json.SelectToken("version.number") ?? 0;
            attachment.creator = NameOf(json.SelectToken("history.createdBy"));
            attachment.created = (DateTime?)json.SelectToken("history.createdDate");
            attachment.modifier = NameOf(json.SelectToken("version.by"));
            attachment.modified = (DateTime?)json.SelectToken("version.when");
            var download = (string)json.SelectToken("_links.download");
            attachment.url = string.IsNullOrEmpty(download) ? null : BaseUrl + download;
            return attachment;
        }

        private T FillUser<T>(T user, JObject json) where T : RemoteConfluenceUser
        {
            if (json == null)
            {
                return null;
            }

            user.name = (string)json["username"];
            user.key = (string)json["userKey"];
            user.fullname = (string)json["displayName"];
            user.email = (string)json["email"];
            user.url = WebUrl(json);
            user.profilepictureurl = (string)json.SelectToken("profilePicture.path");
            return user;
        }

        #endregion
    }
}

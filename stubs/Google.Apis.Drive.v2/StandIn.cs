// Stand-in for Google's services behind the generated API clients (Drive v2, Admin Directory, Calendar v3,
// Tasks v1, People v1): content is read from the folder named by the setting Google.StandInFolder (appSetting)
// or GOOGLE_STANDIN_FOLDER (environment variable):
//   <folder>\<user e-mail>\Drive\...            the user's My Drive (sub-folders are folders, files are files)
//   <folder>\<user e-mail>\Calendars\<id>.json   a calendar: a JSON array of events (Calendar v3 Event fields)
//   <folder>\<user e-mail>\Tasks\<title>.json    a task list: a JSON array of tasks (Tasks v1 Task fields)
//   <folder>\<user e-mail>\Contacts.json         a JSON array of people (People v1 Person fields)
// Each user folder is one user of the domain (Admin Directory). Sign-in is not served here (the GoogleStandIn
// program serves it): the account the user-info address answers with is the one named by Google.StandInAccount /
// GOOGLE_STANDIN_ACCOUNT (none when unset), and tokens are not checked. Requests go through the client's own
// HttpClient, whose transport is replaced by a handler that answers from the folder.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;

namespace Google.Apis.StandIn
{
    public static class StandInContent
    {
        public const string FolderSetting = "Google.StandInFolder";
        public const string FolderVariable = "GOOGLE_STANDIN_FOLDER";
        public const string AccountSetting = "Google.StandInAccount";
        public const string AccountVariable = "GOOGLE_STANDIN_ACCOUNT";
        public const string DownloadBase = "https://www.googleapis.com/drive/v2/files/";

        private static string Setting(string setting, string variable)
        {
            string value = ConfigurationManager.AppSettings[setting];
            return string.IsNullOrEmpty(value) ? Environment.GetEnvironmentVariable(variable) : value;
        }

        public static string Root
        {
            get
            {
                string root = Setting(FolderSetting, FolderVariable);
                if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                    throw new GoogleApiException("StandIn", "The content folder setting (" + FolderSetting + " or " + FolderVariable + ") names no folder.");
                return root;
            }
        }

        /// <summary>The folder of the user the service acts for (the signed-in or impersonated account).</summary>
        public static string UserFolder(string user, string part)
        {
            string folder = Path.Combine(Root, user ?? string.Empty, part);
            if (!Directory.Exists(folder))
                throw new GoogleApiException("StandIn", "No content for user " + user + ".") { HttpStatusCode = HttpStatusCode.NotFound };
            return folder;
        }

        public static string[] Users()
        {
            return Directory.GetDirectories(Root).Select(Path.GetFileName).OrderBy(u => u, StringComparer.Ordinal).ToArray();
        }

        /// <summary>The user a client acts for, from the credential it was given.</summary>
        public static string UserOf(BaseClientService.Initializer initializer)
        {
            var user = initializer.HttpClientInitializer as UserCredential;
            if (user != null) return user.UserId;
            var serviceAccount = initializer.HttpClientInitializer as ServiceAccountCredential;
            return serviceAccount == null ? null : serviceAccount.User;
        }

        /// <summary>Replaces the transport of the client's HttpClient by the folder's answers.</summary>
        public static void Attach(BaseClientService service, string user)
        {
            service.HttpClient.MessageHandler.InnerHandler = new StandInHandler(user);
        }

        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".txt", "text/plain" }, { ".csv", "text/csv" }, { ".htm", "text/html" }, { ".html", "text/html" }, { ".xml", "text/xml" },
            { ".pdf", "application/pdf" }, { ".zip", "application/zip" }, { ".jpg", "image/jpeg" }, { ".png", "image/png" },
            { ".doc", "application/msword" }, { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { ".xls", "application/vnd.ms-excel" }, { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ".ppt", "application/vnd.ms-powerpoint" }, { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" }
        };

        /// <summary>The media type of a file from its extension (application/octet-stream when unknown).</summary>
        public static string MimeTypeOf(string path)
        {
            string type;
            return MimeTypes.TryGetValue(Path.GetExtension(path), out type) ? type : "application/octet-stream";
        }

        public static T[] ReadJson<T>(string path)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T[]>(File.ReadAllText(path)) ?? new T[0];
        }

        /// <summary>One page of a list, from the index that the page token names; next names the page after it, null after the last.</summary>
        public static List<T> Page<T>(IEnumerable<T> all, string pageToken, int size, out string next)
        {
            int start = string.IsNullOrEmpty(pageToken) ? 0 : int.Parse(pageToken);
            List<T> items = all.Skip(start).ToList();
            next = items.Count > size ? (start + size).ToString() : null;
            return items.Take(size).ToList();
        }
    }

    internal class StandInHandler : HttpMessageHandler
    {
        private readonly string _user;

        internal StandInHandler(string user) { _user = user; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            string url = request.RequestUri.GetLeftPart(UriPartial.Path);
            var response = new HttpResponseMessage(HttpStatusCode.NotFound) { RequestMessage = request };
            if (url.EndsWith("/userinfo/v2/me"))
            {
                string account = ConfigurationManager.AppSettings[StandInContent.AccountSetting];
                if (string.IsNullOrEmpty(account)) account = Environment.GetEnvironmentVariable(StandInContent.AccountVariable);
                response.StatusCode = HttpStatusCode.OK;
                response.Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { email = account }), Encoding.UTF8, "application/json");
            }
            else if (url.StartsWith(StandInContent.DownloadBase))
            {
                string path = Path.Combine(StandInContent.UserFolder(_user, "Drive"), Uri.UnescapeDataString(url.Substring(StandInContent.DownloadBase.Length)).Replace('/', Path.DirectorySeparatorChar));
                if (File.Exists(path))
                {
                    response.StatusCode = HttpStatusCode.OK;
                    response.Content = new ByteArrayContent(File.ReadAllBytes(path));
                }
            }
            return Task.FromResult(response);
        }
    }
}

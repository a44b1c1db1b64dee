/*
 * Puts the Drive, Calendar, Contacts and Tasks handlers behind one IItemHandler and routes each
 * call to the right one by the item's type. The constructor signs the user in through the browser,
 * keeping tokens in a file store. It checks that the signed-in account's email matches the
 * exporter's username, then registers the handlers the options ask for. Later calls read the
 * item's ItemTypeProperty, map it to a handler key with GetHandlerType, and forward to that
 * handler. The constructor also sets the static DirectoryService, so every instance shares
 * whatever the last successful sign-in put there.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Drive.v2;
using Google.Apis.Http;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmGoogleExporter.CustomOptions;
using Talnelio.Common.ExecutionReport;
using Google.Apis.Calendar.v3.Data;
using System.Threading.Tasks;
using System.Threading;

namespace Talnelio.Common.EcmGoogleExporter.Handlers
{
    public class ItemHandler : IItemHandler
    {
        #region Handler types

        /// <summary>
        /// Keys of _handlers; GetHandlerType maps each item type to one of these, and
        /// GetItemHandler looks it up.
        /// </summary>
        internal const string DRIVEHANDLER = "Drive";
        internal const string CALENDARHANDLER = "Calendar";
        internal const string TASKHANDLER = "Task";
        internal const string CONTACTHANDLER = "Contact";

        #endregion

        #region Private fields

        /// <summary>
        /// Filled only by the constructor, and only after sign-in and the email check both succeed;
        /// otherwise it stays empty.
        /// </summary>
        private readonly Dictionary<string, IItemHandler> _handlers = new Dictionary<string, IItemHandler>();

        /// <summary>
        /// Picks between the admin and regular token store folders both at sign-in and in
        /// DeleteUserTokenFile, so the two places must name the same folders.
        /// </summary>
        private bool _domainLevelExport;
        internal static DirectoryServiceProvider DirectoryService;

        #endregion

        #region Constructors

        public ItemHandler(string username, CustomOptions.CustomOptions customOptions, IExecutionReport executionReport, params string[] scopes)
        {
            _domainLevelExport = customOptions.DomainLevelExport;
            UserCredential credential = null;
            ClientSecrets clientSecret = new ClientSecrets() { ClientId = "YOUR_CLIENT_ID.apps.googleusercontent.com",
                ClientSecret = "YOUR_CLIENT_SECRET" };
            try
            {
                var cts = new CancellationTokenSource();
                var ct = cts.Token; // Get cancellation token
                // The broker call runs on its own task so the wait below can give up after 300000
                // ms (five minutes) if the browser sign-in is never finished; the broker itself
                // gets CancellationToken.None, so cancelling does not stop it.
                // Google's sign-in, or the one the setting GoogleSignInUrl (else the environment variable
                // GOOGLE_SIGNIN_URL) names.
                string signIn = ConfigurationManager.AppSettings["GoogleSignInUrl"] ?? Environment.GetEnvironmentVariable("GOOGLE_SIGNIN_URL");
                var flow = string.IsNullOrEmpty(signIn) ? new GoogleAuthorizationCodeFlow.Initializer() : new SignInService(new Uri(signIn));
                flow.ClientSecrets = clientSecret;
                // With false, FileDataStore puts the folder under the ApplicationData folder,
                // which is where DeleteUserTokenFile looks; username is the store key, so each
                // user keeps a separate stored token. Inside the task, .Result blocks on the
                // broker, and its failures come out wrapped in an AggregateException.
                var task = new Task<UserCredential>(() => { return GoogleWebAuthorizationBroker.AuthorizeAsync(flow, scopes, username, CancellationToken.None, new FileDataStore(_domainLevelExport ? "Talnelio.Google.Store.Admin" : "Talnelio.Google.Store", false), new BrowserCodeReceiver()).Result; }, ct);
                
                // new Task creates a task that does not run on its own, so without Start the wait
                // below would always time out.
                task.Start();
                // On timeout or any failure below, the constructor returns early with no handlers
                // registered, so Connect then returns false and PropertySets is empty.
                if (!task.Wait(300000, ct))
                {
                    cts.Cancel();
                    Log.WriteLine(LogLevel.Warning, "GoogleExporter", "Method Time out , Authorization to google services failed.");
                    return;
                }
                else
                {
                    credential = task.Result;
                    task.Dispose();
                }
            }
            catch (Exception)
            {
                // Any failure lands here, whether the user refused consent or the broker failed,
                // and it is logged as a denial.
                Log.WriteLine(LogLevel.Warning, "GoogleExporter", "User denied the access to the Google Drive and Calendar.");
                return;
            }

            // On a mismatch the stored token is deleted, so the next run prompts for sign-in again
            // instead of reusing the wrong account's token.
            if (!IsTokenEmailValid(username, credential))
            {
                DeleteUserTokenFile(username);
                Log.WriteLine(LogLevel.Warning, "GoogleExporter", "User authenticated from browser is different from the username used in Exporter");
                return;
            }
            DirectoryService = new DirectoryServiceProvider(credential, customOptions.DomainLevelExport);

            // Calendar and Drive are always registered; Contacts and Tasks are added only when
            // their options are on.
            _handlers.Add(CALENDARHANDLER, new CalendarHandler(credential, customOptions, executionReport));
            _handlers.Add(DRIVEHANDLER, new DocumentHandler(credential, customOptions, executionReport));
            
            if (customOptions.ExportGoogleContacts)
            {
                _handlers.Add(CONTACTHANDLER, new ContactsHandler(credential, customOptions, executionReport));
            }
            if (customOptions.ExportCalendarTask)
            {
                _handlers.Add(TASKHANDLER, new TaskHandler(credential, customOptions, executionReport));
            }
        }

        /// <summary>Google's sign-in flow at another sign-in service's o/oauth2/v2/auth, token and revoke addresses.</summary>
        private class SignInService : GoogleAuthorizationCodeFlow.Initializer
        {
            /// <summary>
            /// These are relative Uri combinations: if the base address does not end in a slash,
            /// its last path segment is replaced, not extended.
            /// </summary>
            public SignInService(Uri url) : base(new Uri(url, "o/oauth2/v2/auth").AbsoluteUri, new Uri(url, "token").AbsoluteUri, new Uri(url, "revoke").AbsoluteUri) { }
        }

        /// <summary>
        /// The library's sign-in through the browser and a loopback address; outside Windows the browser is opened
        /// with xdg-open (under Mono, Process.Start does not open an address).
        /// </summary>
        private class BrowserCodeReceiver : LocalServerCodeReceiver
        {
            protected override bool OpenBrowser(string url)
            {
                // Only the Unix platform ID takes the xdg-open path; every other platform uses the
                // library's own browser opening.
                if (Environment.OSVersion.Platform != PlatformID.Unix)
                    return base.OpenBrowser(url);
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + url + "\"") { UseShellExecute = false });
                return true;
            }
        }

        #endregion

        #region IDocumentHandler implementation

        public Dictionary<string, IItemHandler> Handlers { get { return _handlers; } }

        public bool Connect(string username, string password)
        {
            var connected = _handlers.Count > 0;
            foreach (var kvp in _handlers)
            {
                // Every handler is asked to connect even after one fails; the result is true only
                // if handlers are registered and all of them succeed.
                connected &= kvp.Value.Connect(username, password);
            }
            return connected;
        }

        public void Close()
        {
            foreach (var kvp in _handlers)
            {
                kvp.Value.Close();
            }
        }

        /// <summary>
        /// The document's type property picks the handler, e.g. a Document item goes to the Drive
        /// handler.
        /// </summary>
        public void DownloadItem(Document document, string filename)
        {
            GetItemHandler(GetHandlerType(document)).DownloadItem(document, filename);
        }

        /// <summary>
        /// The list is rebuilt on every read; a set shared by several handlers appears once, as
        /// judged by PropertySet equality.
        /// </summary>
        public IEnumerable<PropertySet> PropertySets
        {
            get
            {
                List<PropertySet> propertySets = new List<PropertySet>();
                foreach (var kvp in _handlers)
                {
                    foreach (PropertySet propertySet in kvp.Value.PropertySets)
                    {
                        if (!propertySets.Contains(propertySet))
                            propertySets.Add(propertySet);
                    }
                }
                return propertySets;
            }
        }

        #endregion

        /// <summary>
        /// The aggregate holds no ACLs itself; both ACL methods throw, so ACLs must be asked of the
        /// handler GetItemHandler returns.
        /// </summary>
        IList<AclRule> IItemHandler.GetCalendarAcl(Item item)
        {
            throw new NotSupportedException();
        }

        IList<global::Google.Apis.Drive.v2.Data.Permission> IItemHandler.GetDocumentAcl(Item item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns null for an unknown key or an unregistered handler, e.g. TASKHANDLER when
        /// ExportCalendarTask is off.
        /// </summary>
        public IItemHandler GetItemHandler(string handerId)
        {
            IItemHandler handler;
            if (_handlers.TryGetValue(handerId, out handler))
                return handler;
            return null;
        }

        /// <summary>
        /// Types not listed, or any item whose type has no case here, give null.
        /// </summary>
        public string GetHandlerType(Item item)
        {
            switch ((ItemType)item.GetPropertyValue(GoogleProperties.ItemTypeProperty))
            {
                case ItemType.GoogleDocumentFolder:
                case ItemType.Document:
                case ItemType.GoogleDrive:
                    return DRIVEHANDLER;

                case ItemType.Calendars:
                case ItemType.Calendar:
                case ItemType.Event:
                    return CALENDARHANDLER;

                case ItemType.TaskLists:
                case ItemType.Tasks:
                case ItemType.TaskItem:
                    return TASKHANDLER;

				case ItemType.Contacts:
				case ItemType.Contact:
				case ItemType.Group:
					return CONTACTHANDLER;
			}
			return null;
        }

        /// <summary>
        /// This is an iterator, so the handler lookup and the handler's GetItems run only when
        /// enumeration starts.
        /// </summary>
        public IEnumerable<Item> GetItems(Folder parent)
        {
            foreach (Item item in GetItemHandler(GetHandlerType(parent)).GetItems(parent))
                yield return item;
        }

        public IEnumerable<Folder> GetFolders(Folder parent)
        {
            foreach (Folder item in GetItemHandler(GetHandlerType(parent)).GetFolders(parent))
                yield return item;
        }

        #region Helper Functions

        /// <summary>
        /// <para>
        /// To validate the selected user from the /users.list API method</para>
        /// to the access token obtained at the "Authorize" step.
        /// </summary>
        /// <param name="userInputEmail">The email of the user specified in the Exporter</param>
        /// <param name="credential">The user credential</param>
        /// <returns>Does the email in user selected in exporter and user obtained from token matches</returns>
        private bool IsTokenEmailValid(string userInputEmail, UserCredential credential)
        {
            // The DriveService is built only for its HttpClient, which attaches the credential;
            // retries with backoff are turned off. The userinfo endpoint answers with the
            // signed-in account's profile, and .Result blocks until it arrives.
            Stream responseBody = new DriveService(
                        new BaseClientService.Initializer
                        {
                            HttpClientInitializer = credential,
                            ApplicationName = "TalnelioExporter",
                            DefaultExponentialBackOffPolicy = ExponentialBackOffPolicy.None
                        }
                    ).HttpClient.GetStreamAsync("https://www.googleapis.com/userinfo/v2/me?access_token=" + credential.Token.AccessToken).Result;

            MemoryStream memoryStream = new MemoryStream();
            responseBody.CopyTo(memoryStream);
            // The JSON body is decoded as ASCII.
            var jsonString = Encoding.ASCII.GetString(memoryStream.ToArray());

            // A response without an email field yields false.
            JToken tokenEmail = JObject.Parse(jsonString).SelectToken("email");

            // The match ignores case, so the same address typed with different capitals still
            // passes.
            if (tokenEmail != null && string.Equals(tokenEmail.Value<string>(), userInputEmail, StringComparison.OrdinalIgnoreCase))
                return true;
            return false;
        }

        private void DeleteUserTokenFile(string username)
        {
            // Rebuilds the file name FileDataStore uses for a token stored under the key username.
            string tokenFileName = string.Format("Google.Apis.Auth.OAuth2.Responses.TokenResponse-{0}", username);
            string tokenFilePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), _domainLevelExport ? "Talnelio.Google.Store.Admin" : "Talnelio.Google.Store"), tokenFileName);
            if (File.Exists(tokenFilePath))
                File.Delete(tokenFilePath);
        }
        #endregion

    }
}

/*
 * Keeps a local store of directory users and groups in step with Microsoft Graph, and hosts a WCF
 * service that shares that same database handler. Each timer tick does one of two things. If
 * either stored delta token is empty, it captures fresh delta tokens and then bulk-loads all
 * groups and users page by page. Otherwise it replays the Graph delta queries from the stored
 * tokens and flags entries as added or deleted. The timer is stopped while a sync runs and
 * restarted afterwards under a lock that Stop also takes, so a stopped service is not rescheduled.
 * Each Graph call builds a fresh client from app settings, optionally through a proxy, and static
 * helpers report the signed-in domain, tenant, host and auth configuration.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.Graph;
using Serilog;
using Talnelio.O365ActiveDirectory.AzureAuthentication;
using Talnelio.O365ActiveDirectory.DatabaseHandler;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using Talnelio.O365ActiveDirectory.ServiceHost.Models;
using Talnelio.O365ActiveDirectory.ServiceImplementation;
using Environment = System.Environment;
using Group = Microsoft.Graph.Group;
using User = Microsoft.Graph.User;
using Timer = System.Timers.Timer;
namespace Talnelio.O365ActiveDirectory.WindowServiceHost
{
    /// <summary>
    /// Start and Stop drive the lifetime, and the constructor must have succeeded first because it
    /// creates the host, database handler and timer wiring.
    /// </summary>
    public class O365ADService
    {
        /// <summary>
        /// Wraps one service instance built in the constructor; it is opened in Start and closed in
        /// Stop.
        /// </summary>
        private readonly System.ServiceModel.ServiceHost _host;
        /// <summary>
        /// Holds the group and user delta tokens and the security entities; the same instance is
        /// given to the hosted service, so both see the same data.
        /// </summary>
        private readonly DatabaseHandlerBase _database;
        /// <summary>
        /// Drives periodic syncs and also serves as the lock object guarding _stopped.
        /// </summary>
        private readonly Timer _timer = new Timer();
        /// <summary>
        /// Sync interval in minutes: 2 unless the constructor finds a positive configured value.
        /// </summary>
        private readonly long defaultIntervalInMinutes = 2;
        /// <summary>
        /// Set under the _timer lock in Stop so that Timer_Elapsed, which checks it under the same
        /// lock, does not restart a disposed timer.
        /// </summary>
        private bool _stopped;
        public O365ADService()
        {
            try
            {
                _database = new ServiceHost.SQLiteDatabaseHandler();
                // The service receives the handler created just above, so synced data is what the
                // hosted service reads.
                O365ActiveDirectoryService o365Service = new O365ActiveDirectoryService(_database);
                _host = new System.ServiceModel.ServiceHost(o365Service);
                _timer.Elapsed += Timer_Elapsed;
                // Only a positive setting overrides the default; zero or a negative value keeps 2
                // minutes.
                if (ServiceHost.Properties.Settings.Default.DeltaTimeIntervalInMinute > 0)
                {
                    defaultIntervalInMinutes = ServiceHost.Properties.Settings.Default.DeltaTimeIntervalInMinute;
                }
            }
            catch (Exception) { throw; }
        }
        public void Start()
        {
            try
            {
                // Converts minutes to milliseconds, e.g. 2 minutes gives 120000.
                _timer.Interval = Convert.ToInt64(TimeSpan.FromMinutes(defaultIntervalInMinutes).TotalMilliseconds);
                _timer.Enabled = true;
                _host.Open();
                // Runs the first sync at once instead of waiting a full interval. Timer_Elapsed is
                // async void, so Start returns at its first await, and errors during the sync are
                // logged inside it rather than reaching this catch.
                Timer_Elapsed(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to start service");
                throw;
            }
        }

        public void Stop()
        {
            try
            {
                // The host is closed before the timer is shut down; any exception here skips the
                // lock block and is only logged.
                _host.Close();
                lock (_timer)
                {
                    // Taken under the same lock Timer_Elapsed uses before restarting, so a sync
                    // finishing after this point sees _stopped and leaves the timer alone.
                    _stopped = true;
                    _timer.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to stop service");
            }
        }
        /// <summary>
        /// To get domain name of the currently signed in user.
        /// </summary>
        /// <returns>Domain Name</returns>
        public static async Task<string> GetDomainNameAsync(CancellationToken ct = default)
        {
            Log.Debug("Getting domain name");
            User user = await GetGraphServiceClient().Me.Request()
                .GetAsync(ct);
            Log.Information("Signed In as: {0}", user.UserPrincipalName);
            string login = user.UserPrincipalName;
            if (string.IsNullOrEmpty(login) || !(login.Contains('@') || login.Contains('\\')))
                login = user.Mail;

            if (login.Contains('@'))
            {
                return login.Split('@').LastOrDefault();
            }
            if (login.Contains('\\'))
            {
                return login.Split('\\').FirstOrDefault();
            }
            return "default";
        }
        /// <summary>
        /// To get tenant id of the currently signed in user.
        /// </summary>
        /// <returns>Tanent Id i.e DirecoryId</returns>
        public static async Task<string> GetTenantIdAsync(CancellationToken ct = default)
        {
            try
            {
                // Takes the first organization returned. A null id yields "default", and any
                // exception yields a fixed fallback string instead of propagating.
                Log.Debug("Getting Tenant Id");
                Organization organization = (await GetGraphServiceClient().Organization.Request()
                    .GetAsync(ct)).FirstOrDefault();
                string id = organization?.Id;
                return id ?? "default";
            }
            catch (Exception)
            {
                return "sampletenant.example";
            }
        }
        /// <summary>
        /// To get host name of the currently signed in user.
        /// </summary>
        /// <returns>Host Name</returns>
        public static async Task<string> GetHostAsync(CancellationToken ct = default)
        {
            Log.Debug("Getting Domains associated to this tenant.");
            // A root site id is comma-separated with the host name first, so
            // "host.example.com,id1,id2" returns "host.example.com".
            Site site = await GetGraphServiceClient().Sites["Root"].Request().GetAsync();
            return site.Id.Split(',')[0];
        }
        /// <summary>
        /// Get  Microsoft graph Api configurations.
        /// </summary>
        /// <returns>AzureConfigurations</returns>
        public static async Task<AzureConfigurations> GetAzureConfigurationsAsync(CancellationToken ct = default)
        {
            // Copies the current static values from AzureAppAuthentication; nothing is awaited, so
            // the task completes synchronously.
            return new AzureConfigurations
            {
                CertificateStream = AzureAppAuthentication.CertificateStream,
                CertificatePassword = AzureAppAuthentication.CertificatePassword,
                CertificateThumbprint = AzureAppAuthentication.CertificateThumbprint,
                ClientId = AzureAppAuthentication.ClientId,
                IsDelegatedApp = AzureAppAuthentication.IsDelegatedApp,
                UseThumbprint = AzureAppAuthentication.UseThumbprint,
                UseTalnelioApp = AzureAppAuthentication.UseTalnelioApp
            };
        }
        /// <summary>
        /// This gets user and groups via graph api.
        /// </summary>
        private async Task GetUserAndGroups()
        {
            try
            {
                // Page size for the full load of both groups and users.
                int singlePageDataResponseCount = 500;
                // Delta tokens are captured before the full listing, so changes made while the
                // load runs are reported by the next delta query rather than lost.
                await GetGroupsDeltaToken();
                await GetGroups(singlePageDataResponseCount);
                // Completes Initial user groups Data sync.
                await GetUsersDeltaToken();
                await GetUsers(singlePageDataResponseCount);
            }
            catch (Exception ex)
            {
                // Errors are swallowed so Timer_Elapsed still reschedules. If a token capture
                // failed, its token stays empty and the next tick repeats the full load.
                Log.Error(ex, "Error while Getting Users and groups using Rest API. ");
            }
        }
        /// <summary>
        /// Handles Timer Elapses.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private async void Timer_Elapsed(object sender, EventArgs e)
        {
            // Pauses the timer so a long sync does not have further ticks queued behind it; the
            // timer is restarted at the end.
            _timer.Stop();
            try
            {
                string deltaGroupToken = _database.DeltaGroupToken;
                string deltaUserToken = _database.DeltaUserToken;
                // A missing token for either kind forces a full reload of both groups and users.
                if (string.IsNullOrEmpty(deltaGroupToken) || string.IsNullOrEmpty(deltaUserToken))
                {
                    Log.Debug("Getting initial user and groups");
                    await GetUserAndGroups();
                }
                else
                {
                    Log.Debug("Getting delta user and groups");
                    // Groups are applied before users, and an exception in the group delta skips
                    // the user delta for this tick.
                    await GetGroupsDelta(deltaGroupToken);
                    await GetUsersDelta(deltaUserToken);
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while Getting Users and groups Incremental");

            }
            // The timer is stopped at this point, so this time is an estimate: the next tick comes
            // one interval after the restart below.
            Log.Information("Next fetch at: {0}", DateTime.Now.AddMilliseconds(_timer.Interval));

            // Restarts only if Stop has not run; the shared lock keeps Start from racing with
            // Dispose.
            lock (_timer)
            {
                if (!_stopped)
                    _timer.Start();
            }
        }
        /// <summary>
        /// Gets  Microsoft Graph Service Client
        /// </summary>
        /// <returns></returns>
        private static GraphServiceClient GetGraphServiceClient()
        {
            // Builds a new client on every call from the app settings section, so setting changes
            // apply to the next Graph request.
            AppSettingsSection appSettings = AppSettingHelper.AppSettingsSection();
            // Only the exact string "true" turns on the proxy.
            if (appSettings.Settings["UseProxy"].Value == "true")
            {
                string proxyAddress = appSettings.Settings["ProxyAddress"].Value;
                string proxyUserName = appSettings.Settings["Username"].Value;
                string proxyPassword = appSettings.Settings["Password"].Value;

                // The second argument makes local addresses bypass the proxy.
                WebProxy webProxy = new WebProxy(proxyAddress, true);
                if (!string.IsNullOrEmpty(proxyUserName) && !string.IsNullOrEmpty(proxyPassword))
                {
                    // The configured password is stored encrypted and decrypted with
                    // Utils.DecryptString; if either value is empty, the service account's default
                    // credentials are used instead.
                    webProxy.Credentials = new NetworkCredential(proxyUserName, Utils.DecryptString(proxyPassword));
                }
                else
                {
                    webProxy.UseDefaultCredentials = true;
                }

                GraphServiceClient graphServiceClient =
                     new GraphServiceClient(GraphClientFactory.Create(new GraphClientAuthenticationProvider(), "v1.0", "Global", webProxy, null));
                // Timeout in seconds; a missing or non-numeric setting throws inside the try and
                // falls back to 3.
                int timeOut = 3;
                try
                {
                    timeOut = Convert.ToInt32(appSettings.Settings["Timeout"].Value.ToString());
                }
                catch
                {
                    timeOut = 3;
                }
                graphServiceClient.HttpProvider.OverallTimeout = TimeSpan.FromSeconds(timeOut);
                // These ServicePointManager settings are process-wide and are reapplied on every
                // proxied client build. The callback accepts only certificates with no policy
                // errors, and the protocol is limited to TLS 1.2.
                ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                return WithConfiguredBaseUrl(graphServiceClient);
            }
            else
            {
                // Without a proxy, the library's default HTTP provider and timeout are used.
                return WithConfiguredBaseUrl(new GraphServiceClient(new GraphClientAuthenticationProvider()));
            }
        }

        /// <summary>
        /// The GraphBaseUrl setting, when present, replaces the library's Microsoft Graph address.
        /// </summary>
        private static GraphServiceClient WithConfiguredBaseUrl(GraphServiceClient graphServiceClient)
        {
            // Read from ConfigurationManager.AppSettings, not from the section returned by
            // AppSettingHelper, and applied to both client paths.
            string baseUrl = ConfigurationManager.AppSettings["GraphBaseUrl"];
            if (!string.IsNullOrEmpty(baseUrl))
                graphServiceClient.BaseUrl = baseUrl;
            return graphServiceClient;
        }
        /// <summary>
        /// Gets groups delta token.
        /// </summary>
        public async Task GetGroupsDeltaToken()
        {
            Log.Debug("Getting groups delta token .");
            var nextRequest = GetGraphServiceClient().Groups.Delta()
                .Request();
            // Only Id is selected to keep pages small, since only the last page matters: it
            // carries the deltaLink.
            var response = await nextRequest.Select("Id").GetAsync();
            while (response.NextPageRequest != null)
                response = await response.NextPageRequest.GetAsync();

            // get the delta token
            string deltaLink = response.AdditionalData["@odata.deltaLink"].ToString();
            // Keeps the text after "$deltatoken=", e.g. ".../delta?$deltatoken=abc" stores "abc".
            _database.DeltaGroupToken = deltaLink.Substring(deltaLink.IndexOf("$deltatoken=") + "$deltatoken=".Length);
            Log.Information("Delta token for groups successfully Updated");
        }
        /// <summary>
        /// Fetch groups which have been updated since last sync.
        /// </summary>
        public async Task GetGroupsDelta(string deltaToken)
        {
            Log.Debug("Getting groups delta and complete changes from the available changes by releasing delta token.");
            // Resumes the delta query from the stored token; each page is saved as it arrives
            // rather than after all pages are read.
            IGroupDeltaCollectionPage response = await GetGraphServiceClient().Groups.Delta()
                .Request().Header("Prefer", "odata.track-changes").AddQueryOption("$deltatoken", deltaToken)
                .GetAsync();

            // A new token is stored only from a page that carries a deltaLink. If any page throws,
            // the exception reaches Timer_Elapsed, earlier pages stay saved, and the next tick
            // replays from the old token.
            SetGroupAsRemovedOrAdded(response);

            while (response.NextPageRequest != null)
            {
                response = await response.NextPageRequest.GetAsync();

                SetGroupAsRemovedOrAdded(response);
            }

        }

        private void SetGroupAsRemovedOrAdded(IGroupDeltaCollectionPage response)
        {
            // An empty page returns before SetGroupDeltaTokenFromResponse, so the stored token is
            // not advanced from that page.
            if (response.Count == 0) return;
            List<DeltaSecurityEntity> securityEntitiesToInsert = new List<DeltaSecurityEntity>();
            List<DeltaSecurityEntity> securityEntitiesToUpdate = new List<DeltaSecurityEntity>();
            foreach (Group group in response.CurrentPage)
            {
                try
                {
                    // The local lookup decides between inserting a new entity and updating flags
                    // on an existing one.
                    SecurityEntity entityToUpdate =
                        _database.GetSecurityEntityById(group.Id);
                    bool isDeleted = false;
                    if (group.AdditionalData != null)
                    {
                        // Graph marks deleted items with an "@removed" annotation in
                        // AdditionalData.
                        isDeleted = group.AdditionalData.ContainsKey("@removed");
                    }

                    if (!isDeleted)
                    {
                        // Unknown groups get a full record; known groups only have IsDeleted
                        // cleared and IsAdded set.
                        if (entityToUpdate == null)
                        {
                            securityEntitiesToInsert.Add(new DeltaSecurityEntity
                            {
                                Id = group.Id,
                                DisplayName = group.SecurityEnabled == true ? (group.DisplayName) : (group.DisplayName + " Members"),
                                Email = string.IsNullOrEmpty(group.Mail) ? string.Empty : group.Mail,
                                Sid =
                                (group.SecurityEnabled == true ? "c:0t.c|tenant|" : "c:0o.c|federateddirectoryclaimprovider|") + group.Id,
                                Name =
                                (group.SecurityEnabled == true ? "c:0t.c|tenant|" : "c:0o.c|federateddirectoryclaimprovider|") + group.Id,
                                Description = string.IsNullOrEmpty(group.Description) ? string.Empty : group.Description,
                                IsGroup = true,
                                IsAdded = true
                            });
                        }
                        else
                        {
                            securityEntitiesToUpdate.Add(new DeltaSecurityEntity
                            {
                                Id = group.Id,
                                IsDeleted = false,
                                IsAdded = true,
                                IsGroup = true
                            });
                        }
                    }
                    else
                    {
                        // A removal for a group not held locally is ignored.
                        if (entityToUpdate != null)
                        {
                            securityEntitiesToUpdate.Add(new DeltaSecurityEntity
                            {
                                Id = group.Id,
                                IsDeleted = true,
                                IsAdded = false,
                                IsGroup = true
                            });
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error occured while processing  delta Items.");
                    // Rethrowing aborts the page before any of its entities or its token are
                    // written.
                    throw e;
                }
            }
            try
            {
                // Inserts and updates are written before the token, so the token advances only
                // when both writes succeed.
                _database.AddEntities(securityEntitiesToInsert);
                _database.UpdateDeltaEntities(securityEntitiesToUpdate);
                SetGroupDeltaTokenFromResponse(response);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to Update delta Items to daabase.");
                throw e;
            }
        }

        private void SetGroupDeltaTokenFromResponse(IGroupDeltaCollectionPage response)
        {
            // Only the final delta page carries a deltaLink, so earlier pages leave the stored
            // token unchanged.
            if (response.AdditionalData.ContainsKey("@odata.deltaLink"))
            {
                object deltaLink = string.Empty;
                response.AdditionalData.TryGetValue("@odata.deltaLink", out deltaLink);

                // get the delta token
                _database.DeltaGroupToken = deltaLink
                    .ToString().Substring(deltaLink.ToString().IndexOf("$deltatoken=") + "$deltatoken=".Length);
                Log.Information("Delta token for groups successfully Updated.");
            }
        }
        /// <summary>
        /// Get Groups.
        /// </summary>
        public async Task GetGroups(int singlePageDataResponseCount)
        {
            long groupscount = 0;
            Log.Debug("Getting Groups from AD started.");
            try
            {
                // Lists all groups with the given page size and follows NextPageRequest until none
                // remains.
                IGraphServiceGroupsCollectionPage response = await GetGraphServiceClient().Groups.Request().Top(singlePageDataResponseCount).GetAsync();
                groupscount += FilterDistributionListAndAddtoGroupsObject(response);
                while (response.NextPageRequest != null)
                {
                    response = await response.NextPageRequest.GetAsync();
                    groupscount += FilterDistributionListAndAddtoGroupsObject(response);
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while Getting groups using Rest API. " + e.Message);
                // Clearing the token makes the next tick see an empty token and repeat the full
                // load.
                _database.DeltaGroupToken = string.Empty;
            }
            Log.Information("{0} groups found", groupscount);
        }

        private int FilterDistributionListAndAddtoGroupsObject(IGraphServiceGroupsCollectionPage response)
        {
            // Filter Out Distribution List
            IEnumerable<Group> mailEnabledGroups = response.CurrentPage.Where(x => x.GroupTypes.Count() == 0 && x.MailEnabled == true
        && x.SecurityEnabled == false);
            // What remains are the security-enabled groups and the mail groups that have
            // GroupTypes set.
            IEnumerable<Group> securityGroups = response.CurrentPage.Except(mailEnabledGroups);

            try
            {
                // Same mapping as a new group in SetGroupAsRemovedOrAdded, without the IsAdded
                // flag; a failed insert is only logged.
                _database.AddEntities(securityGroups.Select(x => new SecurityEntity
                {
                    Id = x.Id,
                    DisplayName = x.SecurityEnabled == true ? (x.DisplayName) : (x.DisplayName + " Members"),
                    Email = string.IsNullOrEmpty(x.Mail) ? string.Empty : x.Mail,
                    Sid =
                   (x.SecurityEnabled == true ? "c:0t.c|tenant|" : "c:0o.c|federateddirectoryclaimprovider|") + x.Id,
                    Name =
                   (x.SecurityEnabled == true ? "c:0t.c|tenant|" : "c:0o.c|federateddirectoryclaimprovider|") + x.Id,
                    Description = string.IsNullOrEmpty(x.Description) ? string.Empty : x.Description,
                    IsGroup = true,
                }));
            }
            catch (Exception e)
            {
                Log.Error(e, "Error occured while Adding group security entity to database.");
            }

            // The count covers the filtered page even if the insert above failed.
            return securityGroups.Count();
        }
        /// <summary>
        /// Gets Users Delta collections and stores it into database
        /// </summary>
        public async Task GetUsersDeltaToken()
        {

            Log.Debug("Getting users delta token...");
            var nextRequest = GetGraphServiceClient().Users.Delta()
                .Request();
            // As with groups, only Id is selected and pages are skipped through to reach the final
            // deltaLink.
            var response = await nextRequest.Select("Id").GetAsync();
            while (response.NextPageRequest != null)
                response = await response.NextPageRequest.GetAsync();

            // get the delta token
            string deltaLink = response.AdditionalData["@odata.deltaLink"].ToString();
            // Stores the text after "$deltatoken=" as the user token.
            _database.DeltaUserToken = deltaLink.Substring(deltaLink.IndexOf("$deltatoken=") + "$deltatoken=".Length);
            Log.Information("Delta token for users successfully Updated");

        }
        /// <summary>
        /// Fetch users which have been updated since last sync.
        /// </summary>
        public async Task GetUsersDelta(string deltaToken)
        {
            Log.Debug("Getting users delta and complete changes from the available changes by releasing delta token.");
            // Disabled user ids are fetched once and used for every delta page; if this throws, no
            // user delta is applied this tick.
            List<string> LoginDisabledUsers = await GetLoginDisabledUsers();
            IUserDeltaCollectionPage response = await GetGraphServiceClient().Users.Delta()
                .Request().Header("Prefer", "odata.track-changes").AddQueryOption("$deltatoken", deltaToken)
                .GetAsync();

            // Each page is saved as it arrives, and the token is stored only from the page
            // carrying the deltaLink.
            SetUsersAsRemovedOrAdded(response, LoginDisabledUsers);

            while (response.NextPageRequest != null)
            {
                response = await response.NextPageRequest.GetAsync();

                SetUsersAsRemovedOrAdded(response, LoginDisabledUsers);
            }

        }

        private void SetUsersAsRemovedOrAdded(IUserDeltaCollectionPage response, List<string> LoginDisabledUsers)
        {
            // An empty page returns before the token step, as for groups.
            if (response.Count == 0) return;
            List<DeltaSecurityEntity> securityEntitiesToInsert = new List<DeltaSecurityEntity>();
            List<DeltaSecurityEntity> securityEntitiesToUpdate = new List<DeltaSecurityEntity>();
            foreach (User user in response.CurrentPage)
            {
                try
                {
                    SecurityEntity entityToUpdate =
                        _database.GetSecurityEntityById(user.Id);
                    bool isDeleted = false;
                    if (user.AdditionalData != null)
                    {
                        isDeleted = user.AdditionalData.ContainsKey("@removed");
                    }

                    if (!isDeleted)
                    {
                        if (entityToUpdate == null)
                        {
                            // A new user is inserted only when enabled; a new disabled user is
                            // skipped entirely.
                            if (!LoginDisabledUsers.Contains(user.Id))
                            securityEntitiesToInsert.Add(new DeltaSecurityEntity
                            {
                                Id = user.Id,
                                DisplayName = user.DisplayName,
                                Email = user.UserPrincipalName,
                                Sid = "i:0#.f|membership|" + user.UserPrincipalName,
                                Name = "i:0#.f|membership|" + user.UserPrincipalName,
                                IsGroup = false,
                                IsAdded = true
                            });
                        }
                        else if (LoginDisabledUsers.Contains(user.Id))
                        {
                            securityEntitiesToUpdate.Add(new DeltaSecurityEntity
                            {
                                Id = user.Id,
                                IsDeleted = true,
                                IsAdded = false,
                                IsGroup = false
                            });
                        }
                        else
                        {
                            // A known, enabled user is flagged as active again, clearing any
                            // earlier deleted flag.
                            securityEntitiesToUpdate.Add(new DeltaSecurityEntity
                            {
                                Id = user.Id,
                                IsDeleted = false,
                                IsAdded = true,
                                IsGroup = false
                            });
                        }
                    }
                    else
                    {
                        // A removal for a user not held locally is ignored.
                        if (entityToUpdate != null)
                        {
                            securityEntitiesToUpdate.Add(new DeltaSecurityEntity
                            {
                                Id = user.Id,
                                IsDeleted = true,
                                IsAdded = false,
                                IsGroup = false
                            });
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error occured during processing delta item");
                    throw e;
                }
            }
            try
            {
                _database.AddEntities(securityEntitiesToInsert);
                _database.UpdateDeltaEntities(securityEntitiesToUpdate);
                // The token is saved after both writes, so a failed write leaves the old token for
                // the next replay.
                SetUserDeltaTokenFromResponse(response);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error Updating delta items on database.");
                throw e;
            }
        }

        private void SetUserDeltaTokenFromResponse(IUserDeltaCollectionPage response)
        {
            if (response.AdditionalData.ContainsKey("@odata.deltaLink"))
            {
                object deltaLink = string.Empty;
                response.AdditionalData.TryGetValue("@odata.deltaLink", out deltaLink);

                // get the delta token
                _database.DeltaUserToken = deltaLink
                    .ToString().Substring(deltaLink.ToString().IndexOf("$deltatoken=") + "$deltatoken=".Length);
                Log.Information("Delta token for users successfully Updated.");
            }
        }
        /// <summary>
        /// To get users from Active Directory.
        /// </summary>
        public async Task GetUsers(int singlePageDataResponseCount)
        {
            int userscount = 0;
            Log.Information("Getting Users from AD started.");
            try
            {
                IGraphServiceUsersCollectionPage response =
               await GetGraphServiceClient().Users.Request().Top(singlePageDataResponseCount).Filter("Usertype eq 'Member' and AccountEnabled eq true").GetAsync();
                // Counts what Graph returned, even if the insert for that page later failed.
                userscount += response.CurrentPage.Count;
                // Add Users to SecurityEntity
                AddUserToSecurityEntity(response);

                while (response.NextPageRequest != null)
                {
                    response = await response.NextPageRequest.GetAsync();

                    userscount += response.CurrentPage.Count;
                    // Add Users to SecurityEntity
                    AddUserToSecurityEntity(response);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, and the token saved earlier is cleared so the
                // next run reloads in full.
                Log.Error(e, "Error while Getting Users using Rest API. ");
                _database.DeltaUserToken = string.Empty;
            }
            Log.Information("{0} users found", userscount);
        }
        /// <summary>
        /// Gets Login Disabled Users from Active Directory.
        /// </summary>
        /// <returns>Collection of Login Disabled Users Id</returns>
        public async Task<List<string>> GetLoginDisabledUsers()
        {
            List<string> LoginDisabledUser = new List<string>();
            int userscount = 0;
            Log.Information("Getting Login Disabled Users from AD started.");
            try
            {
                // Uses the same member filter with AccountEnabled false, a fixed page size of 500,
                // and follows every page.
                IGraphServiceUsersCollectionPage response =
                 await GetGraphServiceClient().Users.Request().Top(500).Filter("Usertype eq 'Member' and AccountEnabled eq false").GetAsync();
                userscount += response.CurrentPage.Count;
                // If the first page is empty, further pages are not requested.
                if (response.CurrentPage.Count > 0)
                {
                    LoginDisabledUser.AddRange(response.CurrentPage.Select(s => s.Id));
                    while (response.NextPageRequest != null)
                    {
                        response = await response.NextPageRequest.GetAsync();

                        userscount += response.CurrentPage.Count;
                        if (response.CurrentPage.Count > 0)
                            LoginDisabledUser.AddRange(response.CurrentPage.Select(s => s.Id));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while Getting Login Disabled Users using Rest API. ");
                // Rethrown so GetUsersDelta stops before applying any changes without the disabled
                // list.
                throw;
            }
            Log.Information("{0} Login Disabled users found", userscount);
            return LoginDisabledUser;
        }
        /// <summary>
        /// Adds each User from Active Directory to SecurityEntity collections.
        /// </summary>
        private void AddUserToSecurityEntity(IGraphServiceUsersCollectionPage response)
        {
            try
            {
                // Users are keyed by id; Email holds the user principal name, and Sid and Name
                // share the same prefixed value. A failed insert is only logged, so GetUsers
                // continues with the next page.
                _database.AddEntities(response.CurrentPage.Select(x => new SecurityEntity
                {
                    Id = x.Id,
                    DisplayName = x.DisplayName,
                    Email = x.UserPrincipalName,
                    Sid = "i:0#.f|membership|" + x.UserPrincipalName,
                    Name = "i:0#.f|membership|" + x.UserPrincipalName,
                    IsGroup = false,
                }));
            }
            catch (Exception e)
            {
                Log.Error(e, "Error occured while Adding User security entity to database.");
            }
        }

    }
}

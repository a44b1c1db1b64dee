/*
 * Reads user and computer entries from one or more Active Directory domains on background threads
 * and hands them to a caller in fixed-size chunks through a shared queue. StartReading creates a
 * context per requested domain and starts a limited number of reader threads. Each thread either
 * replays a cache file or runs live LDAP searches that fill the queue. Live chunks are also passed
 * to the cache manager. When a thread finishes it raises a private event that starts the next
 * waiting domain, while the caller polls GetNextAvailableChunk until ReadStatus becomes Completed.
 * Static helpers walk domain trust relationships and query domain controller details.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Threading;
using Talnelio.Common;
using Talnelio.Common.Interop.WinApi;


namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Producer/consumer coordinator: reader threads enqueue chunks into _adChunksToRead and the
    /// caller drains them. Per-domain progress is tracked through the ADReadStatus of each context
    /// in _adList.
    /// </summary>
    public class ADReadManager : IADReadManager
    {
        /// <summary>
        /// Set only by GetNextAvailableChunk once the queue is found empty, so it reflects the
        /// state at the caller's last poll.
        /// </summary>
        private GlobalReadStatus _readingStatus;
        /// <summary>
        /// Subscribed to OnADReadFinished in the constructor. StartReading re-subscribes it when a
        /// domain is deferred, and the handler unsubscribes itself once no context is left
        /// NotStarted.
        /// </summary>
        private event ADReadingCompletedEventHandler ADReadFinished;
        /// <summary>
        /// Built over the same chunk queue and message handler as this class, so both work on one
        /// shared set of chunks and status messages.
        /// </summary>
        private readonly IADCacheManager _cacheManager;
        /// <summary>
        /// Every context created by StartReading. Guarded by locking the list itself, because
        /// reader threads scan it through OnADReadFinished while StartReading is still adding to
        /// it.
        /// </summary>
        private readonly List<IADContext> _adList = new List<IADContext>(1);
        /// <summary>
        /// Filled by reader threads and drained by GetNextAvailableChunk. Enqueue and Dequeue are
        /// done under a lock on the queue.
        /// </summary>
        private readonly Queue<IADChunk> _adChunksToRead = new Queue<IADChunk>(1);
        /// <summary>
        /// Number of entities per queued chunk. Defaults to 5000 and can be overridden from
        /// configuration in the constructor.
        /// </summary>
        private readonly int _cacheFetchChunkSize = 5000;
        /// <summary>
        /// LDAP page size used for searches. It is held at or below 1000 whatever the configuration
        /// says.
        /// </summary>
        private readonly int _domainControllerFetchChunkSize = 1000;
        private readonly IADStatusMessagesHandler _msgHandler;
        private readonly GetADEntitiesRequest _request;
        private const string CaptionStr = "ADReadManager";

        public GlobalReadStatus ReadStatus
        {
            get { return _readingStatus; }
            private set { _readingStatus = value; }
        }

        /// <summary>
        /// Reads the two chunk sizes from appSettings. A missing or empty key keeps the field
        /// initializer's value.
        /// </summary>
        public ADReadManager(GetADEntitiesRequest request)
        {
            _msgHandler = new ADStatusMessagesHandler();
            _cacheManager = new ADCacheManager(_adChunksToRead, _msgHandler);
            ADReadFinished += OnADReadFinished;
            var cacheFetchChunks =
               System.Configuration.ConfigurationManager.AppSettings[Resource.CacheFetchChunkSizeKey];
            if (!string.IsNullOrEmpty(cacheFetchChunks))
            {
                int cacheFetchChunkSize;
                // A value that fails to parse falls back to 5000, the same as the default.
                if (int.TryParse(cacheFetchChunks, out cacheFetchChunkSize))
                    _cacheFetchChunkSize = cacheFetchChunkSize;
                else
                    _cacheFetchChunkSize = 5000;
            }

            var domainControllerFetchChunks =
                System.Configuration.ConfigurationManager.AppSettings[Resource.DomainControllerFetchChunkSizeKey];
            if (!string.IsNullOrEmpty(domainControllerFetchChunks))
            {
                int domainControllerFetchChunkSize;
                if (int.TryParse(domainControllerFetchChunks, out domainControllerFetchChunkSize))
                {
                    // Example: a configured 2500 becomes 1000 and 800 stays 800. Any parsed value
                    // at or below 1000 is taken as given, without a lower bound.
                    if (domainControllerFetchChunkSize <= 1000)
                        _domainControllerFetchChunkSize = domainControllerFetchChunkSize;
                    else
                        _domainControllerFetchChunkSize = 1000; //overriding the config value
                }
            }

            _request = request;
        }

        /// <summary>
        /// Returns at once after starting at most maxRetries reader threads. The other domains stay
        /// NotStarted and are started one by one by OnADReadFinished as earlier threads finish.
        /// </summary>
        public void StartReading()
        {
            int noOfRetries = 0;
            string writeDCInterval = System.Configuration.ConfigurationManager.AppSettings[Resource.WriteDCIntervalKey];
            // Despite its name, this value caps how many domains are read at the same time. It
            // defaults to 2 and is replaced by the WriteDCInterval setting when that setting
            // parses as an integer.
            var maxRetries = 2;
            if (!string.IsNullOrEmpty(writeDCInterval))
            {
                //Overwriting the default
                var writeInterval = 0;
                if (int.TryParse(writeDCInterval, out writeInterval))
                    maxRetries = writeInterval;
            }

            foreach (var trustedDomain in _request.DomainsToRead)
            {
                IADContext adContext = new ADContext(trustedDomain, _request.CacheExpiryTime, _msgHandler);
                lock (_adList)
                {
                    _adList.Add(adContext);
                    // Counts the other domains still being read, so at most maxRetries contexts
                    // are Ongoing. A value of 0 or less leaves every domain NotStarted here.
                    if (_adList.FindAll(c => c != adContext && c.ADReadStatus == ADReadStatus.Ongoing).Count >= maxRetries)
                    {
                        adContext.ADReadStatus = ADReadStatus.NotStarted;
                        // Removing the handler before adding it keeps exactly one subscription,
                        // even if a finished thread has already unsubscribed it because it found
                        // nothing NotStarted at that moment.
                        ADReadFinished -= OnADReadFinished;
                        ADReadFinished += OnADReadFinished;
                        continue;
                    }
                    adContext.ADReadStatus = ADReadStatus.Ongoing;
                    // The thread is started while the _adList lock is held. Its completion handler
                    // also takes that lock, so it waits until this iteration has released it.
                    new Thread(() => StartInstanceofADReadingByContext(adContext)).Start();
                }
            }
        }

        /// <summary>
        /// Non-blocking poll. It returns the next chunk, or null when the queue is empty. A null
        /// with ReadStatus Pending means more chunks may still arrive, so the caller keeps polling
        /// until it sees Completed.
        /// </summary>
        public IADChunk GetNextAvailableChunk()
        {
            if (_adChunksToRead.Count > 0)
            {
                IADChunk adChunk;
                lock (_adChunksToRead)
                    adChunk = _adChunksToRead.Dequeue();

                // Only the chunk flagged as last for a domain produces the "entries fetched"
                // status message, with extra text when that chunk came from the cache file.
                if (adChunk.IsLastChunk)
                {
                    var msg = string.Format(Resource.StatusMsgEntriesFetchedForDomain, adChunk.DomainName);
                    if (adChunk.FetchedFromCache)
                    {
                        msg += Resource.ForRefreshCache;
                    }
                    _msgHandler.Add(ADStatusMessageType.Info, msg);
                    Log.WriteLine(LogLevel.Info, Resource.LogCaptionAD, msg);
                }

                // Chunks replayed from the cache file are returned as they are. Live chunks go to
                // the cache manager to be written, and the caller receives the result of Copy()
                // instead.
                if (adChunk.FetchedFromCache)
                    return adChunk;

                _cacheManager.AddChunkToCacheQueue(adChunk);
                return adChunk.Copy();
            }

            // Assumes completion, then falls back to Pending if any context is still NotStarted or
            // Ongoing, or if a reader enqueued a chunk after the emptiness check above.
            ReadStatus = GlobalReadStatus.Completed;

            foreach (var adContext in _adList)
            {
                if (
                    adContext.ADReadStatus == ADReadStatus.NotStarted ||
                    (adContext.ADReadStatus == ADReadStatus.Ongoing) ||
                    _adChunksToRead.Count > 0)
                {
                    ReadStatus = GlobalReadStatus.Pending;
                    break;
                }
            }

            return null;
        }

        public List<ADStatusMessage> GetStatusMessages()
        {
            return _msgHandler.GetStatusMessages();
        }

        public void AddStatusMessage(ADStatusMessageType type, string message)
        {
            _msgHandler.Add(type, message);
        }

        /// <summary>
        /// Chooses the data source for one domain. Only an Updateable cache status triggers a live
        /// directory read. Every other status replays the existing cache file.
        /// </summary>
        private void StartInstanceofADReadingByContext(IADContext context)
        {
            ADCacheStatus adCacheStatus = context.CacheStatus;

            switch (adCacheStatus)
            {
                case ADCacheStatus.Updateable:
                    string msg = string.Format(Resource.StatusMsgFetchingActualEntriesForDomain, context.DomainName);
                    _msgHandler.Add(ADStatusMessageType.Info, msg);
                    Log.WriteLine(LogLevel.Info, Resource.LogCaptionAD, msg);
                    ADStartNewCacheAndRead(context);
                    break;
                default:
                    ADReadFromCache(context);
                    break;
            }
        }

        /// <summary>
        /// Runs on a reader thread. After the cache manager has replayed the file into the chunk
        /// queue, it updates the context's status and raises the finished event so the next waiting
        /// domain can start.
        /// </summary>
        private void ADReadFromCache(IADContext context)
        {
            ADCacheStatus adCacheStatus = context.CacheStatus;
            if (adCacheStatus == ADCacheStatus.UpToDate)
            {
                string msg = string.Format(Resource.StatusMsgFetchingEntriesFromCache, context.DomainName);
                _msgHandler.Add(ADStatusMessageType.Info, msg);
            }
            _cacheManager.ReadCacheFile(context);
            // A context still NotStarted at this point is not marked Completed. Instead its cache
            // status is set to NotCreated.
            if (context.ADReadStatus != ADReadStatus.NotStarted)
                context.ADReadStatus = ADReadStatus.Completed;
            else
                context.SetCacheStatus(ADCacheStatus.NotCreated);

            // Invokes the event directly on this reader thread, so the next deferred domain's
            // thread is launched from here.
            OnADReadFinished(new EventArgs());
        }

        /// <summary>
        /// Live read for one domain, optionally under impersonation. The domain is registered with
        /// the cache manager and caching is started before any chunk is produced. The two searches
        /// are run in sequence.
        /// </summary>
        private void ADStartNewCacheAndRead(IADContext context)
        {
            DirectoryEntry domainEntry;
            try
            {
                using (var userImpersonation = new UserImpersonation())
                {
                    // Impersonation happens only when both a user name and a password are set.
                    // Otherwise the searches run under the current thread's identity.
                    if (!string.IsNullOrEmpty(context.UserName) && !string.IsNullOrEmpty(context.Password))
                    {
                        userImpersonation.ImpersonateUser(context.DomainName, context.UserName, context.Password);
                    }
                    domainEntry = GetDomainDirectoryEntry(context);

                    _cacheManager.AddDomainToCacheList(context);
                    _cacheManager.StartCaching();

                    // Each search has its own catch, so a failure in the user/computer search
                    // still lets the pending-user search run.
                    try
                    {
                        FetchSIDAndObjectCategory(domainEntry, context.DomainName);
                    }
                    catch (Exception exc)
                    {
                        var msg = string.Format(Resource.ADReadErrorMsgForSIDRetrieving, context.DomainName, exc.Message);
                        _msgHandler.Add(ADStatusMessageType.Error, msg);
                        Log.WriteLine(LogLevel.Error, Resource.LogCaptionAD, msg, exc);
                    }
                    try
                    {
                        FetchPendingDisabledUsers(domainEntry, context.DomainName);
                    }
                    catch (Exception exc)
                    {
                        var msg = string.Format(Resource.ADReadErrorMsgForPendingDisabledUserRetrieving, context.DomainName, exc.Message);
                        _msgHandler.Add(ADStatusMessageType.Error, msg);
                        Log.WriteLine(LogLevel.Error, Resource.LogCaptionAD, msg, exc);
                    }
                }
            }
            catch (System.Exception exc)
            {
                // Reached when impersonation, domain lookup or caching setup fails. The cache
                // write event is signalled, if one exists, and the cache context is disposed.
                var msg = string.Format(Resource.StatusMsgADReadInteruptedWhileCaching, context.DomainName,
                                        exc.Message);
                _msgHandler.Add(ADStatusMessageType.Error, msg);
                Log.WriteLine(LogLevel.Error, Resource.LogCaptionAD, msg, exc);
                if (context.CacheContext.CacheWriteEvent != null)
                    context.CacheContext.CacheWriteEvent.Set();
                context.CacheContext.Dispose();
            }


            // Runs whether or not the read succeeded, so the domain always leaves the Ongoing
            // state and the next deferred domain is started.
            context.ADReadStatus = ADReadStatus.Completed;
            OnADReadFinished(new EventArgs());
        }

        /// <summary>
        /// Binds to the domain through System.DirectoryServices.ActiveDirectory and rewrites
        /// context.DomainName to a resolved name. The status message still uses the name as it was
        /// before the rewrite.
        /// </summary>
        private DirectoryEntry GetDomainDirectoryEntry(IADContext context)
        {
            string domainName = context.DomainName;

            // When the LDAP lookup returns a NetBIOS name, that name is used both to locate the
            // domain and as the final DomainName.
            string domainNetBiosName = ADServices.GetNETBIOSDomainNameLDAP(domainName);
            if (domainNetBiosName != null)
                domainName = domainNetBiosName;

            DirectoryEntry domain =
                System.DirectoryServices.ActiveDirectory.Domain.GetDomain(
                    new DirectoryContext(DirectoryContextType.Domain, domainName)).GetDirectoryEntry();
            domain.AuthenticationType = AuthenticationTypes.Secure;
            // Without a NetBIOS name, the upper-cased cn of the domain object is used. It is then
            // replaced by msDS-PrincipalName if that property has a value.
            if (domainNetBiosName == null)
                domainName = domain.Properties["cn"].Value.ToString().ToUpper();
            if (domainNetBiosName == null)
            {
                try
                {
                    if (domain.Properties["msDS-PrincipalName"] != null)
                    {
                        if (domain.Properties["msDS-PrincipalName"].Value != null)
                        {
                            domainName = domain.Properties["msDS-PrincipalName"].Value.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Verbose, Resource.LogCaptionAD, "error retrieving NetBIOS domain name for {0} = {1}",
                        domain.Path, ex);
                }
            }

            _msgHandler.Add(ADStatusMessageType.Info,
                            string.Format(Resource.StatusMsgEstablishingConnectionForDomain, context.DomainName));
            context.DomainName = domainName;
            return domain;
        }

        /// <summary>
        /// Searches the domain for user objects that match a flag test on
        /// msDS-User-Account-Control-Computed. It enqueues them in chunks of _cacheFetchChunkSize
        /// and marks the domain's final chunk as last.
        /// </summary>
        private void FetchPendingDisabledUsers(DirectoryEntry domain, string domainName)
        {
            IADChunk chunk = null;
            //fetching users
            string ldapFilter;
            // With DisregardDisabledUsers set, the filter also excludes users whose
            // userAccountControl matches the flag test on the value 2.
            if (_request.DisregardDisabledUsers)
            {
                ldapFilter =
                    @"(&(objectCategory=person)(objectClass=user) (&(!(userAccountControl:1.2.840.113556.1.4.803:=2))"
                    + @"(msDS-User-Account-Control-Computed:1.2.840.113556.1.4.803:=1)))";
            }
            else
            {
                ldapFilter = "(&(objectCategory=person)(objectClass=user)" +
                             "(msDS-User-Account-Control-Computed:1.2.840.113556.1.4.803:=1))";
            }
            using (var searcher = new DirectorySearcher(domain, ldapFilter,
                                                        new[]
                                                                    {
                                                                        "cn", "sAMAccountName",
                                                                        "objectGuid",
                                                                        "adspath", "objectSid"
                                                                    }, SearchScope.Subtree))
            {
                // PageSize controls how many results the server returns per page. It is separate
                // from the size of the chunks that are queued.
                searcher.PageSize = _domainControllerFetchChunkSize;
                
                using (SearchResultCollection resultCollection = searcher.FindAll())
                {
                    
                    // count starts at the total number of results and is decreased once per
                    // result, including skipped or failed ones, so it reaches 0 on the final
                    // result.
                    int count = ProcessSearcherResult(resultCollection, domain.Name,false);
                    chunk = new ADChunk(domainName, false, IsPendingDisabledEntryChunk: false);
                    
                    foreach (SearchResult resultByPage in resultCollection)
                    {
                        string sAMAccountName = string.Empty;
                        string accountName = string.Empty;

                        count--;
                        try
                        {
                            var resultEntry = (SearchResult)resultByPage;
                            if (resultEntry == null)
                                continue;

                            sAMAccountName = ADServices.GetDirectoryEntryProperty(resultEntry, "cn");
                            accountName = ADServices.GetDirectoryEntryProperty(resultEntry, "sAMAccountName");
                            string objectGuid = ADServices.GetDirectoryEntryProperty(resultEntry, "objectGuid");
                            string dn = ADServices.GetDirectoryEntryProperty(resultEntry, "adspath");
                            object sidValue = resultEntry.Properties["objectSid"][0];
                            string sid = sidValue == null ? "" : ADServices.ConvertSidToStringSid((byte[])sidValue);

                            string message = string.Format(
                                "User read successfully from AD:Domain={0},SAMAccountName={1}",
                                domainName, accountName);
                            chunk.AddEntity(new ADEntity(sid, dn, message, sAMAccountName, objectGuid, false));
                            // Worked example with 12000 results and a chunk size of 5000: chunks
                            // are queued at entities 5000 and 10000, and the rest is queued when
                            // count hits 0, flagged last.
                            if (chunk.GetEntities().Count == _cacheFetchChunkSize || count == 0) //end chunk
                            {
                                if (count == 0)
                                    chunk.IsLastChunk = true;
                                lock (_adChunksToRead)
                                {
                                    _adChunksToRead.Enqueue(chunk); //enqueue complete chunk
                                    chunk.Enqueued = true;
                                }
                                if (count > 0)
                                {
                                    // The replacement chunk is pre-flagged as last when no more
                                    // than one chunk's worth of results remains. Example: 2000
                                    // left with a size of 5000 gives true.
                                    var isLast = count <= _cacheFetchChunkSize;
                                    chunk = new ADChunk(domainName, isLast, IsPendingDisabledEntryChunk: false);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Error, Resource.LogCaptionAD,
                                "Error importing user {0}={1} ({2}). Exception = {3}",
                                domain.Name,
                                sAMAccountName, accountName, ex);
                        }

                    }
                    // If the final chunk was queued inside the loop and no replacement was
                    // created, it is already in the queue. Otherwise the partly filled chunk is
                    // flagged last and queued here.
                    if (chunk.Enqueued) return; //exiting chunk in queue
                    chunk.IsLastChunk = true;
                    lock (_adChunksToRead)
                    {
                        _adChunksToRead.Enqueue(chunk);
                    }
                }
            }

        }

        /// <summary>
        /// Reads the result count, which may trigger the search itself. It makes up to 5 attempts,
        /// sleeping 1 second after each failure, and returns 0 if every attempt fails.
        /// </summary>
        private int ProcessSearcherResult(SearchResultCollection resultCollection, string name, bool messageOnError)
        {
            int retryCount = 5;
            bool isRetry = true;
            int totalCount = 0;
            while (retryCount > 0 && isRetry)
            {
                try
                {
                    totalCount = resultCollection.Count;
                }
                catch
                {
                    retryCount--;
                    Thread.Sleep(1000);
                    continue;
                }
                isRetry = false;
                break;
            }

            // Posts a connection message only when the count was read and is above zero. The
            // messageOnError flag only chooses between the two wordings of the domain description.
            if (!isRetry && totalCount > 0)
            {
                var domainDescription = " from the current domain";
                if (!messageOnError) domainDescription = " in the trust path";

                var message =
                    string.Format(
                        "Successfully connected to a domain controller, number of entries found = {0}{1}. Domain {2}.",
                        totalCount,
                        domainDescription, name);
                Log.WriteLine(LogLevel.Verbose, Resource.LogCaptionAD, message);
                _msgHandler.Add(ADStatusMessageType.Info, message);
            }
            return totalCount;
        }


        /// <summary>
        /// Searches for user/person and computer objects, excluding inetOrgPerson. It keeps only
        /// entries whose userAccountControl passes the bit test below and queues them in chunks of
        /// _cacheFetchChunkSize.
        /// </summary>
        private void FetchSIDAndObjectCategory(DirectoryEntry domain, string domainName)
        {
            IADChunk chunk = null;

            var searchFilter = @"(|(& (|(& (objectClass=user) (objectClass=person))(&(objectClass=User)(objectClass=computer))
)	(!objectClass=inetOrgPerson)
)
(&(objectClass=Computer)(objectClass=Computer)(!objectClass=inetOrgPerson)
))";
            using (var searcher = new DirectorySearcher(domain, searchFilter,
                                                        new[]
                                                                    {
                                                                        "cn", "sAMAccountName",
                                                                        "objectGuid",
                                                                        "adspath", "objectSid",
                                                                        "userAccountControl"
                                                                    }, SearchScope.Subtree))
            {
                searcher.PageSize = _domainControllerFetchChunkSize;
                using (SearchResultCollection resultCollection = searcher.FindAll())
                {
                    // count is used in the same way as in FetchPendingDisabledUsers: it is
                    // decreased for every result, so skipped entries still bring it toward 0.
                    int count = ProcessSearcherResult(resultCollection, domain.Name, true);
                    chunk = new ADChunk(domainName, false, IsPendingDisabledEntryChunk: false);
                    foreach (SearchResult resultByPage in resultCollection)
                    {
                        string sAMAccountName = string.Empty;
                        string accountName = string.Empty;
                        string uac = string.Empty;

                        count--;
                        try
                        {
                            var resultEntry = resultByPage;
                            if (resultEntry == null)
                                continue;

                            sAMAccountName = ADServices.GetDirectoryEntryProperty(resultEntry, "cn");
                            accountName = ADServices.GetDirectoryEntryProperty(resultEntry, "sAMAccountName");
                            string objectGuid = ADServices.GetDirectoryEntryProperty(resultEntry, "objectGuid");
                            string dn = ADServices.GetDirectoryEntryProperty(resultEntry, "adspath");
                            uac = ADServices.GetDirectoryEntryProperty(resultEntry, "userAccountControl");

                            long uacValue;
                            // An entry whose userAccountControl does not parse as a number is
                            // logged and skipped.
                            if (!long.TryParse(uac, out uacValue))
                            {
                                Log.WriteLine(LogLevel.Verbose, Resource.LogCaptionAD,
                                              "Unable to Parse userAccountControl for User {0}={1} ({2}) d"
                                              , domain.Name, sAMAccountName, accountName, uac);
                                continue;
                            }

                            // Only entries with bit 0x80000000 set in userAccountControl become
                            // entities. All others are skipped.
                            if ((uacValue & 0x80000000) != 0x80000000)
                                continue;

                            object sidValue = resultEntry.Properties["objectSid"][0];
                            string strSid = sidValue == null ? "" : ADServices.ConvertSidToStringSid((byte[])sidValue);

                            string message = string.Format(
                                "User read successfully from AD:Domain={0},SAMAccountName={1}",
                                domainName, accountName);
                            chunk.AddEntity(new ADEntity(strSid, dn, message, sAMAccountName, objectGuid, true));
                            // Chunks from this search are created with the last flag false and are
                            // not marked last here. The domain's last chunk comes from
                            // FetchPendingDisabledUsers, which runs afterwards.
                            if (chunk.GetEntities().Count == _cacheFetchChunkSize || count == 0) //end chunk
                            {
                                lock (_adChunksToRead)
                                {
                                    _adChunksToRead.Enqueue(chunk); //enqueue complete chunk
                                    chunk.Enqueued = true;
                                }
                                if (count != 0)
                                {
                                    chunk = new ADChunk(domainName, false, IsPendingDisabledEntryChunk: false);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Verbose, Resource.LogCaptionAD,
                                          "Error importing user {0}={1} ({2}, {3}). Exception = {4}", domain.Name,
                                          sAMAccountName, accountName, uac, ex);
                        }
                    }
                    // A leftover, partly filled chunk is queued as is, including an empty one when
                    // no entries passed the filters.
                    if (chunk.Enqueued) return;  //exiting chunk in queue
                    lock (_adChunksToRead)
                    {
                        _adChunksToRead.Enqueue(chunk);
                    }
                }
            }
        }

        /// <summary>
        /// Handler for ADReadFinished. It starts a thread for the first context still NotStarted
        /// and marks it Ongoing under the list lock, so two finishing threads cannot both pick the
        /// same domain.
        /// </summary>
        private void OnADReadFinished(object src, EventArgs e)
        {
            bool allFinished = true;
            lock (_adList)
            {
                foreach (IADContext context in _adList)
                {
                    if (context.ADReadStatus == ADReadStatus.NotStarted)
                    {
                        allFinished = false;
                        // The loop variable is copied into a local before the lambda captures it,
                        // so the new thread reads the intended context.
                        IADContext copy = context;
                        context.ADReadStatus = ADReadStatus.Ongoing;
                        new Thread(() => StartInstanceofADReadingByContext(copy)).Start();
                        break;
                    }
                }
                // Unsubscribes only when a scan finds nothing left NotStarted. StartReading
                // re-subscribes if it defers another domain afterwards.
                if (allFinished)
                    ADReadFinished -= OnADReadFinished;
            }
        }

        private void OnADReadFinished(EventArgs e)
        {
            // The delegate is copied into a local first, so an unsubscribe on another thread
            // between the null check and the call cannot make it null.
            var handler = ADReadFinished;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Breadth-first walk of trust relationships starting at sourceDomain. It returns each
        /// reached domain once, keyed by its upper-cased name.
        /// </summary>
        public static Dictionary<string, TrustedDomain> GetTrustedDomains(string sourceDomain)
        {
            var trustedDomains = new Dictionary<string, TrustedDomain>();
            var startDomain = new TrustedDomain(sourceDomain.ToUpper(), Resource.TrustIn, TrustStatus.Accessible, false,
                                         DomainExportedInCache(sourceDomain));
            var q = new Queue<TrustedDomain>();
            q.Enqueue(startDomain);
            while (q.Count > 0)
            {
                TrustedDomain currentDomain = q.Dequeue();

                // A domain can be queued several times through different trust paths. Only the
                // first copy dequeued is kept.
                if (trustedDomains.ContainsKey(currentDomain.Name))
                    continue;

                // Only accessible domains that need no password are expanded further. The others
                // are recorded with an authentication-required message and no trust lookup is made
                // for them.
                if (!currentDomain.PasswordRequiredForAccess && currentDomain.Status == TrustStatus.Accessible)
                {
                    Dictionary<string, TrustedDomain> addDomains = FetchTrustedDomains(currentDomain, trustedDomains);
                    if (addDomains != null && addDomains.Count > 0)
                    {
                        foreach (var addDomain in addDomains)
                        {
                            q.Enqueue(addDomain.Value);
                        }
                    }
                }
                else
                {
                    currentDomain.Message = string.Format(Resource.AuthenticationRequired, currentDomain.Name);
                }

                // The domain is added after its trusts have been read, so FetchTrustedDomains sees
                // only domains that were dequeued earlier.
                trustedDomains.Add(currentDomain.Name, currentDomain);
            }

            return trustedDomains;
        }

        /// <summary>
        /// Collects the domains trusted by one domain, from both its forest-level and its
        /// domain-level trust lists. A domain that cannot be bound yields null, which the caller
        /// treats as having no children.
        /// </summary>
        private static Dictionary<string, TrustedDomain> FetchTrustedDomains(TrustedDomain trustedDomain,
                                                                             IDictionary<string, TrustedDomain>
                                                                                 adTrustedDomains)
        {
            Domain trustedTarget;
            try
            {
                trustedTarget =
                    Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, trustedDomain.Name));
            }
            catch
            {
                return null;
            }

            Dictionary<string, TrustedDomain> addDomains = new Dictionary<string, TrustedDomain>();
            try
            {
                // Each trust list has its own catch. A failure in one only sets Message on the
                // domain and does not stop the other from being read.
                TrustRelationshipInformationCollection trustRelationships = trustedTarget.Forest.GetAllTrustRelationships();
                if (trustRelationships.Count > 0)
                    FetchTrustedDomains(trustRelationships, addDomains, adTrustedDomains, trustedTarget);
            }
            catch (Exception exc)
            {
                trustedDomain.Message = string.Format(Resource.UnableToReadTrustInformation, trustedDomain.Name);
                Log.WriteLine(LogLevel.Error, Resource.LogCaptionAD, trustedDomain.Message, exc);
            }


            try
            {
                // Writes into the same addDomains as the forest pass, so a domain-level trust to
                // the same target replaces the forest-level entry.
                TrustRelationshipInformationCollection inDomainTrustRelationships = trustedTarget.GetAllTrustRelationships();
                if (inDomainTrustRelationships.Count > 0)
                    FetchTrustedDomains(inDomainTrustRelationships, addDomains, adTrustedDomains, trustedTarget);
            }
            catch (Exception exc)
            {
                trustedDomain.Message = string.Format(Resource.UnableToReadTrustInformation, trustedDomain.Name);
                Log.WriteLine(LogLevel.Error, Resource.LogCaptionAD, trustedDomain.Message, exc);
            }

            return addDomains;
        }

        /// <summary>
        /// Turns trust entries into TrustedDomain objects in addDomains, or upgrades entries
        /// already in adTrustedDomains.
        /// </summary>
        private static void FetchTrustedDomains(IEnumerable trustedEnumerator,
                                                  IDictionary<string, TrustedDomain> addDomains,
                                                  IDictionary<string, TrustedDomain> adTrustedDomains,
                                                  Domain trustedTarget)
        {
            bool exportedInCache;
            TrustStatus trustStatus;

            foreach (TrustRelationshipInformation trustRelationshipInformation in trustedEnumerator)
            {
                // Inbound-only trusts are ignored. Only trusts in which the source trusts the
                // target are followed.
                if (trustRelationshipInformation.TrustDirection != TrustDirection.Outbound &&
                    trustRelationshipInformation.TrustDirection != TrustDirection.Bidirectional)
                    continue;

                string targetName = trustRelationshipInformation.TargetName.ToUpper();

                exportedInCache = DomainExportedInCache(targetName);
                trustStatus = TrustStatus.Accessible;

                // A target with an existing cache file counts as accessible without checking the
                // trust. Otherwise the outbound trust is verified against the domain.
                if (!exportedInCache)
                {
                    trustStatus = GetTrustStatusForDomain(trustedTarget, targetName);
                }

                // For an already-known domain, a bidirectional trust that verifies as accessible
                // clears its password-required state. Such a domain is never added to addDomains
                // again.
                if (adTrustedDomains.ContainsKey(targetName))
                {
                    if (trustRelationshipInformation.TrustDirection == TrustDirection.Bidirectional)
                    {
                        if (adTrustedDomains[targetName].PasswordRequiredForAccess &&
                            (trustStatus == TrustStatus.Accessible))
                        {
                            adTrustedDomains[targetName].Status = TrustStatus.Accessible;
                            adTrustedDomains[targetName].PasswordRequiredForAccess = false;
                        }
                    }
                }
                else
                {
                    // New domains whose trust did not verify are not added at all.
                    if (trustStatus != TrustStatus.Accessible)
                        continue;

                    var currentTrustType = trustRelationshipInformation.TrustType;
                    // The trust type text becomes the second argument. The fourth argument is true
                    // only for one-way outbound trusts.
                    var trustedDomain = new TrustedDomain(targetName.ToUpper(),
                                                          currentTrustType.ToString(), trustStatus,
                                                          trustRelationshipInformation.TrustDirection ==
                                                          TrustDirection.Outbound, exportedInCache);
                    addDomains[targetName] = trustedDomain;
                }
            }
        }

        /// <summary>
        /// Looks for a cache file named by the cache prefix plus the given name, and then by the
        /// prefix plus the domain's NetBIOS name when one can be resolved.
        /// </summary>
        private static bool DomainExportedInCache(string name)
        {
            string fileName = Path.Combine(Utils.GetADCachePath(), Resource.CacheFilePrefix + name);
            if (File.Exists(fileName))
                return true;

            string nbName = ADServices.GetNETBIOSDomainNameLDAP(name);
            if (nbName == null)
                return false;

            fileName = Path.Combine(Utils.GetADCachePath(), Resource.CacheFilePrefix + nbName);
            return File.Exists(fileName);
        }

        /// <summary>
        /// Any exception from the trust check, whatever its cause, is reported as PasswordRequired.
        /// </summary>
        private static TrustStatus GetTrustStatusForDomain(Domain source, string target)
        {
            try
            {
                source.VerifyOutboundTrustRelationship(target);
                return TrustStatus.Accessible;
            }
            catch
            {
                return TrustStatus.PasswordRequired;
            }
        }

        /// <summary>
        /// Copies the fields of the native DOMAIN_CONTROLLER_INFO returned for computerName into a
        /// DomainControllerInfo object.
        /// </summary>
        internal static DomainControllerInfo GetDomainControllerInfo(string computerName)
        {
            DOMAIN_CONTROLLER_INFO domainControllerInfoOfComputer =
                ADServices.GetDomainControllerInfoOfComputer(computerName);
            return new DomainControllerInfo
            {
                ClientSiteName = domainControllerInfoOfComputer.ClientSiteName,
                DcSiteName = domainControllerInfoOfComputer.DcSiteName,
                DnsForestName = domainControllerInfoOfComputer.DnsForestName,
                DomainControllerAddress = domainControllerInfoOfComputer.DomainControllerAddress,
                DomainControllerName = domainControllerInfoOfComputer.DomainControllerName,
                DomainName = domainControllerInfoOfComputer.DomainName,
                DomainGuid = domainControllerInfoOfComputer.DomainGuid
            };
        }
    }
}

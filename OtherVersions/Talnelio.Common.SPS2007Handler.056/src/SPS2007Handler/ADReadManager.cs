/*
 * Reads users and groups from a list of Active Directory domains on background threads and hands
 * them out in fixed-size chunks through one shared queue. StartReading creates a context per
 * requested domain and starts a limited number of readers. Each reader either queries the
 * directory or loads a cache file, then raises a private completion event whose handler starts the
 * next waiting context. Directory readers enqueue chunks under a lock, and GetNextAvailableChunk
 * drains the queue, routing freshly read chunks to the cache manager. Static helpers walk trust
 * relationships breadth-first to find reachable domains and check for resolver cache files.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Linq;
using System.Threading;
using Talnelio.Common;
using Talnelio.Common.Interop.WinApi;
using Domain = System.DirectoryServices.ActiveDirectory.Domain;

#endregion

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Holds one read session: the contexts, the shared chunk queue and the cache manager all
    /// belong to a single request, so a new instance is needed for each request.
    /// </summary>
    public class ADReadManager : IADReadManager
    {

        #region Properties

        /// <summary>
        /// Written only by GetNextAvailableChunk when the queue is found empty.
        /// </summary>
        private GlobalReadStatus m_readStatus;

        /// <summary>
        /// Lets a caller tell apart the two null results of GetNextAvailableChunk: Pending means
        /// more chunks may still arrive, Completed means every context has finished and the queue
        /// is drained.
        /// </summary>
        public GlobalReadStatus ReadStatus
        {
            get { return m_readStatus; }
            private set { m_readStatus = value; }
        }

        #endregion

        #region Globals

        private const string ClassName = "ADReadManager";
        /// <summary>
        /// Raised by each reader thread when its context finishes. Its only subscriber is
        /// OnContextReadingCompleted, which starts the next waiting context or unsubscribes itself
        /// when none is left.
        /// </summary>
        private event ADReadingCompletedEventHandler ADReadingCompleted;
        /// <summary>
        /// Also serves as the lock object for scheduling, so StartReading and the completion
        /// handler never start the same waiting context twice.
        /// </summary>
        private readonly List<IADContext> m_adContextList = new List<IADContext>(1);
        /// <summary>
        /// Also serves as the lock object for every Enqueue and Dequeue. The same instance is
        /// passed to the cache manager in the constructor.
        /// </summary>
        private readonly Queue<IADChunk> m_sharedQueue = new Queue<IADChunk>(1);
        private readonly IADCacheManager m_cacheManager;
        private readonly IADStatusMessagesHandler m_statusMessagesHandler;
        private readonly GetADEntitiesRequest m_request;
        /// <summary>
        /// Number of entities per chunk. Defaults to 5000 and can be overridden by configuration.
        /// </summary>
        private readonly int m_maxEntitiesChunkSize = 5000;
        /// <summary>
        /// Despite its name, this is used as the DirectorySearcher page size in ReadUsers and
        /// ReadGropus. It is capped at 1000.
        /// </summary>
        private readonly int m_maxConcurrentDomainReaderCount = 1000;

        #endregion

        #region CTOR

        public ADReadManager(GetADEntitiesRequest request)
        {
            m_statusMessagesHandler = new ADStatusMessagesHandler();
            // The cache manager is given the same queue and status handler, so chunks it reads
            // from cache and the messages it adds appear alongside directory results.
            m_cacheManager = new ADCacheManager(m_sharedQueue, m_statusMessagesHandler);
            m_request = request;
            // Subscribed once here. StartReading re-subscribes it whenever a domain has to wait
            // for a free reader slot.
            ADReadingCompleted += OnContextReadingCompleted;

            string maxUsersChunkSizeStr = ConfigurationManager.AppSettings[Constants.MaxEntityPerChunk];
            // TryParse sets its out value to 0 on failure, so the default is restored explicitly.
            // For example, "abc" parses to 0 and is then reset to 5000.
            if (!string.IsNullOrEmpty(maxUsersChunkSizeStr))
              if (!(Int32.TryParse(maxUsersChunkSizeStr, out m_maxEntitiesChunkSize)))
                m_maxEntitiesChunkSize = 5000;

            string maxTreeReadPerDomain = ConfigurationManager.AppSettings[Constants.MaxCuncurrtDomainReaderPerTree];
            if (!String.IsNullOrEmpty(maxTreeReadPerDomain))
            {
                // Parsed values above 1000 are clamped. For example, "2500" becomes 1000 and "800"
                // stays 800. An unparsable string resets the value to 1000.
                if (Int32.TryParse(maxTreeReadPerDomain, out m_maxConcurrentDomainReaderCount))
                {
                    if (m_maxConcurrentDomainReaderCount > 1000)
                        m_maxConcurrentDomainReaderCount = 1000;
                }
                else
                {
                    m_maxConcurrentDomainReaderCount = 1000;
                }
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Starts at most threadsCount readers at once. The remaining contexts are left NotStarted
        /// and are picked up one per completion event. Returns without waiting; chunks are
        /// collected through GetNextAvailableChunk.
        /// </summary>
        public void StartReading()
        {
            var startedReadersCount = 0;
            var threadsCount = 2;
            string maxReadingThreads = ConfigurationManager.AppSettings[Constants.MaxThreadForTrustedTree];
            // A missing setting keeps 2. An unparsable one also ends as 2, because the failed
            // TryParse wrote 0 into threadsCount.
            if (!string.IsNullOrEmpty(maxReadingThreads)
                && !int.TryParse(maxReadingThreads, out threadsCount))
                threadsCount = 2;

            foreach (TrustedDomainInfo domain in m_request.DomainsToRead)
            {
                var context = new ADContext(domain, m_request.CacheExpiryTime, m_statusMessagesHandler);
                lock (m_adContextList)
                {
                    m_adContextList.Add(context);
                    // Counts the other contexts already Ongoing. With threadsCount 2 and three
                    // domains, the first two start threads and the third waits as NotStarted.
                    if (m_adContextList.Count(c => c != context && c.ADReadStatus == ADReadStatus.Ongoing) < threadsCount)
                    {
                        context.ADReadStatus = ADReadStatus.Ongoing;
                        // The context variable is declared inside the loop, so each thread
                        // captures its own context rather than the last one.
                        new Thread(() => { RandomADChunkReading(context); }).Start();
                    }
                    else
                    {
                        context.ADReadStatus = ADReadStatus.NotStarted;
                        // Removing then adding leaves exactly one subscription. The handler may
                        // have unsubscribed itself after an earlier reader finished with nothing
                        // waiting.
                        ADReadingCompleted -= OnContextReadingCompleted;
                        ADReadingCompleted += OnContextReadingCompleted;
                    }
                }
            }
        }

        /// <summary>
        /// Non-blocking. Returns the next chunk, or null when the queue is empty, in which case
        /// ReadStatus tells whether to poll again.
        /// </summary>
        public IADChunk GetNextAvailableChunk()
        {
            // The count is read outside the lock. Only this method dequeues, so a non-zero count
            // here still holds when the lock is taken.
            var tempFetchedQueueCount = m_sharedQueue.Count;

            if (tempFetchedQueueCount > 0)
            {
                IADChunk adChunk;
                lock (m_sharedQueue)
                {
                    adChunk = m_sharedQueue.Dequeue();
                }

                // The last-chunk flag is set only by ReadUsers, or by whatever sets it on chunks
                // read from cache, so this message marks the end of a domain's data.
                if (adChunk.IsLastChunk)
                {
                    var message = string.Format(Constants.AD_READING_LAST_CHUNK, adChunk.DomainName);
                    if (adChunk.FetchedFromCache)
                        message += Constants.CACHE_FILE_WILL_BE_DELETED;
                    m_statusMessagesHandler.Add(ADStatusMessageType.Information, message);
                    Log.WriteLine(LogLevel.Trace, Constants.R + Constants.ADReadManager, message);
                }

                // Freshly read chunks are also handed to the cache manager to be written out. The
                // caller gets what Copy returns, while the original goes to the cache queue.
                if (!adChunk.FetchedFromCache)
                {
                    m_cacheManager.AddChunkToCacheQueue(adChunk);
                    return adChunk.Copy();
                }

                return adChunk;
            }
            // Assumes completion first, then switches to Pending if any context is still
            // NotStarted or Ongoing, or if chunks arrived in the meantime.
            ReadStatus = GlobalReadStatus.Completed;
            foreach (IADContext adContext in m_adContextList)
            {
                // Skips a context only when it has finished and the queue is still empty. Any
                // unfinished context, or a non-empty queue, means Pending.
                if (adContext.ADReadStatus != ADReadStatus.NotStarted && adContext.ADReadStatus != ADReadStatus.Ongoing
                    && m_sharedQueue.Count <= 0)
                    continue;

                //There are still chunks to process
                ReadStatus = GlobalReadStatus.Pending;

                break;
            }
            return null;
        }

        public List<ADStatusMessage> GetStatusMessages()
        {
            return m_statusMessagesHandler.GetStatusMessages();
        }

        public void AddStatusMessage(ADStatusMessageType type, string message)
        {
            m_statusMessagesHandler.Add(type, message);
        }
        #endregion

        #region Private

        /// <summary>
        /// Thread entry point for one context. A NewlyCreated cache status means no cache can be
        /// used, so the directory is queried. Every other status goes to the cache path.
        /// </summary>
        private void RandomADChunkReading(IADContext context)
        {
            switch (context.CacheStatus)
            {
                case ADCacheStatus.NewlyCreated:
                    var m = string.Format(Constants.ADReadManager_TrustedDomain,
                        context.DomainName);
                    m_statusMessagesHandler.Add(ADStatusMessageType.Information, m);
                    Log.WriteLine(LogLevel.Trace, Constants.R + Constants.ADReadManager, m);
                    TryReadAD(context);
                    break;

                default:
                    TryReadCache(context);
                    break;
            }
        }

        /// <summary>
        /// Loads the context's chunks from its cache file through the cache manager, then reports
        /// completion so a waiting context can start.
        /// </summary>
        private void TryReadCache(IADContext context)
        {
            if (context.CacheStatus == ADCacheStatus.Available)
            {
                var message = string.Format(Constants.ADCacheManager_certifying_Cache_file_is_not_corupted,
                    context.DomainName);
                m_statusMessagesHandler.Add(ADStatusMessageType.Information, message);
            }

            m_cacheManager.ReadCacheFile(context);
            // If the cache read left the context NotStarted, it is not marked Completed. Its cache
            // is flagged NotAvailable, and it stays eligible for the completion handler to start
            // again.
            if (context.ADReadStatus != ADReadStatus.NotStarted)
                context.ADReadStatus = ADReadStatus.Completed;
            else
                context.SetCacheStatus(ADCacheStatus.NotAvailable);

            // Raised on this reader thread. The handler then starts the next waiting context from
            // this same thread.
            OnADReadingCompleted(new EventArgs());
        }


        /// <summary>
        /// Reads groups and then users for one domain under optional impersonation. Success or
        /// failure, it always ends by marking the context Completed and raising the completion
        /// event.
        /// </summary>
        private void TryReadAD(IADContext context)
        {
            try
            {
                using (var logOn = new UserImpersonation())
                {
                    DirectoryEntry filteredADObject;
                    // Impersonates only when both a user name and a password are set. Otherwise
                    // the query runs under the current process identity.
                    if (!(string.IsNullOrEmpty(context.UserName) || string.IsNullOrEmpty(context.Password)))
                    {
                        logOn.ImpersonateUser(context.DomainName, context.UserName, context.Password);
                    }
                    // Besides binding to the domain, this overwrites context.DomainName with the
                    // resolved name. That name is then used for caching and for the account names
                    // below.
                    filteredADObject = GetDomainContext(context);
                    // Registers the domain and starts caching before any chunk is enqueued, so the
                    // cache manager is ready when GetNextAvailableChunk forwards chunks to it.
                    m_cacheManager.AddDomainToCacheList(context);
                    m_cacheManager.StartCaching();

                    try
                    {
                        // Groups and users are each wrapped in their own try block, so a failed
                        // group search still lets users be read.
                        ReadGropus(filteredADObject, context.DomainName);
                    }
                    catch (System.Exception ex)
                    {
                        var errorMessage = String.Format(Constants.AD_Reading_For_Groups_Failed, context.DomainName, ex.Message);
                        m_statusMessagesHandler.Add(ADStatusMessageType.Error, errorMessage);
                        Log.WriteLine(LogLevel.Error, Constants.R + Constants.ADReadManager, errorMessage, ex);
                    }

                    try
                    {
                        ReadUsers(filteredADObject, context.DomainName);
                    }
                    catch (System.Exception ex)
                    {
                        var errorMessage = String.Format(Constants.AD_Reading_For_User_Failed, context.DomainName, ex.Message);
                        m_statusMessagesHandler.Add(ADStatusMessageType.Error, errorMessage);
                        Log.WriteLine(LogLevel.Error, Constants.R + Constants.ADReadManager, errorMessage, ex);
                    }


                }
            }
            catch (System.Exception ex)
            {

                // Reached when binding or impersonation fails. The cache write event is signalled
                // and the cache context disposed, which releases anything that was waiting on that
                // event.
                var errorMessage = String.Format(Constants.Failed_Connecting_To_Domain, context.DomainName, ex.Message);
                m_statusMessagesHandler.Add(ADStatusMessageType.Error, errorMessage);
                Log.WriteLine(LogLevel.Error, Constants.R + Constants.ADReadManager, errorMessage, ex);
                if (context.CacheContext.CacheWriteEvent != null)
                    context.CacheContext.CacheWriteEvent.Set();
                context.CacheContext.Dispose();
            }

            context.ADReadStatus = ADReadStatus.Completed;
            OnADReadingCompleted(new EventArgs());
        }

        /// <summary>
        /// Binds to the domain and resolves the name used from then on. The NetBIOS name from an
        /// LDAP lookup is preferred. Otherwise the cn is used upper-cased, and replaced by
        /// dnsHostName when that property can be read. For example, a failed lookup with cn "corp"
        /// yields "CORP", unless dnsHostName has a value.
        /// </summary>
        private DirectoryEntry GetDomainContext(IADContext context)
        {

            var domainNetbiosName = context.DomainName;

            var netBiosName = ADServices.GetNETBIOSDomainNameLDAP(domainNetbiosName);
            if (netBiosName != null)
                domainNetbiosName = netBiosName;

            // Binds by the NetBIOS name when the lookup succeeded, otherwise by the name as given
            // in the context.
            var de = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainNetbiosName)).GetDirectoryEntry();

            de.AuthenticationType = AuthenticationTypes.Secure;

            // When the NetBIOS lookup failed, this upper-cased value is the fallback. It is kept
            // unless the DNS host name below can be read.
            if (netBiosName == null)
                domainNetbiosName = de.Properties[Constants.LDAPCN].Value.ToString().ToUpper();

            if (netBiosName == null)
            {
                try
                {
                    if (de.Properties[Constants.DnsHostName] != null && de.Properties[Constants.DnsHostName].Value != null)
                        domainNetbiosName = de.Properties[Constants.DnsHostName].Value.ToString();
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Warn, Constants.R + Constants.ADReadManager, Constants.ADReadManager_FailedToReadDnsNameFromLdap, de.Path, ex);
                }
            }

            // Logged before the overwrite below, so the message shows the name as originally
            // requested.
            m_statusMessagesHandler.Add(ADStatusMessageType.Information, string.Format(Constants.AD_Read_Start, context.DomainName));

            context.DomainName = domainNetbiosName;
            return de;
        }

        /// <summary>
        /// Pages through all matching users and packs them into chunks of m_maxEntitiesChunkSize.
        /// The final chunk is marked IsLastChunk so consumers know the domain is done.
        /// </summary>
        private void ReadUsers(DirectoryEntry de, string domainName)
        {
            var sFilter = Constants.LDAP_USER_FILTER;
            // The alternative filter excludes disabled accounts when the request asks for that.
            if (m_request.DisregardDisabledUsers)
                sFilter = Constants.LDAP_USER_FILTER_DISREGARD_DISABLED;

            using (var mySearcher = new DirectorySearcher(de, sFilter, new[] { Constants.LDAPCN, Constants.LDAPEMAIL, Constants.LDAPMEMBEROF, Constants.LDAPDISTINGUISHEDNAME, Constants.LDAPOBJECTSID }, SearchScope.Subtree))
            {
                mySearcher.PageSize = m_maxConcurrentDomainReaderCount;
                using (var searchResults = mySearcher.FindAll())
                {
                    // The total count drives chunking. It is decremented per result, and reaching
                    // 0 identifies the last one.
                    var resultsFoundCount = SummarizeResults(searchResults, de.Name, false);
                    IADChunk chunk = new ADChunk(domainName, false, false);

                    foreach (SearchResult sResultSet in searchResults)
                    {
                        var aliasName = string.Empty;
                        var accountName = string.Empty;
                        // Decremented before the try block, so null or unparsable results still
                        // count down, and the last result is detected even when it is skipped.
                        resultsFoundCount--;
                        try
                        {
                            if (sResultSet == null)
                                continue;
                            aliasName = ADServices.GetDirectoryEntryProperty(sResultSet, Constants.LDAPCN);
                            accountName = ADServices.GetDirectoryEntryProperty(sResultSet, Constants.LDAPEMAIL);
                            var memberOf = ADServices.GetDirectoryEntryProperty(sResultSet, Constants.LDAPMEMBEROF);
                            var dn = ADServices.GetDirectoryEntryProperty(sResultSet, Constants.LDAPDISTINGUISHEDNAME);

                            var sid = sResultSet.Properties[Constants.LDAPOBJECTSID][0];

                            // A missing objectSid becomes an empty string instead of failing the
                            // entity.
                            string sidStr = sid == null ? "" : ADServices.ConvertSidToStringSid((byte[])sid);

                            var domainAccount = string.Format(Constants.DomainAccountFormat, domainName, accountName);
                            chunk.AddEntity(new ADEntity(sidStr, dn, domainAccount, aliasName, memberOf, false));

                            // Keeps filling until the chunk is full or this was the last result.
                            // For 12000 users with size 5000, chunks are enqueued after the 5000th
                            // and 10000th results, and the remaining 2000 are enqueued on the
                            // 12000th with IsLastChunk set.
                            if (chunk.GetEntities().Count != m_maxEntitiesChunkSize && resultsFoundCount != 0)
                                continue;

                            if (resultsFoundCount == 0)
                                chunk.IsLastChunk = true;

                            lock (m_sharedQueue)
                            {
                                m_sharedQueue.Enqueue(chunk);
                                chunk.Enqueued = true;
                            }

                            // The second argument is true when the remaining results fit in one
                            // chunk. In the example, 2000 remain after 10000, which is at most
                            // 5000, so it is true.
                            if (resultsFoundCount > 0)
                                chunk = new ADChunk(domainName, resultsFoundCount <= m_maxEntitiesChunkSize, false);
                        }
                        catch (System.Exception ex)
                        {
                            // A failure on one result is logged and the loop goes on with the
                            // next.
                            Log.WriteLine(LogLevel.Error, Constants.R + Constants.ADReadManager, Constants.ADReadManager_FailedToPerseAdResult, de.Name, aliasName, accountName, ex);
                        }
                    }

                    // Covers a last chunk that was never enqueued, for example when the final
                    // result failed to parse or there were no results. Even an empty chunk is
                    // enqueued, flagged last, so the domain always ends with a last chunk.
                    if (chunk.Enqueued)
                        return;

                    chunk.IsLastChunk = true;
                    lock (m_sharedQueue)
                    {
                        m_sharedQueue.Enqueue(chunk);
                    }
                }
            }
        }

        /// <summary>
        /// Works like ReadUsers, but keeps only security groups and never sets IsLastChunk. It runs
        /// before ReadUsers, so the domain's last chunk comes from the user pass.
        /// </summary>
        private void ReadGropus(DirectoryEntry de, string domainName)
        {
            using (var mySearcher = new DirectorySearcher(de, Constants.LDAP_GROUP_FILTER, new[] { Constants.LDAPCN, Constants.LDAPEMAIL, Constants.LDAPMEMBEROF, Constants.LDAPDISTINGUISHEDNAME, Constants.LDAPOBJECTSID, Constants.LDAP_GROUPTYPE }, SearchScope.Subtree))
            {
                mySearcher.PageSize = m_maxConcurrentDomainReaderCount;
                using (var searchResults = mySearcher.FindAll())
                {
                    var resultsFoundCount = SummarizeResults(searchResults, de.Name, true);
                    IADChunk chunk = new ADChunk(domainName, false, false);

                    foreach (SearchResult sResultSet in searchResults)
                    {
                        var aliasName = string.Empty;
                        var accountName = string.Empty;
                        var isGroup = string.Empty;
                        resultsFoundCount--;
                        try
                        {
                            if (sResultSet == null)
                                continue;
                            aliasName = ADServices.GetDirectoryEntryProperty(sResultSet, Constants.LDAPCN);
                            accountName = ADServices.GetDirectoryEntryProperty(sResultSet, Constants.LDAPEMAIL);
                            var memberOf = ADServices.GetDirectoryEntryProperty(sResultSet, Constants.LDAPMEMBEROF);
                            var dn = ADServices.GetDirectoryEntryProperty(sResultSet, Constants.LDAPDISTINGUISHEDNAME);
                            isGroup = ADServices.GetDirectoryEntryProperty(sResultSet, Constants.LDAP_GROUPTYPE);


                            Int64 groupType;

                            // A missing or non-numeric groupType skips the result with a warning.
                            // The countdown has already been decremented.
                            if (!Int64.TryParse(isGroup, out groupType))
                            {
                                Log.WriteLine(LogLevel.Warn, Constants.R + Constants.ADReadManager, Constants.ADReadManager_FailedToParseGroupType, de.Name, aliasName, accountName, isGroup);
                                continue;
                            }

                            // In Active Directory, bit 0x80000000 of groupType marks a security
                            // group. A global security group reads -2147483646, which as Int64
                            // still has that bit set and is kept; a distribution group reads 2 and
                            // is skipped.
                            if ((groupType & (0x80000000)) != 0x80000000)
                            {
                                continue;
                            }

                            var sid = sResultSet.Properties[Constants.LDAPOBJECTSID][0];

                            var sidStr = sid == null ? "" : ADServices.ConvertSidToStringSid((byte[])sid);

                            var domainAccount = string.Format(Constants.DomainAccountFormat, domainName, accountName);
                            chunk.AddEntity(new ADEntity(sidStr, dn, domainAccount, aliasName, memberOf, true));

                            if (chunk.GetEntities().Count != m_maxEntitiesChunkSize && resultsFoundCount != 0)
                                continue;

                            lock (m_sharedQueue)
                            {
                                m_sharedQueue.Enqueue(chunk);
                                chunk.Enqueued = true;
                            }

                            // No new chunk is made after the last result. The enqueued chunk then
                            // keeps Enqueued set, so the trailing enqueue below is skipped.
                            if (resultsFoundCount != 0)
                                chunk = new ADChunk(domainName, false, false);
                        }
                        catch (System.Exception ex)
                        {
                            Log.WriteLine(LogLevel.Warn, Constants.R + Constants.ADReadManager, Constants.ADReadManager_FailedToPerseAdGroupResult, de.Name, aliasName, accountName, isGroup, ex);
                        }
                    }

                    // Enqueues leftover groups when the last result was filtered out or failed. An
                    // empty chunk is also enqueued when nothing matched.
                    if (chunk.Enqueued)
                        return;

                    lock (m_sharedQueue)
                    {
                        m_sharedQueue.Enqueue(chunk);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of search results, retrying up to 5 times with a 1-second pause
        /// because reading Count can throw. Returns 0 if every attempt fails.
        /// </summary>
        private int SummarizeResults(SearchResultCollection searchResults, string domain, bool isGroup)
        {
            string objectTypeStr;
            bool searchResultsOk = false;
            int searchResultsCount = 0;
            var cycles = 5;
            while (cycles > 0 && !searchResultsOk)
            {
                try
                {
                    searchResultsCount = searchResults.Count;
                }
                catch
                {
                    cycles--;
                    Thread.Sleep(1000);
                    continue;
                }
                searchResultsOk = true;
            }
            // The summary message is logged and reported only when at least one result was found.
            if (searchResultsOk && searchResultsCount > 0)
            {
                objectTypeStr = Constants.USERS;

                if (isGroup)
                    objectTypeStr = Constants.GROUPS;

                var message = string.Format(Constants.AD_Log_SummarizeResults, searchResultsCount, objectTypeStr, domain);

                Log.WriteLine(LogLevel.Warn, Constants.R + Constants.ADReadManager, message);
                m_statusMessagesHandler.Add(ADStatusMessageType.Information, message);

            }

            return searchResultsCount;
        }

        /// <summary>
        /// Starts at most one NotStarted context per completed reader, so the number of concurrent
        /// readers stays at the limit set in StartReading. When nothing is waiting, it unsubscribes
        /// itself; StartReading re-subscribes it if needed.
        /// </summary>
        private void OnContextReadingCompleted(object sender, EventArgs e)
        {
            bool startedNewReader = false;
            lock (m_adContextList)
            {
                foreach (IADContext adContext in m_adContextList)
                {
                    if (adContext.ADReadStatus != ADReadStatus.NotStarted)
                        continue;

                    startedNewReader = true;
                    IADContext context = adContext;
                    context.ADReadStatus = ADReadStatus.Ongoing;
                    new Thread(() => { RandomADChunkReading(context); }).Start();
                    break;
                }

                if (!startedNewReader)
                    ADReadingCompleted -= OnContextReadingCompleted;
            }
        }

        #endregion

        #region TrustUtilties

        /// <summary>
        /// Breadth-first search over trust relationships starting from sourceDomain. Every domain
        /// that is dequeued is returned, keyed by its upper-case name. Only domains that need no
        /// password and have Success status are expanded further.
        /// </summary>
        public static Dictionary<string, TrustedDomain> GetTrustedDomains(string sourceDomain)
        {
            var foundDomians = new Dictionary<string, TrustedDomain>();
            var trustedDomainsToProcess = new Queue<TrustedDomain>();
            trustedDomainsToProcess.Enqueue(new TrustedDomain(sourceDomain.ToUpper(), Constants.CurrentDomain, TrustStatus.Success, false, CheckDomainADFile(sourceDomain)));
            while (trustedDomainsToProcess.Count > 0)
            {
                var currentTrustedDomainToProcess = trustedDomainsToProcess.Dequeue();

                // The same domain can be queued several times through different trusts. Only the
                // first occurrence is processed, which also keeps the Add below from hitting a
                // duplicate key.
                if (foundDomians.ContainsKey(currentTrustedDomainToProcess.Name))
                    continue;

                if (currentTrustedDomainToProcess.PasswordRequiredForAccess == false
                    && currentTrustedDomainToProcess.Status == TrustStatus.Success)
                {
                    var trustedDomainsList = GetTrustedDomain(currentTrustedDomainToProcess, foundDomians);
                    // Get trusted domains from the currentTrustedDomainToProcess
                    if (trustedDomainsList != null && trustedDomainsList.Count > 0)
                    {
                        //Insert them to the trustedDomainsToProcess queue
                        foreach (var trustedDomain in trustedDomainsList)
                        {
                            trustedDomainsToProcess.Enqueue(trustedDomain.Value);
                        }
                    }
                }
                else
                {
                    //Case of domain where one-sided trust was established and trustING domain has removed password via "Manage" panel
                    currentTrustedDomainToProcess.Message = String.Format(Constants.TrustNeedPasswordToAccessTrusted, currentTrustedDomainToProcess.Name);
                }
                foundDomians.Add(currentTrustedDomainToProcess.Name, currentTrustedDomainToProcess);
            }

            return foundDomians;

        }

        /// <summary>
        /// Collects outbound and bidirectional trusts of both the domain's forest and the domain
        /// itself into one dictionary. Returns null if the domain cannot be contacted. A failure in
        /// either lookup is logged and stored in fromDomain.Message, and the other lookup still
        /// runs.
        /// </summary>
        static Dictionary<string, TrustedDomain> GetTrustedDomain(TrustedDomain fromDomain, IDictionary<string, TrustedDomain> alreadyFoundDomain)
        {
            string errorStr;
            Domain fromCurrentDomain;
            try
            {
                fromCurrentDomain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, fromDomain.Name));
            }
            catch
            {
                return null;
            }

            var domainsFoundInTrust = new Dictionary<string, TrustedDomain>();
            try
            {
                var fromCurrentDomainTrustRelationships = fromCurrentDomain.Forest.GetAllTrustRelationships();

                if (fromCurrentDomainTrustRelationships.Count > 0)
                    InsertTrustedDomainsToList(fromCurrentDomainTrustRelationships, domainsFoundInTrust, alreadyFoundDomain, fromCurrentDomain);
            }
            catch (System.Exception ex)
            {
                fromDomain.Message = errorStr = string.Format(Constants.SerializeAd_GettingTrustRelationshipFromForestDomainFailed, fromDomain.Name);
                Log.WriteLine(LogLevel.Error, Constants.R + Constants.ADReadManager, errorStr, ex);
            }

            try
            {
                // Domain-level trusts are added after forest trusts, so a target found in both
                // keeps the entry written last.
                var currentFromCurrentDomainTrustRelationships = fromCurrentDomain.GetAllTrustRelationships();
                if (currentFromCurrentDomainTrustRelationships.Count > 0)
                    InsertTrustedDomainsToList(currentFromCurrentDomainTrustRelationships, domainsFoundInTrust, alreadyFoundDomain, fromCurrentDomain);
            }
            catch (System.Exception ex)
            {
                fromDomain.Message = errorStr = string.Format(Constants.SerializeAd_GettingRelationshipFromCurrentDomainFailed, fromDomain.Name);
                Log.WriteLine(LogLevel.Error, Constants.R + Constants.ADReadManager, errorStr, ex);
            }

            return domainsFoundInTrust;
        }

        /// <summary>
        /// Only outbound and bidirectional trusts are considered. A target with a resolver cache
        /// file counts as Success without verification; otherwise the outbound trust is verified.
        /// </summary>
        private static void InsertTrustedDomainsToList(IEnumerable trustRelationshipInformationCollection,
            IDictionary<string, TrustedDomain> currentFoundDomains, IDictionary<string, TrustedDomain> alreadyFoundDomain, Domain fromCurrentDomain)
        {
            string targetDomainName;
            TrustedDomain targetDomain;
            foreach (TrustRelationshipInformation currentRelationShip in trustRelationshipInformationCollection)
            {
                if (currentRelationShip.TrustDirection == TrustDirection.Outbound ||
                    currentRelationShip.TrustDirection == TrustDirection.Bidirectional)
                {
                    targetDomainName = currentRelationShip.TargetName.ToUpper();

                    bool isTrustStatusProperlyConfiruged = CheckDomainADFile(targetDomainName);

                    var trustStatus = TrustStatus.Success;
                    if (!isTrustStatusProperlyConfiruged)
                        trustStatus = VerifyOutboundTrust(fromCurrentDomain, targetDomainName);

                    // For an already processed domain, a verified bidirectional trust clears its
                    // password requirement; nothing new is added. Domains that are only queued are
                    // not in alreadyFoundDomain, so they can be found again here.
                    if (alreadyFoundDomain.ContainsKey(targetDomainName))
                    {
                        if (currentRelationShip.TrustDirection == TrustDirection.Bidirectional
                            && alreadyFoundDomain[targetDomainName].PasswordRequiredForAccess && trustStatus == TrustStatus.Success)
                        {
                            alreadyFoundDomain[targetDomainName].Status = TrustStatus.Success;
                            alreadyFoundDomain[targetDomainName].PasswordRequiredForAccess = false;
                        }

                        continue;
                    }

                    // Targets whose trust could not be verified are dropped rather than returned
                    // with a failed status.
                    if (trustStatus != TrustStatus.Success)
                        continue;

                    // A trust that is only outbound is recorded as needing a password, and
                    // GetTrustedDomains will then not expand it.
                    targetDomain = new TrustedDomain(targetDomainName.ToUpper(), currentRelationShip.TrustType.ToString(), trustStatus,
                        currentRelationShip.TrustDirection == TrustDirection.Outbound, isTrustStatusProperlyConfiruged);
                    currentFoundDomains[targetDomainName] = targetDomain;
                }
            }
        }
        /// <summary>
        /// True when a resolver cache file exists under the cache path for the given name, or for
        /// its NetBIOS name when that can be looked up.
        /// </summary>
        static bool CheckDomainADFile(string name)
        {
            var result = File.Exists(Path.Combine(Utils.GetADCachePath(), Constants.ResolverCacheFilePath + name));

            if (result)
                return true;

            var netBiosName = ADServices.GetNETBIOSDomainNameLDAP(name);
            if (netBiosName == null)
                return false;

            return File.Exists(Path.Combine(Utils.GetADCachePath(), Constants.ResolverCacheFilePath + netBiosName));
        }

        /// <summary>
        /// Any exception from verification is reported as Failed, with no further detail.
        /// </summary>
        private static TrustStatus VerifyOutboundTrust(Domain source, string target)
        {
            try
            {
                source.VerifyOutboundTrustRelationship(target);
                return TrustStatus.Success;
            }
            catch
            {
                return TrustStatus.Failed;
            }
        }

        #endregion

        #region internal functions

        /// <summary>
        /// Copies the fields of the native domain controller info structure into a managed
        /// DomainControllerInfo object.
        /// </summary>
        internal static DomainControllerInfo GetDomainControllerInfo(string dc)
        {
            DOMAIN_CONTROLLER_INFO dcInfo = ADServices.GetDomainControllerInfoOfComputer(dc);
            return new DomainControllerInfo
            {
                ClientSiteName = dcInfo.ClientSiteName,
                DcSiteName = dcInfo.DcSiteName,
                DnsForestName = dcInfo.DnsForestName,
                DomainControllerAddress = dcInfo.DomainControllerAddress,
                DomainControllerName = dcInfo.DomainControllerName,
                DomainName = dcInfo.DomainName,
                DomainGuid = dcInfo.DomainGuid
            };
        }
        #endregion
        #region Events
        private void OnADReadingCompleted(EventArgs e)
        {
            // Copied to a local first, so an unsubscribe on another thread between the null check
            // and the call cannot cause a null invocation.
            ADReadingCompletedEventHandler handler = ADReadingCompleted;
            if (handler != null) handler(this, e);
        }
        #endregion
    }
}

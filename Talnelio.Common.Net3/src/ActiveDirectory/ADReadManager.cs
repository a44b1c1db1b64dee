/*
 * Reads user and security-group entries from Active Directory for a list of trusted domains and
 * hands them out in chunks through one shared queue. Each domain's entries come either from its
 * cache file or from a live LDAP search. StartReading creates a context per domain, runs a worker
 * thread for up to a configured number of them at once, and leaves the others NotStarted. Each
 * worker raises a private completion event when it finishes, and its handler starts the next
 * waiting context. Workers fill `_readEntitiesQueue` under a lock on the queue, while the caller
 * polls GetNextAvailableChunk, which also works out ReadStatus. Static members walk the trust
 * graph breadth-first from a source domain and copy domain controller details, optionally under
 * impersonation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Talnelio.Common.SPS2007Handler;
using System.DirectoryServices;

namespace Talnelio.Common.ActiveDirectory
{
    /// <summary>
    /// One instance is used at once by the thread calling StartReading, the worker threads and the
    /// polling caller. The state they share is the context list and the chunk queue, and each is
    /// locked on itself.
    /// </summary>
    public class ADReadManager : IADReadManager
    {
        private const string ClassName = "ADReadManager";

        /// <summary>
        /// Set to Completed or Pending by GetNextAvailableChunk when the queue is found empty, and
        /// to Completed by Reset.
        /// </summary>
        private GlobalReadStatus _readStatus;

        public GlobalReadStatus ReadStatus
        {
            get { return _readStatus; }
            private set { _readStatus = value; }
        }

        /// <summary>
        /// Subscribed once in the constructor. The handler unsubscribes itself when no context is
        /// waiting, and StartReading subscribes it again whenever it defers a context.
        /// </summary>
        private event ADReadingCompletedEventHandler ADReadingCompleted;

        /// <summary>
        /// Holds every context accepted by StartReading. Duplicates are found with List.Contains,
        /// so that check relies on how contexts compare for equality.
        /// </summary>
        private readonly List<IADContext> _contextsList = new List<IADContext>(1);
        /// <summary>
        /// Filled by the worker threads and emptied by GetNextAvailableChunk. The cache manager
        /// receives this same queue in the constructor. Every Enqueue, Dequeue and Clear in this
        /// class holds a lock on the queue object.
        /// </summary>
        private readonly Queue<IADChunk> _readEntitiesQueue = new Queue<IADChunk>(1);
        private readonly IADCacheManager _cacheManager;
        /// <summary>
        /// Maximum number of entities per chunk. This is not the LDAP page size, which is
        /// `_pageSize`.
        /// </summary>
        private readonly int _queryPageSize = 5000;
        /// <summary>
        /// LDAP paging size given to DirectorySearcher.PageSize. The constructor caps it at 1000.
        /// </summary>
        private readonly int _pageSize = 1000;
        private readonly IADStatusMessagesHandler _statusMessagesHandler;
        private readonly GetADEntitiesRequest _getADEntitiesRequest;

        public ADReadManager(GetADEntitiesRequest request)
        {
            _statusMessagesHandler = new ADStatusMessagesHandler();

            ADReadingCompleted += HandleADReadingCompleted;

            var chunkSize = Options.OptionADEntitiesChunkSize.ToString();
            if (!string.IsNullOrEmpty(chunkSize))
            {
                // TryParse writes 0 into the field when it fails, so the default has to be put
                // back explicitly.
                if (!Int32.TryParse(chunkSize, out _queryPageSize))
                {
                    _queryPageSize = 5000;
                }
            }

            var pageSize = Options.OptionADQueryPageSize.ToString();

            if (!string.IsNullOrEmpty(pageSize))
            {
                // Values above 1000 are clamped. For example, "2500" becomes 1000 and unparsable
                // text also becomes 1000, while "800" is kept.
                if (!Int32.TryParse(pageSize, out _pageSize) || _pageSize > 1000)
                {
                    _pageSize = 1000;
                }
            }
            // The cache manager shares the chunk queue and the status message handler with this
            // class, so both report into the same places.
            _cacheManager = new ADCacheManager(_readEntitiesQueue, _statusMessagesHandler);
            _getADEntitiesRequest = request;
        }

        /// <summary>
        /// Example with maxThreads 2 and domains A, B and C: A starts because no other context is
        /// Ongoing, and B starts with one other Ongoing. C is left NotStarted, because 2 is not
        /// below 2, until A or B raises the completion event.
        /// </summary>
        public void StartReading()
        {
            int threadsCount = 0;
            // The default of 2 is also used when the option text does not parse.
            int maxThreads = 2;

            var maxThreadsStr = Options.OptionMaximumADReadingThreads.ToString();

            if (!string.IsNullOrEmpty(maxThreadsStr))
            {
                if (!Int32.TryParse(maxThreadsStr, out maxThreads))
                    maxThreads = 2;
            }

            foreach (TrustedDomainInfo domain in _getADEntitiesRequest.DomainsToRead)
            {
                // For every trusted domain create a context and start a reading thread

                // Create context for ADReader and Impersonator
                IADContext context = new ADContext(domain, _getADEntitiesRequest.CacheExpiryTime, _statusMessagesHandler);


                // A domain that yields a context equal to one already listed gets a warning
                // message and no second reader.
                if (_contextsList != null && _contextsList.Contains(context))
                {
                    var domainNotList = string.Format(LocalizedMessage.GetLocalizedMessage(3126), context.DomainName);
                    _statusMessagesHandler.Add(ADStatusMessageType.Warning, domainNotList);

                    continue;
                }

                lock (_contextsList)
                {
                    _contextsList.Add(context);

                    // The context just added is excluded, so only the other running readers count
                    // against the limit.
                    if (_contextsList.Count(c => c != context && c.ADReadStatus == ADReadStatus.Ongoing) < maxThreads)
                    {
                        context.ADReadStatus = ADReadStatus.Ongoing;

                        // `context` is declared inside the loop, so each lambda captures its own
                        // context rather than the last one.
                        new Thread(() => FetchFromCacheOrAD(context)).Start();
                    }
                    else
                    {
                        context.ADReadStatus = ADReadStatus.NotStarted;
                        // Removing before adding keeps exactly one subscription. This also re-arms
                        // the handler if it unsubscribed itself in an earlier run.
                        ADReadingCompleted -= HandleADReadingCompleted;
                        ADReadingCompleted += HandleADReadingCompleted;
                    }
                }
            }
        }

        /// <summary>
        /// The loop body returns on its first pass, so each call takes at most one chunk, and
        /// `count` only decides whether the queue had anything. With an empty queue, the method
        /// returns null after recomputing ReadStatus.
        /// </summary>
        public IADChunk GetNextAvailableChunk()
        {
            // Count is a thread safe action !
            int count = _readEntitiesQueue.Count;

            for (var i = 0; i < count; ++i)
            {
                IADChunk availableChunk;

                // Dequeue is not thread safe action !
                lock (_readEntitiesQueue)
                {
                    availableChunk = _readEntitiesQueue.Dequeue();
                }

                // The last chunk of a domain produces an info message. A suffix is added when that
                // chunk came from the cache file.
                if (availableChunk.IsLastChunk)
                {
                    string message = String.Format(LocalizedMessage.GetLocalizedMessage(3169), availableChunk.DomainName);
                    if (availableChunk.FetchedFromCache)
                    {
                        message += LocalizedMessage.GetLocalizedMessage(3144);
                    }

                    _statusMessagesHandler.Add(ADStatusMessageType.Info, message);
                    Log.WriteLine(LogLevel.Debug, LocalizedMessage.GetLocalizedMessage(3263), message);
                }

                // A chunk read live goes to the cache manager's queue, and the caller receives the
                // result of Copy() instead of that same instance. A chunk that came from cache is
                // returned as is.
                if (!availableChunk.FetchedFromCache)
                {
                    _cacheManager.AddChunkToCacheQueue(availableChunk);
                    return availableChunk.Copy();
                }

                return availableChunk;
            }

            // Completed holds only when no context is NotStarted or Ongoing and no chunk has
            // arrived since the queue was found empty. Otherwise the status is Pending and the
            // caller should poll again.
            ReadStatus = GlobalReadStatus.Completed;

            foreach (IADContext item in _contextsList)
            {
                if (item.ADReadStatus == ADReadStatus.NotStarted || item.ADReadStatus == ADReadStatus.Ongoing || _readEntitiesQueue.Count > 0)
                {
                    ReadStatus = GlobalReadStatus.Pending;
                    break;
                }
            }

            return null;
        }

        public List<ADStatusMessage> GetStatusMessages()
        {
            return _statusMessagesHandler.GetStatusMessages();
        }

        /// <summary>
        /// Forgets the domains read so far and the chunks not yet pulled, so StartReading begins anew.
        /// </summary>
        public void Reset()
        {
            lock (_contextsList)
            {
                _contextsList.Clear();
            }
            lock (_readEntitiesQueue)
            {
                _readEntitiesQueue.Clear();
            }
            // Reading ReadStatus now gives Completed until the next GetNextAvailableChunk call
            // recomputes it.
            ReadStatus = GlobalReadStatus.Completed;
        }

        public void AddStatusMessage(ADStatusMessageType type, string message)
        {
            _statusMessagesHandler.Add(type, message);
        }

        #region Private Methods

        /// <summary>
        /// Runs on a worker thread. A domain with no cache is read live, and every other cache
        /// status goes through ReadFromCacheFile.
        /// </summary>
        private void FetchFromCacheOrAD(IADContext context)
        {
            ADCacheStatus cacheStatus = context.CacheStatus;

            // The domain is not cached, read it from AD
            if (cacheStatus == ADCacheStatus.NotCached)
            {
                var domainCachedMessage = string.Format(LocalizedMessage.GetLocalizedMessage(3241), context.DomainName);
                _statusMessagesHandler.Add(ADStatusMessageType.Info, domainCachedMessage);
                Log.WriteLine(LogLevel.Debug, LocalizedMessage.GetLocalizedMessage(3263), domainCachedMessage);
                StartADReader(context);
                return;
            }

            // When the cache read leaves the context NotStarted, HandleADReadingCompleted can pick
            // that context up again and run this method for it once more.
            ReadFromCacheFile(context);
        }

        /// <summary>
        /// After the cache read, a status still NotStarted marks the cache as unusable: the cache
        /// status is set again with an expiry of 0, which drops it, and the context is not marked Completed. The completion event is
        /// raised in both cases, so the next waiting domain can start.
        /// </summary>
        private void ReadFromCacheFile(IADContext context)
        {
            // Only the Cached status produces this message. Other statuses still attempt the file
            // read below.
            if (context.CacheStatus == ADCacheStatus.Cached)
            {
                var validCacheMsg = string.Format(LocalizedMessage.GetLocalizedMessage(3307), context.DomainName);
                _statusMessagesHandler.Add(ADStatusMessageType.Info, validCacheMsg);
            }

            // Try read cache data from file
            _cacheManager.ReadCacheFile(context);

            // Check if the Data still valid
            if (context.ADReadStatus != ADReadStatus.NotStarted)
            {
                // The status after ReadCacheFile is the only sign here of whether the cached data
                // was usable.
                context.ADReadStatus = ADReadStatus.Completed;
            }
            else
            {
                context.SetCacheStatus(0);
            }

            OnADReadingCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// Groups are read before users, and each has its own try, so a failure in one is reported
        /// and the other still runs. Whatever happens, the context ends Completed and the
        /// completion event fires, which lets the next waiting domain start.
        /// </summary>
        private void StartADReader(IADContext context)
        {
            try
            {
                // Impersonate as ADREADER
                using (var impersonateUser = new UserImpersonation())
                {
                    // Impersonation happens only when both a user name and a password are set.
                    // Otherwise the read runs under the current identity.
                    if ((!string.IsNullOrEmpty(context.UserName)) && (!string.IsNullOrEmpty(context.Password)))
                    {
                        impersonateUser.ImpersonateUser(context.DomainName, context.UserName, context.Password);
                    }

                    // This call may replace context.DomainName with the resolved name. It
                    // therefore runs before the context is added to the cache list and before the
                    // name is passed to the group and user readers.
                    var directoryEntry = GetDirectoryEntry(context);

                    // Add domain to cache management 
                    _cacheManager.AddDomainToCacheList(context);

                    _cacheManager.StartCaching();
                    try
                    {
                        // Try get the groups  
                        GetGroupProperties(directoryEntry, context.DomainName);
                    }
                    catch (Exception ex)
                    {
                        var fullMsg = string.Format(LocalizedMessage.GetLocalizedMessage(2875), context.DomainName, ex.Message);
                        _statusMessagesHandler.Add(ADStatusMessageType.Error, fullMsg);

                        Log.WriteLine(LogLevel.Low, LocalizedMessage.GetLocalizedMessage(3263), fullMsg, ex);
                    }


                    // Runs even if the group read above threw.
                    try
                    {
                        // Try get the users  
                        GetUserProperties(directoryEntry, context.DomainName);
                    }
                    catch (Exception ex)
                    {
                        var fullMsg = string.Format(LocalizedMessage.GetLocalizedMessage(2831), context.DomainName, ex.Message);
                        _statusMessagesHandler.Add(ADStatusMessageType.Error, fullMsg);

                        Log.WriteLine(LogLevel.Low, LocalizedMessage.GetLocalizedMessage(3263), fullMsg, ex);
                    }


                }
            }
            catch (Exception ex)
            {
                var fullMsg = string.Format(LocalizedMessage.GetLocalizedMessage(2908), context.DomainName, ex.Message);

                _statusMessagesHandler.Add(ADStatusMessageType.Error, fullMsg);

                Log.WriteLine(LogLevel.Low, LocalizedMessage.GetLocalizedMessage(3263), fullMsg, ex);

                // Reached when impersonation, domain lookup or cache setup fails. Setting the
                // write event releases anything waiting on it, before the cache context is
                // disposed.
                if (context.CacheContext.CacheWriteEvent != null)
                    context.CacheContext.CacheWriteEvent.Set();

                context.CacheContext.Dispose();
            }

            // Also reached after the catch above, so a failed domain still counts as finished and
            // never blocks the waiting domains.
            context.ADReadStatus = ADReadStatus.Completed;
            OnADReadingCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// Resolves the domain's NETBIOS name, binds to the domain with secure authentication and
        /// returns its root entry. As a side effect, the context's domain name is replaced by the
        /// resolved name.
        /// </summary>
        private DirectoryEntry GetDirectoryEntry(IADContext context)
        {
            string domainName = context.DomainName;

            // A null result means the lookup failed. In that case the original name is used to
            // locate the domain, and the name is then taken from the entry's properties.
            string netbiosDomain = ADServices.GetNETBIOSDomainNameLDAP(domainName);

            if (netbiosDomain != null)
            {
                domainName = netbiosDomain;
            }

            // The Domain is located with the NETBIOS name when one was found, and with the
            // context's name otherwise.
            var domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(
                  new System.DirectoryServices.ActiveDirectory.DirectoryContext(
                      System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain,
                      domainName));


            var directoryEntry = domain.GetDirectoryEntry();

            directoryEntry.AuthenticationType = AuthenticationTypes.Secure;

            // When the NETBIOS lookup failed, this value is used, unless the property read below
            // succeeds.
            if (netbiosDomain == null)
                domainName = directoryEntry.Properties[LocalizedMessage.GetLocalizedMessage(1781)].Value.ToString().ToUpper();

            // In this branch the uppercased value set just above stays in effect unless the
            // property below exists and has a value. A failure while reading that property is only
            // logged.
            if (netbiosDomain == null)
            {
                // Unable to resolve NETBIOS domain name using LDAP
                // We then take the name from the domain entry itself
                try
                {
                    if (directoryEntry.Properties[LocalizedMessage.GetLocalizedMessage(2967)] != null && directoryEntry.Properties[LocalizedMessage.GetLocalizedMessage(2967)].Value != null)
                    {
                        domainName = directoryEntry.Properties[LocalizedMessage.GetLocalizedMessage(2967)].Value.ToString();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Normal, LocalizedMessage.GetLocalizedMessage(3263), LocalizedMessage.GetLocalizedMessage(2974), directoryEntry.Path, ex);
                }
            }
            // The message uses the name the context had before it is replaced on the next line.
            _statusMessagesHandler.Add(ADStatusMessageType.Info, string.Format(LocalizedMessage.GetLocalizedMessage(3046), context.DomainName));
            // The replaced name is the one later passed into chunks and login names for this
            // domain.
            context.DomainName = domainName;

            return directoryEntry;
        }

        /// <summary>
        /// Pages through the user search and packs the results into chunks of `_queryPageSize`
        /// entities, each enqueued as soon as it is full. The final chunk of the pass is flagged
        /// IsLastChunk, which GetNextAvailableChunk reports as the end of the domain.
        /// </summary>
        private void GetUserProperties(DirectoryEntry de, string domainName)
        {
            DirectorySearcher directorySearcher = null;
            IADChunk chunk = null;

            SearchResultCollection searchResults = null;
            var ldapQuery = LocalizedMessage.GetLocalizedMessage(2663);
            // Chooses between two queries, depending on whether disabled users are to be left out.
            if (_getADEntitiesRequest.DisregardDisabledUsers)
            {
                ldapQuery = LocalizedMessage.GetLocalizedMessage(3019);
            }

            // Create the search object
            directorySearcher = new DirectorySearcher(de, ldapQuery,
                new[]
                {
                    LocalizedMessage.GetLocalizedMessage(1781), LocalizedMessage.GetLocalizedMessage(2738), LocalizedMessage.GetLocalizedMessage(2723),
                    LocalizedMessage.GetLocalizedMessage(2735), LocalizedMessage.GetLocalizedMessage(2706)
                },
                SearchScope.Subtree);

            try
            {

                // Optimize the LDAP query
                directorySearcher.PageSize = _pageSize;

                searchResults = directorySearcher.FindAll();

                // Used as a countdown of the results still to come. If the count cannot be read it
                // is 0, and the countdown goes negative and never hits 0, so only full chunks are
                // enqueued in the loop and the remainder is enqueued after it.
                int count = GetSearchResultsCount(searchResults, de.Name, false);

                {
                    chunk = new ADChunk(domainName, false, false);

                    foreach (SearchResult searchResult in searchResults)
                    {
                        string adsPath = string.Empty;
                        string samAccountName = string.Empty;
                        // Decremented for every result, including those skipped or failing, so it
                        // reaches 0 on the last result whether or not that result was added.
                        count--;

                        try
                        {
                            var directorySearchResult = searchResult;

                            if (directorySearchResult == null) continue;

                            adsPath = ADServices.GetDirectoryEntryProperty(directorySearchResult, LocalizedMessage.GetLocalizedMessage(1781));
                            samAccountName = ADServices.GetDirectoryEntryProperty(directorySearchResult, LocalizedMessage.GetLocalizedMessage(2738));
                            string email = ADServices.GetDirectoryEntryProperty(directorySearchResult, LocalizedMessage.GetLocalizedMessage(2723));
                            string objectGuid = ADServices.GetDirectoryEntryProperty(directorySearchResult, LocalizedMessage.GetLocalizedMessage(2735));

                            // Any exception while reading a result is caught below, logged with
                            // its path and account name, and that result is left out.
                            object accountBSid = directorySearchResult.Properties[LocalizedMessage.GetLocalizedMessage(2706)][0];

                            string accountName = accountBSid == null ? "" : ADServices.ConvertSidToStringSid((byte[])accountBSid);

                            string loginName = string.Format(LocalizedMessage.GetLocalizedMessage(2712), domainName, samAccountName);

                            chunk.AddEntity(new ADEntity(accountName, objectGuid, loginName, adsPath, email, false));

                            // Enqueue the chunk when it is full or when the last result was read
                            if (chunk.GetEntities().Count == _queryPageSize || count == 0)
                            {
                                // Example with 12000 results and chunks of 5000: chunks are
                                // enqueued at 5000 entities (count 7000), again at 5000 (count
                                // 2000), and a third with 2000 entities when count reaches 0,
                                // flagged last.
                                if (count == 0)
                                {
                                    chunk.IsLastChunk = true;
                                }

                                lock (_readEntitiesQueue)
                                {
                                    _readEntitiesQueue.Enqueue(chunk);
                                    chunk.Enqueued = true;
                                }
                                if (count > 0)
                                {
                                    // The second constructor argument is true once no more than
                                    // one chunk's worth of results remains.
                                    chunk = new ADChunk(domainName, count <= _queryPageSize, false);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteLine(LogLevel.Low, LocalizedMessage.GetLocalizedMessage(3263), LocalizedMessage.GetLocalizedMessage(2688), de.Name, adsPath, samAccountName, e);
                        }
                    }

                    // add the  remaining chunk if is not enqueued
                    if (!chunk.Enqueued)
                    {
                        // Covers a last result that failed or was skipped, an unreadable count,
                        // and an empty search. In the empty case, a chunk with no entities is
                        // still enqueued and flagged last.
                        chunk.IsLastChunk = true;

                        lock (_readEntitiesQueue)
                        {
                            _readEntitiesQueue.Enqueue(chunk);
                        }
                    }
                }
            }
            finally
            {
                // Null-conditional, because FindAll or setting the page size may throw before
                // these are assigned.
                searchResults?.Dispose();
                directorySearcher?.Dispose();
            }
        }

        /// <summary>
        /// Same chunking as GetUserProperties, but only security-enabled groups are added, and
        /// their entities are created with the group flag set. This method never sets IsLastChunk
        /// on its chunks.
        /// </summary>
        private void GetGroupProperties(DirectoryEntry de, string domainName)
        {
            var ldapQuery = LocalizedMessage.GetLocalizedMessage(2757);

            DirectorySearcher deSearch = new DirectorySearcher(de, ldapQuery,
                           new[]
                           {
                               LocalizedMessage.GetLocalizedMessage(1781), LocalizedMessage.GetLocalizedMessage(2738), LocalizedMessage.GetLocalizedMessage(2723),
                               LocalizedMessage.GetLocalizedMessage(2735), LocalizedMessage.GetLocalizedMessage(2706), LocalizedMessage.GetLocalizedMessage(2361)
                           },
                           SearchScope.Subtree);


            try
            {
                // Optimize the LDAP query
                deSearch.PageSize = _pageSize;

                SearchResultCollection searchResults = deSearch.FindAll();


                // A nested try, so the results are disposed even when counting or reading fails.
                try
                {

                    int count = GetSearchResultsCount(searchResults, de.Name, true);

                    IADChunk chunk = new ADChunk(domainName, false, false);

                    foreach (SearchResult searchResult in searchResults)
                    {
                        string adsPath = string.Empty;
                        string samAccountName = string.Empty;
                        string groupType = string.Empty;
                        count--;

                        try
                        {
                            var directorySearchResult = searchResult;

                            if (directorySearchResult == null) continue;

                            adsPath = ADServices.GetDirectoryEntryProperty(directorySearchResult, LocalizedMessage.GetLocalizedMessage(1781));
                            samAccountName = ADServices.GetDirectoryEntryProperty(directorySearchResult, LocalizedMessage.GetLocalizedMessage(2738));
                            string email = ADServices.GetDirectoryEntryProperty(directorySearchResult, LocalizedMessage.GetLocalizedMessage(2723));
                            string objectGuid = ADServices.GetDirectoryEntryProperty(directorySearchResult, LocalizedMessage.GetLocalizedMessage(2735));

                            groupType = ADServices.GetDirectoryEntryProperty(directorySearchResult, LocalizedMessage.GetLocalizedMessage(2361));

                            // A group type that is not numeric is logged and skipped. Otherwise
                            // the bit test keeps security groups: "-2147483646" parses to a long
                            // whose bit 0x80000000 is set, so it is kept, while "2" gives 0 and is
                            // skipped.
                            long lGroupType;
                            if (!Int64.TryParse(groupType, out lGroupType))
                            {
                                Log.WriteLine(LogLevel.Normal, LocalizedMessage.GetLocalizedMessage(3263), LocalizedMessage.GetLocalizedMessage(2343), de.Name, adsPath, samAccountName, groupType);
                                continue;
                            }
                            // Check if it is security enabled group
                            if ((lGroupType & 0x80000000L) == 0x80000000L)
                            {

                                // get the SID
                                object accountBSid = directorySearchResult.Properties[LocalizedMessage.GetLocalizedMessage(2706)][0];

                                string accountName = accountBSid == null ? "" : ADServices.ConvertSidToStringSid((byte[])accountBSid);

                                string loginName = string.Format(LocalizedMessage.GetLocalizedMessage(2712), domainName, samAccountName);

                                chunk.AddEntity(new ADEntity(accountName, objectGuid, loginName, adsPath, email, true));

                                // The count can reach 0 on a skipped group, in which case the
                                // partly filled chunk is enqueued after the loop instead.
                                if (chunk.GetEntities().Count == _queryPageSize || count == 0)
                                {
                                    lock (_readEntitiesQueue)
                                    {
                                        _readEntitiesQueue.Enqueue(chunk);
                                        chunk.Enqueued = true;
                                    }
                                    if (count > 0)
                                        chunk = new ADChunk(domainName, false, false);
                                }

                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteLine(LogLevel.Normal, LocalizedMessage.GetLocalizedMessage(3263), LocalizedMessage.GetLocalizedMessage(2388), de.Name, adsPath, samAccountName, groupType, e);
                        }
                    }

                    // add the  remaining chunk if is not enqueued
                    if (!chunk.Enqueued)
                    {
                        // Enqueued even when empty. Unlike the user pass, this chunk is not
                        // flagged last.
                        lock (_readEntitiesQueue)
                        {
                            _readEntitiesQueue.Enqueue(chunk);
                        }
                    }
                }
                finally
                {
                    searchResults.Dispose();
                }
            }
            finally
            {
                deSearch.Dispose();
            }
        }
        /// <summary>
        /// Reads the result count and tries up to five times, sleeping one second after each
        /// failure. If every attempt fails it returns 0 after about five seconds. A positive count
        /// is logged and reported as an info message.
        /// </summary>
        private int GetSearchResultsCount(SearchResultCollection results, string domain, bool isGroup)
        {
            bool exceptionsThrown;
            int count = 0;
            int retryCount = 5;

            // A success leaves the loop through the break. A failure goes back to the condition
            // and retries while attempts remain.
            do
            {
                exceptionsThrown = false;
                try
                {
                    count = results.Count;
                }
                catch
                {
                    retryCount--;
                    Thread.Sleep(1000);
                    exceptionsThrown = true;
                    continue;
                }

                break;

            } while (retryCount > 0 && exceptionsThrown);

            // Both returns give the same value. The message is only produced for a positive count
            // read without an exception.
            if ((!exceptionsThrown) && (count > 0))
            {
                var objectTypeStr = isGroup ? LocalizedMessage.GetLocalizedMessage(2544) : LocalizedMessage.GetLocalizedMessage(2446);
                string limitInfofullMsg = string.Format(LocalizedMessage.GetLocalizedMessage(2553),
                                                                        count,
                                                                        objectTypeStr,
                                                                        domain);


                Log.WriteLine(LogLevel.Normal, LocalizedMessage.GetLocalizedMessage(3263), limitInfofullMsg);
                _statusMessagesHandler.Add(ADStatusMessageType.Info, limitInfofullMsg);
                return count;
            }

            return count;
        }

        /// <summary>
        /// Runs on the worker thread that raised the event. It starts at most one waiting context
        /// per completion, so the number of running readers stays as StartReading set it.
        /// </summary>
        private void HandleADReadingCompleted(object sender, EventArgs e)
        {
            bool readerStarted = false;

            lock (_contextsList)
            {
                foreach (IADContext context in _contextsList)
                {
                    // Takes the first NotStarted context in list order. The status is set to
                    // Ongoing under the lock before the thread starts, so a second completion
                    // cannot pick the same context.
                    if (context.ADReadStatus == ADReadStatus.NotStarted)
                    {
                        readerStarted = true;
                        context.ADReadStatus = ADReadStatus.Ongoing;

                        new Thread(() => FetchFromCacheOrAD(context)).Start();
                        break;
                    }
                }

                // No domain is waiting to be read anymore
                if (!readerStarted)
                {
                    // With no context waiting, later completions invoke nothing until StartReading
                    // subscribes the handler again.
                    ADReadingCompleted -= HandleADReadingCompleted;
                }
            }
        }

        #endregion

        /// <summary>
        /// Copying to a local means an unsubscribe on another thread cannot clear the delegate
        /// between the null check and the call.
        /// </summary>
        private void OnADReadingCompleted(EventArgs e)
        {
            var handler = ADReadingCompleted;
            handler?.Invoke(this, e);
        }

        #region Static methods

        /// <summary>
        /// Walks the trust graph breadth-first from the source domain and returns every domain
        /// reached, keyed by uppercase name. Domains that need a password or are not verified are
        /// recorded with a message, but their own trusts are not followed.
        /// </summary>
        public static Dictionary<string, TrustedDomain> GetTrustedDomains(string sourceDomain)
        {
            var sourceTrustedDomain = new TrustedDomain(sourceDomain.ToUpper(), LocalizedMessage.GetLocalizedMessage(2521),
                                                        TrustStatus.Verified, false, IsDomainCachedFileExists(sourceDomain));

            var domainsQueue = new Queue<TrustedDomain>();

            domainsQueue.Enqueue(sourceTrustedDomain);

            var result = new Dictionary<string, TrustedDomain>();


            while (domainsQueue.Count > 0)
            {
                // A domain can be queued more than once, from different parents. Only its first
                // dequeue is kept, because of the ContainsKey check below.
                var domain = domainsQueue.Dequeue();

                // We already discovered this trusted domain, we've should to skip it
                if (result.ContainsKey(domain.Name))
                    continue;

                // We not allowed to access password secured domain
                if (domain.PasswordRequiredForAccess || domain.Status != TrustStatus.Verified)
                {
                    domain.Message = string.Format(LocalizedMessage.GetLocalizedMessage(2507), domain.Name);
                }
                else
                {
                    // `result` holds only the domains dequeued so far, so DiscoverTrusts can
                    // upgrade those already known and adds only new targets to the returned
                    // dictionary.
                    var subDomains = DiscoverTrusts(domain, result);

                    // Enumerate the newly discovered domaind
                    if (subDomains != null && subDomains.Count > 0)
                    {
                        foreach (var subDomain in subDomains)
                        {
                            domainsQueue.Enqueue(subDomain.Value);
                        }

                    }
                }


                // Every dequeued domain is added, including one whose trusts could not be read.
                result.Add(domain.Name, domain);
            }
            return result;
        }

        /// <summary>
        /// Returns null if the domain cannot be located. Otherwise it gathers forest-level trusts
        /// and then the domain's own trusts into one dictionary. A failure in either step sets the
        /// domain's message and is logged, and the other step still runs.
        /// </summary>
        private static Dictionary<string, TrustedDomain> DiscoverTrusts(TrustedDomain domain,
                                                         IDictionary<string, TrustedDomain> trustedDomains)
        {
            // Get the domain trusts
            System.DirectoryServices.ActiveDirectory.Domain adDomain;
            try
            {
                adDomain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(
                               new System.DirectoryServices.ActiveDirectory.DirectoryContext(
                                   System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, domain.Name));
            }
            catch
            {
                return null;
            }

            var discoveredTrustedDomains = new Dictionary<string, TrustedDomain>();

            // We should have both "Forest" and external / MIT trust here
            try
            {

                // When a target appears among both forest and domain trusts, the later entry
                // overwrites the earlier one in the dictionary.
                var allTrustInfo = adDomain.Forest.GetAllTrustRelationships();

                if (allTrustInfo.Count > 0)
                {
                    AddTrustedDomainToTrustsList(allTrustInfo, discoveredTrustedDomains, trustedDomains, adDomain);
                }

            }
            catch (Exception ex)
            {
                var message = string.Format(LocalizedMessage.GetLocalizedMessage(2114), domain.Name);
                domain.Message = message;
                Log.WriteLine(LogLevel.Low, LocalizedMessage.GetLocalizedMessage(3263), message, ex);
            }

            try
            {

                var trustInfo = adDomain.GetAllTrustRelationships();

                if (trustInfo.Count > 0)
                {
                    AddTrustedDomainToTrustsList(trustInfo, discoveredTrustedDomains, trustedDomains, adDomain);
                }
            }
            catch (Exception ex)
            {
                var message = string.Format(LocalizedMessage.GetLocalizedMessage(2196), domain.Name);
                domain.Message = message;
                Log.WriteLine(LogLevel.Low, LocalizedMessage.GetLocalizedMessage(3263), message, ex);
            }

            return discoveredTrustedDomains;
        }

        /// <summary>
        /// Goes through the domain trusts and collects the accessible outbound and bidirectional trusted domains
        /// </summary>
        private static void AddTrustedDomainToTrustsList(System.Collections.IEnumerable allTrustInfo,
                                                               IDictionary<string, TrustedDomain> discoveredTrustedDomain,
                                                               IDictionary<string, TrustedDomain> trustedDomains,
                                                               System.DirectoryServices.ActiveDirectory.Domain adDomain)
        {

            // Inbound-only trusts are ignored. Target names are uppercased so that they match the
            // keys used by GetTrustedDomains.
            foreach (System.DirectoryServices.ActiveDirectory.TrustRelationshipInformation trust in allTrustInfo)
            {
                if (trust.TrustDirection == System.DirectoryServices.ActiveDirectory.TrustDirection.Outbound ||
                    trust.TrustDirection == System.DirectoryServices.ActiveDirectory.TrustDirection.Bidirectional)
                {
                    String targetName = trust.TargetName.ToUpper();

                    // Check if a cache file of the target domain already exists
                    bool targetCacheFileExistsInLocalDirectory = IsDomainCachedFileExists(targetName);

                    TrustStatus trustStatus;

                    // A local cache file counts as proof of access, so the target is taken as
                    // Verified without contacting AD.
                    if (targetCacheFileExistsInLocalDirectory)
                    {
                        trustStatus = TrustStatus.Verified;
                    }
                    else
                    {
                        // Get the trust status
                        trustStatus = GetTrustStatus(adDomain, targetName);
                    }

                    // Only a bidirectional trust that verifies can clear the password requirement
                    // of a domain already in the result.
                    if (trustedDomains.ContainsKey(targetName))
                    {
                        // Our trust is bidirection yet 

                        if (trust.TrustDirection == System.DirectoryServices.ActiveDirectory.TrustDirection.Bidirectional)
                        {
                            // A domain that required a password is now reachable
                            if ((trustedDomains[targetName].PasswordRequiredForAccess) && (trustStatus == TrustStatus.Verified))
                            {
                                trustedDomains[targetName].Status = TrustStatus.Verified;
                                // We now know that password notr required
                                trustedDomains[targetName].PasswordRequiredForAccess = false;
                            }
                        }
                    }
                    else
                    {
                        // Only accessible domains are added
                        if (trustStatus != TrustStatus.Verified)
                        {
                            // New targets whose trust did not verify are dropped, so every domain
                            // this method adds is Verified.
                            continue;
                        }

                        // The fourth argument is true only for an outbound trust.
                        TrustedDomain discoveredDomain = new TrustedDomain(targetName.ToUpper(),
                            trust.TrustType.ToString(),
                            trustStatus,
                            trust.TrustDirection == System.DirectoryServices.ActiveDirectory.TrustDirection.Outbound,
                            targetCacheFileExistsInLocalDirectory);

                        discoveredTrustedDomain[targetName] = discoveredDomain;
                    }
                }
            }
        }

        /// <summary>
        /// Looks in the AD cache directory for a file named with a fixed prefix plus the domain
        /// name. If none exists, it tries again with the domain's NETBIOS name.
        /// </summary>
        private static bool IsDomainCachedFileExists(string domainName)
        {
            //check if current cache domain exist
            string pathToCachedFile = Path.Combine(Utils.GetADCachePath(), LocalizedMessage.GetLocalizedMessage(3494) + domainName);
            var isDomainCachedFileExists = File.Exists(pathToCachedFile);
            if (isDomainCachedFileExists)
                return true;

            // This lookup is only made when the direct name has no cache file, and a null result
            // means no second check.
            string netBIOSDomain = ADServices.GetNETBIOSDomainNameLDAP(domainName);

            if (netBIOSDomain == null)
                return false;

            return File.Exists(Path.Combine(Utils.GetADCachePath(), LocalizedMessage.GetLocalizedMessage(3494) + netBIOSDomain));
        }

        /// <summary>
        /// Any exception from the verification, whatever its cause, is reported as NotVerified.
        /// </summary>
        private static TrustStatus GetTrustStatus(System.DirectoryServices.ActiveDirectory.Domain sourceDomain, string targetDoman)
        {
            try
            {
                sourceDomain.VerifyOutboundTrustRelationship(targetDoman);

                return TrustStatus.Verified;

            }
            catch
            {
                return TrustStatus.NotVerified;
            }
        }

        #endregion

        #region Public Static methods

        /// <summary>
        /// Copies seven fields of the domain controller details for the given computer into a
        /// DomainControllerInfo, under the current identity.
        /// </summary>
        public static DomainControllerInfo GetDomainControllerInfo(string computerName)
        {
            var ADDomainContollerinfo = ADServices.GetDomainControllerInfoOfComputer(computerName);

            var domainInfo = new DomainControllerInfo();

            domainInfo.ClientSiteName = ADDomainContollerinfo.ClientSiteName;
            domainInfo.DcSiteName = ADDomainContollerinfo.DcSiteName;
            domainInfo.DnsForestName = ADDomainContollerinfo.DnsForestName;
            domainInfo.DomainControllerAddress = ADDomainContollerinfo.DomainControllerAddress;
            domainInfo.DomainControllerName = ADDomainContollerinfo.DomainControllerName;
            domainInfo.DomainName = ADDomainContollerinfo.DomainName;
            domainInfo.DomainGuid = ADDomainContollerinfo.DomainGuid;

            return domainInfo;
        }

        /// <summary>
        /// Returns the domain controller info of a computer, read while impersonating the given user
        /// </summary>
        public static DomainControllerInfo GetDomainControllerInfoWithImpersonate(string computerName, string domainName, string userName, string password)
        {
            // The copy is finished inside the using block, so the lookup and the reads of its
            // fields all happen while impersonated. As in StartADReader, impersonation happens
            // only when both a user name and a password are given.
            using (var impersonateUser = new UserImpersonation())
            {
                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    impersonateUser.ImpersonateUser(domainName, userName, password);
                }

                var ADDomainContollerinfo = ADServices.GetDomainControllerInfoOfComputer(computerName);

                var domainInfo = new DomainControllerInfo();

                domainInfo.ClientSiteName = ADDomainContollerinfo.ClientSiteName;
                domainInfo.DcSiteName = ADDomainContollerinfo.DcSiteName;
                domainInfo.DnsForestName = ADDomainContollerinfo.DnsForestName;
                domainInfo.DomainControllerAddress = ADDomainContollerinfo.DomainControllerAddress;
                domainInfo.DomainControllerName = ADDomainContollerinfo.DomainControllerName;
                domainInfo.DomainName = ADDomainContollerinfo.DomainName;
                domainInfo.DomainGuid = ADDomainContollerinfo.DomainGuid;

                return domainInfo;
            }
        }
        #endregion
    }
}

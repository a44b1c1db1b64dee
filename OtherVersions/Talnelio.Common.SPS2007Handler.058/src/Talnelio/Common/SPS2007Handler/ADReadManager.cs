/*
 * Reads users, groups and deleted objects from one or more Active Directory domains, and maps the
 * trust relationships between domains. StartReading starts a worker thread per domain, up to a
 * configured concurrency limit. Each worker either replays a domain's cache through the cache
 * manager or pages through a directory search. The search results are packed into chunks in the
 * shared _chunks queue. When a worker finishes, it raises ADReadingComplete, and the handler
 * starts the next domain that has not started yet. The caller polls GetNextAvailableChunk until it
 * returns null and ReadStatus is Completed; chunks that did not come from the cache are also
 * passed on to the cache manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Configuration;
using System.Threading;
using System.IO;

using DE = System.DirectoryServices.DirectoryEntry;
using DS = System.DirectoryServices.DirectorySearcher;

namespace Talnelio.Common.SPS2007Handler
{
	public class ADReadManager : IADReadManager
	{
		/// <summary>
		/// Set only by GetNextAvailableChunk: Completed when nothing is queued and no domain is
		/// still pending, otherwise Pending.
		/// </summary>
		private GlobalReadStatus _readStatus;
		public GlobalReadStatus ReadStatus
		{
			get { return _readStatus; }
			private set { _readStatus = value; }
		}

		/// <summary>
		/// Raised from a worker thread each time a domain finishes reading. The subscribed handler
		/// uses it to launch queued domains one at a time.
		/// </summary>
		private event ADReadingCompletedEventHandler ADReadingComplete;

		/// <summary>
		/// Shared across worker threads. Each use in StartReading and the completion handler is
		/// inside lock (_adContexts), so the count of ongoing reads and the choice of the next
		/// domain stay consistent.
		/// </summary>
		private readonly List<IADContext> _adContexts = new List<IADContext>(1);
		/// <summary>
		/// Filled by the reader threads and by the cache manager, which receives the same instance
		/// in the constructor. It is drained by GetNextAvailableChunk.
		/// </summary>
		private readonly Queue<IADChunk> _chunks = new Queue<IADChunk>(1);
		private readonly IADCacheManager _cacheManager;
		private readonly IADStatusMessagesHandler _statusMessagesHandler;

		private readonly GetADEntitiesRequest _request;

		private readonly int _maxEntityPerChunk = 5000;
		private readonly int _pageSize = 1000;


		private const string LogTag = "ADReadManager";

		public ADReadManager(GetADEntitiesRequest request)
		{
			_statusMessagesHandler = new ADStatusMessagesHandler();
			_request = request;
			// Subscribed here so the first completed read can start any domain that StartReading
			// left as NotStarted.
			ADReadingComplete += ADReadingComplete_EventHandler;
			string maxEntityPerChunk = ConfigurationManager.AppSettings["MaxEntityPerChunk"];
			if (!string.IsNullOrEmpty(maxEntityPerChunk))
			{
				// int.TryParse sets the field to 0 when it fails, so the default has to be
				// restored explicitly.
				if (!int.TryParse(maxEntityPerChunk, out _maxEntityPerChunk))
				{
					_maxEntityPerChunk = 5000;
				}
			}
			_cacheManager = new ADCacheManager(_chunks, _statusMessagesHandler);

			string pageSize = ConfigurationManager.AppSettings["PageSize"];
			if (!string.IsNullOrEmpty(pageSize))
			{

				// Only an upper bound of 1000 is applied. For example, "2500" becomes 1000, "abc"
				// falls back to 1000, and smaller parsed values are used as given.
				if (int.TryParse(pageSize, out _pageSize))
				{
					if (_pageSize > 1000)
					{
						_pageSize = 1000;
					}
				}
				else
				{
					_pageSize = 1000;
				}
			}
		}

		/// <summary>
		/// Starts at most domainConcurrentAllowed reads immediately (default 2, or the
		/// "ADCrossDomainsConcurrency" setting). With three domains and the default, the third is
		/// added as NotStarted and is launched later by the completion handler.
		/// </summary>
		public void StartReading()
		{
			int concurrencyLevel = 0;
			int domainConcurrentAllowed = 2;
			string concurrentDomains = ConfigurationManager.AppSettings["ADCrossDomainsConcurrency"];
			if (!string.IsNullOrEmpty(concurrentDomains))
			{
				if (!int.TryParse(concurrentDomains, out domainConcurrentAllowed))
				{
					domainConcurrentAllowed = 2;
				}
			}
			foreach (TrustedDomainInfo tdi in _request.DomainsToRead)
			{
				var context = new ADContext(tdi, _request.CacheExpiryTime, _statusMessagesHandler);
				lock (_adContexts)
				{
					// The ongoing count is taken before this context is added, so each pass sees
					// only the domains launched by earlier passes.
					if (_adContexts.FindAll(c => c.ADReadStatus == ADReadStatus.Ongoing).Count < domainConcurrentAllowed)
					{
						context.ADReadStatus = ADReadStatus.Ongoing;
						new Thread(() => ADReadProcess(context)).Start();
					}
					else
					{
						context.ADReadStatus = ADReadStatus.NotStarted;
						// Removing before adding leaves exactly one subscription, whether or not
						// the completion handler had already unsubscribed itself.
						ADReadingComplete -= ADReadingComplete_EventHandler;
						ADReadingComplete += ADReadingComplete_EventHandler;
					}
					_adContexts.Add(context);
				}
			}
		}

		/// <summary>
		/// Worker-thread entry point. It queries the directory only when no cache exists; otherwise
		/// the cache manager replays the domain from its cache file.
		/// </summary>
		private void ADReadProcess(IADContext context)
		{
			if (context.CacheStatus == ADCacheStatus.CacheNotFound)
			{
				string message = $"Cache not found for {context.DomainName}";
				_statusMessagesHandler.Add(ADStatusMessageType.Info, message);
				Log.WriteLine(LogLevel.Info, LogTag, message);

				ADRead(context);
			}
			else
			{
				ReadCacheFile(context);
			}
		}

		/// <summary>
		/// Expired caches are still handed to the cache manager, and only a status message is added
		/// here. The completion event is raised afterwards so that the next waiting domain can
		/// start.
		/// </summary>
		private void ReadCacheFile(IADContext context)
		{
			var cacheStatus = context.CacheStatus;
			if (cacheStatus == ADCacheStatus.Expired)
			{
				var message = $"Unable to fetch read cache from {context.DomainName}... Reading directly from AD";
				_statusMessagesHandler.Add(ADStatusMessageType.Info, message);
			}
			_cacheManager.ReadCacheFile(context);
			if (context.ADReadStatus != ADReadStatus.NotStarted)
			{
				context.ADReadStatus = ADReadStatus.Completed;
			}
			else
			{
				context.SetCacheStatus(ADCacheStatus.Found);
			}
			OnADReadingComplete(new EventArgs());
		}

		/// <summary>
		/// Runs under impersonation only when both a user name and a password are configured. The
		/// deleted-object search and the user/group search have separate catch blocks, so a failure
		/// in one does not skip the other. The context is marked Completed and the event is raised
		/// however the read ends.
		/// </summary>
		private void ADRead(IADContext context)
		{
			try
			{
				using (var userImpersonate = new UserImpersonation())
				{
					if (!string.IsNullOrEmpty(context.UserName) && !string.IsNullOrEmpty(context.Password))
					{
						userImpersonate.ImpersonateUser(context.DomainName, context.UserName, context.Password);
					}

					DirectoryEntry domain = GetDomain(context);
					// Registers the domain and starts caching before any chunks are produced.
					_cacheManager.AddDomainToCacheList(context);

					_cacheManager.StartCaching();

					try
					{
						ReadDeletedEntries(domain, context.DomainName);
					}
					catch (Exception ex)
					{
						string message = $"Unable to read deleted user and groups from {context.DomainName}: {ex.Message}";
						_statusMessagesHandler.Add(ADStatusMessageType.Error, message);
						Log.WriteLine(LogLevel.Warning, LogTag, message, ex);
					}

					try
					{
						ReadUsersAndGroups(domain, context.DomainName);
					}
					catch (Exception ex)
					{
						string message = $"Unable to read users and groups from {context.DomainName}: {ex.Message}";
						_statusMessagesHandler.Add(ADStatusMessageType.Error, message);
						Log.WriteLine(LogLevel.Warning, LogTag, message, ex);
					}
				}
			}
			catch (Exception ex)
			{
				string message = $"Unable to read users or groups from {context.DomainName}: {ex.Message}";
				_statusMessagesHandler.Add(ADStatusMessageType.Error, message);
				Log.WriteLine(LogLevel.Warning, LogTag, message, ex);
				if (context.CacheContext.CacheWriteEvent != null)
				{
					context.CacheContext.CacheWriteEvent.Set();
				}
				context.CacheContext.Dispose();
			}

			context.ADReadStatus = ADReadStatus.Completed;
			OnADReadingComplete(new EventArgs());
		}

		/// <summary>
		/// Resolves the directory entry for the domain and rewrites context.DomainName. The NetBIOS
		/// name found through LDAP is used if there is one. Otherwise the domain's uppercase
		/// objectGUID is used, replaced by its NETBIOSName property when that is present.
		/// </summary>
		private DirectoryEntry GetDomain(IADContext context)
		{
			string domainName = context.DomainName;

			string netBiosDomainName = ADServices.GetNETBIOSDomainNameLDAP(domainName);
			if (netBiosDomainName != null)
			{
				domainName = netBiosDomainName;
			}

			DirectoryEntry retVal = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName)).GetDirectoryEntry();
			retVal.AuthenticationType = AuthenticationTypes.Secure;
			if (netBiosDomainName == null)
				domainName = retVal.Properties["objectGUID"].Value.ToString().ToUpper();
			if (netBiosDomainName == null)
			{
				try
				{
					if (retVal.Properties["NETBIOSName"] != null && retVal.Properties["NETBIOSName"].Value != null)
					{
						domainName = retVal.Properties["NETBIOSName"].Value.ToString();
					}
				}
				catch (Exception ex)
				{
					Log.WriteLine(LogLevel.Debug, LogTag, "GetDomain({0}) domain is NOT newer", new object[] { retVal.Path, ex });
				}
			}
			// Reports the name as it was passed in, because the context is renamed only on the
			// next line.
			_statusMessagesHandler.Add(ADStatusMessageType.Info, string.Format("Reading from {0}", context.DomainName));
			context.DomainName = domainName;
			return retVal;
		}

		
		/// <summary>
		/// Pages through all groups and all person users, or only enabled users when
		/// DisregardDisabledUsers is set. The results are split into chunks of at most
		/// _maxEntityPerChunk. entriesCount counts down from the search's total so that the final
		/// chunk can be flagged.
		/// </summary>
		private void ReadUsersAndGroups(DE rootPath, string domainName)
		{
			DS userSearch = null;

			if (!_request.DisregardDisabledUsers)
			{
				userSearch = new DS(rootPath, "(|(objectClass=group)(&(objectClass=user)(objectCategory=person)))", new string[] {
				"samAccountType", "objectclass", "objectguid", "objectsid", "useraccountcontrol"
			}, SearchScope.Subtree);
			}
			else
			{
				// The bitwise-AND matching rule excludes users whose userAccountControl has bit 2
				// (account disabled) set.
				userSearch = new DS(rootPath, "(|(objectClass=group)(&(objectClass=user)(objectCategory=person)(!(useraccountcontrol:1.2.840.113556.1.4.803:=2))))", new string[] {
				"samAccountType", "objectclass", "objectguid", "objectsid", "useraccountcontrol"
			}, SearchScope.Subtree);
			}

			try
			{
				userSearch.PageSize = _pageSize;
				using (var results = userSearch.FindAll())
				{
					// The third argument is false here, so the status message labels these as
					// objects rather than deleted objects.
					int entriesCount = ADCountProcessHelper(results, rootPath.Name, false);
					IADChunk chunk = new ADChunk(domainName, false);

					foreach (SearchResult sr in results)
					{
						string objectGUID = string.Empty;
						string samAccountType = string.Empty;
						// Decremented before the null check, so skipped results still count toward
						// reaching zero.
						entriesCount--;
						try
						{
							if (sr == null)
							{
								continue;
							}
							objectGUID = ADServices.GetDirectoryEntryProperty(sr, "objectGUID");
							samAccountType = ADServices.GetDirectoryEntryProperty(sr, "samAccountType");
							object objSID = sr.Properties["objectSID"][0];
							string objectSID = objSID == null ? "" : ADServices.ConvertSidToStringSid((byte[])objSID);

							string objectClass = ADServices.GetDirectoryEntryProperty(sr, "objectClass");
							string userAccountControlString = ADServices.GetDirectoryEntryProperty(sr, "userAccountControl");

							string objType = $"{domainName}:CN={samAccountType}";

							chunk.AddEntity(new ADEntity(objectSID, userAccountControlString, objType, objectGUID, objectClass, false));
							// With 12,000 results and a limit of 5,000, chunks are flushed at
							// entries 5,000, 10,000 and 12,000. The second replacement chunk is
							// created with lastChunk true because 2,000 is at most 5,000. The
							// final flush at zero sets IsLastChunk explicitly.
							if (chunk.GetEntities().Count == _maxEntityPerChunk || entriesCount == 0)
							{
								if (entriesCount == 0)
								{
									chunk.IsLastChunk = true;
								}
								lock (_chunks)
								{
									_chunks.Enqueue(chunk);
									chunk.Enqueued = true;
								}
								if (entriesCount > 0)
								{
									bool lastChunk = entriesCount <= _maxEntityPerChunk ? true : false;
									chunk = new ADChunk(domainName, lastChunk);
								}
							}
						}
						catch (Exception ex)
						{
							Log.WriteLine(LogLevel.Warning, LogTag, "Unable to read {0} GUID: {1}, SID: {2}. Error: {3}", new object[] { rootPath.Name, objectGUID, samAccountType, ex });
						}
					}
					// Covers a final chunk that was never flushed inside the loop, for example
					// when the last result threw or was null. That chunk is still queued and
					// marked as last.
					if (!chunk.Enqueued)
					{
						chunk.IsLastChunk = true;
						lock (_chunks)
						{
							_chunks.Enqueue(chunk);
						}
					}
				}
			}
			finally
			{
				if (userSearch != null)
				{
					userSearch.Dispose();
				}
			}
		}

		/// <summary>
		/// Searches for objects with isDeleted=TRUE. An entry is kept only when its
		/// ntSecurityDescriptor value parses as a long with the 0x80000000 bit set. Chunking works
		/// as in ReadUsersAndGroups, but IsLastChunk is never set here.
		/// </summary>
		private void ReadDeletedEntries(DE rootPath, string domainName)
		{
			DS userSearch = new DS(rootPath, "(isDeleted=TRUE)", new string[] {
				"samAccountType", "objectclass", "objectguid", "objectsid", "useraccountcontrol", "name"
			}, SearchScope.Subtree);

			try
			{
				userSearch.PageSize = _pageSize;
				using (var results = userSearch.FindAll())
				{
					int entriesCount = ADCountProcessHelper(results, rootPath.Name, true);
					IADChunk chunk = new ADChunk(domainName);

					foreach (SearchResult sr in results)
					{
						string objectGUID = string.Empty;
						string objectSID = string.Empty;
						var name = string.Empty;
						var ntSecurityDescriptor = string.Empty;
						entriesCount--;
						try
						{
							if (sr == null)
							{
								continue;
							}
							objectGUID = ADServices.GetDirectoryEntryProperty(sr, "objectGUID");
							name = ADServices.GetDirectoryEntryProperty(sr, "name");
							string objectClass = ADServices.GetDirectoryEntryProperty(sr, "objectClass");
							string userAccountControlString = ADServices.GetDirectoryEntryProperty(sr, "userAccountControl");
							ntSecurityDescriptor = ADServices.GetDirectoryEntryProperty(sr, "ntSecurityDescriptor");
							long objSID;
							// Entries whose ntSecurityDescriptor is missing or not numeric are
							// logged at debug level and skipped.
							if (!long.TryParse(ntSecurityDescriptor, out objSID))
							{
								Log.WriteLine(LogLevel.Debug, LogTag, "{0} {1} : ntSecurityDescriptor is not found. GUID: {2}, Name: {3}, ObjectSID: {4}", new object[] { rootPath.Name, objectGUID, name, ntSecurityDescriptor });
								continue;
							}
							if ((objSID & 0x80000000) != 0x80000000)
							{
								continue;
							}
							object objSID1 = sr.Properties["objectSID"][0];
							objectSID = objSID1 == null ? "" : ADServices.ConvertSidToStringSid((byte[])objSID1);

							// The object name is used in the type string, where ReadUsersAndGroups
							// uses samAccountType.
							string objType = $"{domainName}:CN={name}";

							chunk.AddEntity(new ADEntity(objectSID, userAccountControlString, objType, objectGUID, objectClass, true));
							if (chunk.GetEntities().Count == _maxEntityPerChunk || entriesCount == 0)
							{
								lock (_chunks)
								{
									_chunks.Enqueue(chunk);
									chunk.Enqueued = true;
								}
								if(entriesCount > 0)
								{
									chunk = new ADChunk(domainName);
								}
							}
						}
						catch (Exception ex)
						{
							Log.WriteLine(LogLevel.Debug, LogTag, "{0} {1} Unable to read. GUID: {2}, Name: {3}, ntSecurityDescriptor: {4} Exception: {5}", new object[] { rootPath.Name, objectGUID, name, ntSecurityDescriptor, ex });
						}
					}
					if (!chunk.Enqueued)
					{
						lock (_chunks)
						{
							_chunks.Enqueue(chunk);
						}
					}
				}
			}
			finally
			{
				if (userSearch != null)
				{
					userSearch.Dispose();
				}
			}
		}

		/// <summary>
		/// Tries to read the result count up to five times, sleeping one second after each failure,
		/// and returns 0 if every attempt throws. A status message is posted only for a positive
		/// count. isCount selects the "deleted object" wording.
		/// </summary>
		private int ADCountProcessHelper(SearchResultCollection results, string rootPath, bool isCount)
		{
			bool keepTry = true;
			int count = 0;
			int i = 5;
			while (i > 0 && keepTry)
			{
				try
				{
					count = results.Count;
				}
				catch
				{
					i--;
					Thread.Sleep(1000);
					continue;
				}
				keepTry = false;
			}
			if (keepTry || count <= 0)
			{
				return count;
			}

			string method = "object";
			if (isCount)
			{
				method = "deleted object";
			}
			string message = string.Format("Search for {0} count {1} on path : {2}", count, method, rootPath);
			Log.WriteLine(LogLevel.Debug, LogTag, message);
			_statusMessagesHandler.Add(ADStatusMessageType.Info, message);
			return count;
		}

		/// <summary>
		/// Returns the oldest queued chunk, or null when the queue is empty. On null it also
		/// recomputes ReadStatus, which stays Pending while any domain is NotStarted or Ongoing or
		/// chunks have arrived meanwhile.
		/// </summary>
		public IADChunk GetNextAvailableChunk()
		{
			var count = _chunks.Count;
			if (count > 0)
			{
				IADChunk retVal;
				lock (_chunks)
				{
					retVal = _chunks.Dequeue();
				}
				// A chunk flagged as last marks the end of one domain's entities, so a per-domain
				// completion message is posted.
				if (retVal.IsLastChunk)
				{
					var message = string.Format("Entities read from {0}...", retVal.DomainName);
					if (retVal.FetchedFromCache)
					{
						message += "(No Cache Found So Re-Read)";
					}
					_statusMessagesHandler.Add(ADStatusMessageType.Info, message);
					Log.WriteLine(LogLevel.Info, LogTag, message);
				}

				//dump the received entries into cache as and when we dequeue
				if (!retVal.FetchedFromCache)
				{
					// The dequeued instance goes to the cache queue, and the caller receives the
					// result of Copy() instead.
					_cacheManager.AddChunkToCacheQueue(retVal);
					return retVal.Copy();
				}
				return retVal;
			}

			ReadStatus = GlobalReadStatus.Completed;
			foreach (var context in _adContexts)
			{
				if (context.ADReadStatus == ADReadStatus.NotStarted || context.ADReadStatus == ADReadStatus.Ongoing || _chunks.Count > 0)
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
		public void AddStatusMessage(ADStatusMessageType type, string message)
		{
			_statusMessagesHandler.Add(type, message);
		}

		/// <summary>
		/// Under the contexts lock, starts the first NotStarted domain on a new thread, so each
		/// completion launches at most one further read. Once none are waiting it unsubscribes
		/// itself; StartReading subscribes it again if it queues more.
		/// </summary>
		private void ADReadingComplete_EventHandler(object sender, EventArgs e)
		{
			bool startedAnother = false;
			lock (_adContexts)
			{
				foreach (var context in _adContexts)
				{
					if (context.ADReadStatus == ADReadStatus.NotStarted)
					{
						startedAnother = true;
						context.ADReadStatus = ADReadStatus.Ongoing;
						new Thread(() => ADReadProcess(context)).Start();
						break;
					}
				}
				if (!startedAnother)
				{
					ADReadingComplete -= ADReadingComplete_EventHandler;
				}
			}
		}

		private void OnADReadingComplete(EventArgs e)
		{
			var handler = ADReadingComplete;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Walks the trust graph breadth-first from the source domain. The result is keyed by
		/// uppercase domain name, and names already recorded are skipped, so cycles end. Domains
		/// flagged PasswordRequiredForAccess, or whose status is not Full, get a message and are
		/// not expanded further.
		/// </summary>
		public static Dictionary<string, TrustedDomain> GetTrustedDomains(string sourceDomain)
		{
			var adEntityCounts = new Dictionary<string, TrustedDomain>();
			// The fifth argument is the result of IsADCacheAvailable, so the starting domain is
			// flagged PasswordRequiredForAccess whenever a cache file exists for it.
			var domainsToProcess = new Queue<TrustedDomain>(new[] { new TrustedDomain(sourceDomain.ToUpper(), "Current Domain", TrustStatus.Full, false, IsADCacheAvailable(sourceDomain)) });
			while (domainsToProcess.Count > 0)
			{
				var domain = domainsToProcess.Dequeue();
				if (adEntityCounts.ContainsKey(domain.Name))
				{
					continue;
				}
				if (domain.PasswordRequiredForAccess || domain.Status != TrustStatus.Full)
				{
					domain.Message = string.Format("Trust Not Possible with '{0}' because of password-protected auth or broken trust...", domain.Name);
				}
				else
				{
					var trustedDomains = CollectDomainTrusts(domain, adEntityCounts);
					if (trustedDomains != null && trustedDomains.Count > 0)
					{
						foreach (var trustedDomain in trustedDomains)
						{
							domainsToProcess.Enqueue(trustedDomain.Value);
						}
					}
				}
				adEntityCounts.Add(domain.Name, domain);
			}
			return adEntityCounts;
		}

		/// <summary>
		/// Returns null when the domain cannot be resolved. Otherwise it merges forest-level and
		/// domain-level trusts into one dictionary. A failure in either lookup is logged and stored
		/// in fromDomain.Message, and the other lookup still runs.
		/// </summary>
		private static Dictionary<string, TrustedDomain> CollectDomainTrusts(TrustedDomain fromDomain, IDictionary<string, TrustedDomain> addedDomains)
		{
			var trustedDomains = new Dictionary<string, TrustedDomain>();
			Domain domain;

			try
			{
				domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, fromDomain.Name));
			}
			catch
			{
				return null;
			}


			
			try
			{
				var until = domain.Forest.GetAllTrustRelationships();
				if (until.Count > 0)
				{
					ProcessTrustRelationship(until, trustedDomains, addedDomains, domain);
				}
			}
			catch (Exception ex)
			{
				string message = fromDomain.Message = string.Format("Unable to collect Forest trust relationships. {0}", fromDomain.Name);
				Log.WriteLine(LogLevel.Warning, LogTag, message, new object[] { ex });
			}
			try
			{
				var trustRelationshipInformationCollection = domain.GetAllTrustRelationships();
				if (trustRelationshipInformationCollection.Count > 0)
				{
					ProcessTrustRelationship(trustRelationshipInformationCollection, trustedDomains, addedDomains, domain);
				}
			}
			catch (Exception ex)
			{
				string message = fromDomain.Message = string.Format("Unable to collect trust details from {0}", fromDomain.Name);
				Log.WriteLine(LogLevel.Warning, LogTag, message, new object[] { ex });
			}

			return trustedDomains;
		}

		/// <summary>
		/// Only outbound and bidirectional trusts are considered. New targets are added to
		/// tempDescendents only when their status is Full. Targets already in trustedDomains can
		/// only be upgraded, and only through a bidirectional trust that clears their
		/// PasswordRequiredForAccess flag.
		/// </summary>
		private static void ProcessTrustRelationship(IEnumerable trusts, IDictionary<string, TrustedDomain> tempDescendents, IDictionary<string, TrustedDomain> trustedDomains, Domain forest)
		{
			foreach (TrustRelationshipInformation enumInfo in trusts)
			{
				switch (enumInfo.TrustDirection)
				{
					case TrustDirection.Outbound:
					case TrustDirection.Bidirectional:
						{
							var targetDomainName = enumInfo.TargetName.ToUpper();
							// When a cache file exists for the target, verification is skipped and
							// the status is taken as Full.
							var passwordRequiredForAccess = IsADCacheAvailable(targetDomainName);
							var trustStatus = TrustStatus.Full;
							if (!passwordRequiredForAccess)
							{
								trustStatus = (DetectTrustStatus(forest, targetDomainName));
							}
							if (trustedDomains.ContainsKey(targetDomainName))
							{
								if (enumInfo.TrustDirection == TrustDirection.Bidirectional)
								{
									if (trustedDomains[targetDomainName].PasswordRequiredForAccess && (trustStatus == TrustStatus.Full))
									{
										trustedDomains[targetDomainName].Status = TrustStatus.Full;
										trustedDomains[targetDomainName].PasswordRequiredForAccess = false;
									}
								}
							}
							else
							{
								if (trustStatus != TrustStatus.Full)
								{
									continue;
								}
								// The fourth argument is true only for outbound-only trusts.
								var addedDomain = new TrustedDomain(targetDomainName.ToUpper(), enumInfo.TrustType.ToString(), trustStatus, enumInfo.TrustDirection == TrustDirection.Outbound, passwordRequiredForAccess);
								if (!tempDescendents.ContainsKey(targetDomainName))
									tempDescendents.Add(targetDomainName, addedDomain);
							}
							break;
						}
				}
			}
		}

		/// <summary>
		/// Looks for an "Action_Log_" file named after the domain in the cache folder. If there is
		/// none, it retries with the NetBIOS name resolved through LDAP, and returns false if that
		/// name cannot be resolved.
		/// </summary>
		private static bool IsADCacheAvailable(string sourceDomain)
		{
			bool hasDomainFile = File.Exists(Path.Combine(Utils.GetADCachePath(), "Action_Log_" + sourceDomain));
			if (hasDomainFile)
			{
				return true;
			}

			string netBiosDomainName = ADServices.GetNETBIOSDomainNameLDAP(sourceDomain);
			if (netBiosDomainName == null)
			{
				return false;
			}

			return File.Exists(Path.Combine(Utils.GetADCachePath(), "Action_Log_" + netBiosDomainName));
		}

		/// <summary>
		/// Any exception from the outbound trust verification is reported as DistrustedDomain.
		/// </summary>
		private static TrustStatus DetectTrustStatus(Domain domain, string targetDomainName)
		{
			try
			{
				domain.VerifyOutboundTrustRelationship(targetDomainName);
				return TrustStatus.Full;
			}
			catch
			{
				return TrustStatus.DistrustedDomain;
			}
		}

		internal static DomainControllerInfo GetDomainControllerInfo(string domainName)
		{
			// The domain controller's details are copied field by field into a new
			// DomainControllerInfo.
			var domainControllerInfo = ADServices.GetDomainControllerInfoOfComputer(domainName);

			var retVal = new DomainControllerInfo()
			{
				ClientSiteName = domainControllerInfo.ClientSiteName,
				DcSiteName = domainControllerInfo.DcSiteName,
				DnsForestName = domainControllerInfo.DnsForestName,
				DomainControllerAddress = domainControllerInfo.DomainControllerAddress,
				DomainControllerName = domainControllerInfo.DomainControllerName,
				DomainName = domainControllerInfo.DomainName,
				DomainGuid = domainControllerInfo.DomainGuid
			};
			return retVal;
		}
	}
}

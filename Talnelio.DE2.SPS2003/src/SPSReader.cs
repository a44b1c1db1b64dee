/*
 * Crawls a SharePoint farm into the info store as a tree of virtual servers, sites, lists, folders
 * and items, through a contents manager that each subclass creates. ReadPendingItems seeds the
 * shared _loadedSpsItems queue, either with virtual servers from InitializeReader or with items
 * skipped earlier. Pooled workers started by LoadSpsItemsAsynch then dequeue items in
 * ReadSpsItemsChildren. GetRootSites, GetSiteSubItems, GetSiteList and GetSubItems build each
 * item's children and enqueue them, and an item whose read fails goes to _skippedSpsItems for
 * another pass. Languages, templates and property sets are converted along the way, Active
 * Directory entities are added afterwards, and InitContentsManager must run before reading.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.Sys;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.SPS2003.Security;
using Talnelio.SP2013Online.Utils;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;
using LookupToChoice = Talnelio.Common.SPS2003Handler.LookupToChoice;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Subclasses supply the contents manager, site security, property modifiability and the domain
	/// lookups through the abstract members. The empty virtual hooks for content types, site
	/// columns, RSS settings, item security and web-scoped or list templates let them add more to
	/// each item. One instance keeps its queues, caches and progress between calls, so a retry pass
	/// builds on the previous read.
	/// </summary>
	public abstract class SPSReader : BaseReader
	{
		#region Events

		/// <summary>
		/// Raised from ContentsManager_SiteRead, which forwards each SiteRead of the contents
		/// manager wrapped in a ManagerSiteEventArgs; it fires on whatever thread the manager
		/// raises it from.
		/// </summary>
		public event EventHandler<ManagerSiteEventArgs> SiteRead;

		#endregion Events

		/// <summary>
		/// Mirrors ExecutionReportForm.Paused whenever the form's pause event fires; the wait
		/// checks in this class read the form's flag directly, not this field.
		/// </summary>
		public bool isPaused = false;

		/// <summary>
		/// Gate shared by every reading loop: WaitOne blocks while the event is reset and returns
		/// at once while it is set. The initial event starts reset, so WaitOne blocks until
		/// ResumeAll is called or SetMRE installs an open event, which LoadSpsItemsAsynch does
		/// before it queues any worker.
		/// </summary>
		public class PauseAndResume
		{
			private ManualResetEvent mre = new ManualResetEvent(false);

			public void SetMRE(ManualResetEvent mre)
			{
				// Replaces the event rather than signalling it, so a thread already blocked on the
				// old event is not released by calls made on the new one. LoadSpsItemsAsynch and
				// each worker install the same event, which keeps them all on one gate.
				this.mre = mre;
			}

			public void WaitOne()
			{
				mre.WaitOne();
			}

			public void PauseAll()
			{
				// Reset closes the gate, so each loop that finds the form paused then blocks in
				// WaitOne.
				mre.Reset();
			}

			public void ResumeAll()
			{
				// Set opens the gate and releases every thread waiting on the current event.
				mre.Set();
			}
		}

		/// <summary>
		/// One gate per reader, shared by the coordinating thread and all the worker threads it
		/// starts.
		/// </summary>
		public PauseAndResume pauseAndResume = new PauseAndResume();

		#region Methods

		/// <summary>
		/// ReadSubSites defaults to true. The base ResetContentManager acts only when a manager
		/// already exists, so the manager is normally created later by InitContentsManager. The
		/// handler is attached to a static event of the form, so every reader instance constructed
		/// receives each pause and resume.
		/// </summary>
		protected SPSReader(InfoStore infoStore)
			: base(infoStore)
		{
			this.ReadSubSites = true;
			this.ResetContentManager();
			Talnelio.Common.ExecutionReport.ExecutionReportForm.pauseAndResumeEvent += SPSReader_pauseAndResumeEvent;
		}

		/// <summary>
		/// Copies the form's Paused flag and then opens or closes the shared gate to match, so a
		/// resume releases all waiting loops and a pause makes the next check in each loop block.
		/// </summary>
		private void SPSReader_pauseAndResumeEvent()
		{
			isPaused = Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused;
			if (isPaused == false)
			{
				pauseAndResume.ResumeAll();
			}
			else
			{
				pauseAndResume.PauseAll();
			}
		}

		/// <summary>
		/// Clearing _virtualServersRootSitesCache first makes the next GetRootSitesOfVirtualServer
		/// fetch root sites again under the current settings. The version passed to the manager is
		/// derived from the store type, and lite is handed through unchanged:
		/// ConcreteRetryReadingItem passes true, the credential overload false.
		/// </summary>
		public bool CheckPermissions(bool lite)
		{
			this._virtualServersRootSitesCache.Clear();
			InitContentsManager();
			this._contentsManager.ExecutionReport = this.ExecutionReport;
			return this._contentsManager.CheckPermissions(InfoStoreUtility.GetSPInfoStoreVersion(this.InfoStore.InfoStoreType), lite);
		}

		/// <summary>
		/// Validates the address, creates or updates the store's network configuration with the
		/// given credentials, admin site and SQL server, then runs the full check. When the address
		/// fails validation it returns false before changing any configuration, writing an error to
		/// the report and the log.
		/// </summary>
		public bool CheckPermissions(string serverAddress, string userName, string password, string adminUrl, string adminPort, string sqlServer)
		{
			if (this.InfoStore is SPSOneDriveInfoStore && this.InfoStore.Title.Contains("OneDrive"))
			{
				Uri url = new Uri(serverAddress);
				string onedriveUrl = string.Empty;
				if (url.Segments.Length >= 3)
					onedriveUrl = url.Segments[1];
				if (onedriveUrl != "personal/")
				{
					base.ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Invalid URL: '{0}' to connect {1}", serverAddress, this.InfoStore.Title);
					Talnelio.Common.Log.WriteLine(LogLevel.Min, LogName, "Invalid URL: '{0}' to connect {1}", serverAddress, this.InfoStore.Title);
					return (false);
				}
			}

			// An address is checked further only when it is more than a bare host name, judged by
			// comparing the helper's host name with the whole string, ignoring case. Such an
			// address must not start with a slash and must pass IsValidUrl.
			if (string.Compare(WebUtils.GetHostNameFormFullPath(serverAddress), serverAddress, true) != 0)
				if (serverAddress.StartsWith("/") || !NetworkValidation.IsValidUrl(serverAddress))
				{
					base.ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed connecting to Server: '{0}'", serverAddress);
					Talnelio.Common.Log.WriteLine(LogLevel.Min, LogName, "Failed connecting to Server: {0}", serverAddress);
					return (false);
				}

			// The configuration is created only once per store, from ServerName rather than
			// serverAddress; the cluster address is assigned further down either way.
			if (((SPS2003InfoStore)this.InfoStore).NetworkConfiguration == null)
			{
				SPS2003NetworkConfigurationWrapper cfg = ((SPS2003InfoStore)this.InfoStore).CreateNetworkConfiguration(this.ServerName, userName, password);

				//add for domain configuration
				if (this.InfoStore is SPSOneDriveInfoStore)
				{
					// A store whose ServerVersionNumber is 15 gets // as the domain name
					// separator; any other version gets @.
					string domain = ((SPS2003InfoStore)this.InfoStore).ServerVersionNumber == 15 ? "//" : "@";
					cfg._sps2003NetworkConfiguration.DomainNameSeparator = domain;
				}

				((SPS2003InfoStore)this.InfoStore).SetNetworkConfiguration(cfg);
			}

			// Runs before the configuration is read back because, when it first creates the
			// manager, it replaces the store's configuration object with a wrapper around the
			// manager's. The values set below must land on the object the store now holds.
			this.InitContentsManager();

			SPS2003NetworkConfigurationWrapper networkCfg = ((SPS2003InfoStore)this.InfoStore).NetworkConfiguration;
			networkCfg.SPS2003ClusterAddress = serverAddress;
			networkCfg.SetGlobalCredentials(userName, password);
			if (adminUrl != null && adminUrl.Trim().Length > 0)
			{
				string centralAdminWebSite = adminUrl;
				if (!centralAdminWebSite.StartsWith(Uri.UriSchemeHttp))
					centralAdminWebSite = Uri.UriSchemeHttp + Uri.SchemeDelimiter + centralAdminWebSite;
				if (adminPort != null && adminPort.Trim().Length > 0)
					centralAdminWebSite += ":" + adminPort;

				networkCfg.CentralAdminWebSite = centralAdminWebSite;
			}

			// A null or blank SQL server leaves the previously configured instance in place;
			// IsRootSiteAlreadyConnected later compares this value between stores.
			if (sqlServer != null && sqlServer.Trim().Length > 0)
				networkCfg.ConfigDBSQLServerInstance = sqlServer;

			return (CheckPermissions(false));
		}

		/// <summary>
		/// Returns the same role object typed as SecurityRole and does nothing else.
		/// </summary>
		protected static SecurityRole ConvertRoleDefinitionToBaseType(SPRoleDefinition role)
		{
			return (role);
		}

		#endregion Methods

		#region Properties

		/// <summary>
		/// Passed through to the manager's GetLists and GetItemsAndProperties calls.
		/// </summary>
		public bool UpdateLinkResolverDatabase { get; set; }

		/// <summary>
		/// Web applications that InitializeReader queues as the first work items. It must be set
		/// before a full read, and Dispose sets it to null.
		/// </summary>
		public VirtualServerCollection VirtualServers { get; set; }

		/// <summary>
		/// When set, a root site whose URL GetSiteByUrl cannot find here is treated as skipped: it
		/// is not loaded in detail and gets BadItemId.
		/// </summary>
		public SiteCollection RootSites { get; set; }

		/// <summary>
		/// Null loads every list. Otherwise GetSiteList loads a list only when its base type is in
		/// the array or a list filter text is set, and an empty array is passed to GetLists as a
		/// flag in its own right.
		/// </summary>
		public int[] ListTemplateIds { get; set; }

		/// <summary>
		/// Handed to GetItemsAndProperties to decide whether all versions of documents are fetched.
		/// </summary>
		public bool ReadAllDocumentVersions { get; set; }

		public string ListFilterText { get; set; }

		/// <summary>
		/// When true, GetSubItems creates folders but no file items, and the flag is also passed to
		/// the manager's item fetch.
		/// </summary>
		public bool ReadHierarchyOnly { get; set; }

		/// <summary>
		/// read more than just the root sub sites
		/// </summary>
		public bool ReadSubSites { get; set; }

		public bool ReadImmediateSubsite { get; set; }

		public bool ReadAllSubsite { get; set; }

		/// <summary>
		/// Compared with GetCurrentSiteDepth in GetSiteSubItems. Subsites of a site whose depth is
		/// below this value are fully loaded and queued; deeper ones are left as BadItemId
		/// placeholders. A value of zero or less therefore loads only the subsites a retry targets.
		/// </summary>
		public int TotalDepthToGoForReadingSubsite { get; set; }

		/// <summary>
		/// Used to build the first network configuration and in the connecting progress text.
		/// </summary>
		public string ServerName { get; set; }

		/// <summary>
		/// Should we read webparts
		/// </summary>
		public bool ReadWebParts { get; set; }

		/// <summary>
		/// Should we read Navigation
		/// </summary>
		public bool ReadNavigation { get; set; }

		/// <summary>
		/// True at any configured log level at or above Min; LogReadItem is called only when this
		/// holds.
		/// </summary>
		private static bool VerboseLogging { get { return Options.OptionLogLevel >= LogLevel.Min; } }

		/// <summary>
		/// to check whether to read the documents in current path or not
		/// </summary>
		public bool ReadNoFolder { get; set; }

		/// <summary>
		/// to check whether to read the immediate child folders in current path or not
		/// </summary>
		public bool ReadImmediateChildFolders { get; set; }

		/// <summary>
		/// to check whether to read all folders in active path or not
		/// </summary>
		public bool ReadAllFolders { get; set; }

		/// <summary>
		/// Set to true only at the end of a ConcreteRetryReadingItem call that passed its
		/// permission check.
		/// </summary>
		public bool ReadingWithSuccess
		{
			get;
			set;
		}

		#endregion Properties

		#region Fields

		/// <summary>
		/// Running item count per list GUID, used for the list-view threshold warning.
		/// ResetListViewThresholdForList seeds an entry at zero, each GetSubItems batch adds to it,
		/// and the entry is removed once the warning is given, so each list warns at most once per
		/// reset. It is concurrent because workers update it in parallel.
		/// </summary>
		private readonly IDictionary<Guid, long> _listItemCountDict = new ConcurrentDictionary<Guid, long>();
		/// <summary>
		/// Same scheme as _listItemCountDict, but counting only list items that use unique
		/// permissions.
		/// </summary>
		private readonly IDictionary<Guid, long> _uniqueRoleListItemCountDict = new ConcurrentDictionary<Guid, long>();
		/// <summary>
		/// Items whose expansion returned false. The next ReadPendingItems replays them instead of
		/// calling InitializeReader; ConcreteRetryReadingItem also parks here the children that its
		/// targeted reads enqueue.
		/// </summary>
		private readonly Queue<InfoItem> _skippedSpsItems = new Queue<InfoItem>();
		/// <summary>
		/// Every virtual server that InitializeReader wraps. ReadPendingItems returns this list,
		/// and only Dispose clears it.
		/// </summary>
		private readonly List<SPS2003VirtualServer> _spsVirtualServers = new List<SPS2003VirtualServer>();
		/// <summary>
		/// Filled asynchronously by the contents manager's user fetches. ConcreteReadAll and
		/// ConcreteRetryReadingItem wait on it when reading from Active Directory is enabled, then
		/// copy its security entities into store security.
		/// </summary>
		protected readonly ADSecurityEntityCollectionSync _trustedDomainAdEntities = new ADSecurityEntityCollectionSync();
		/// <summary>
		/// Root sites per virtual server URL, filled by GetRootSitesOfVirtualServer under
		/// lock(this) and cleared by CheckPermissions(bool).
		/// </summary>
		private readonly Dictionary<string, SiteCollection> _virtualServersRootSitesCache = new Dictionary<string, SiteCollection>();
		/// <summary>
		/// Guards creating, refreshing and disposing _contentsManager. Monitor locks are reentrant,
		/// so ResetContentManager can call InitContentsManager while holding it.
		/// </summary>
		private readonly Object _contentsManagerLock = new Object();
		protected ISPSContentsManager _contentsManager;
		/// <summary>
		/// Progress fraction shown on the sub-indicator; it is displayed only while it stays
		/// between 0 and 1.
		/// </summary>
		private double _psiRange;
		/// <summary>
		/// Share of progress added for each root site read, set in InitializeReader to 0.9 divided
		/// by the total site count plus one.
		/// </summary>
		private double _psiTick;
		/// <summary>
		/// URL that a retried read targets. ReadSpsItemsChildren stores the first specificItemUrl
		/// only while this is empty, and GetSubItems uses it to decide which folders are queued.
		/// </summary>
		private string _reloadedFolderUrl;
		/// <summary>
		/// Set once a virtual server has been read; from then on the workers clear
		/// _reloadedFolderUrl after each item.
		/// </summary>
		private bool _reloadedSite;
		/// <summary>
		/// Work queue shared by all workers; dequeues and worker enqueues lock on the queue object
		/// itself. ReadPendingItems may replace it with a new queue built from the skipped items.
		/// </summary>
		Queue<InfoItem> _loadedSpsItems = new Queue<InfoItem>();

		/// <summary>
		/// Per-worker state. ImIdle is set whenever the worker has nothing in hand, IsEveryBodyIdle
		/// is the single event the coordinator sets to end all workers, and State carries the pause
		/// event for the worker to install.
		/// </summary>
		private class ThreadState
		{
			public readonly Command Cmd;
			public readonly ManualResetEvent ImIdle;
			public readonly ManualResetEvent IsEveryBodyIdle;
			public object State;

			public ThreadState(Command cmd, ManualResetEvent isEveryBodyIdle)
			{
				Cmd = cmd;
				ImIdle = new ManualResetEvent(false);
				IsEveryBodyIdle = isEveryBodyIdle;
			}
		}

		#endregion Fields

		#region Methods

		/// <summary>
		/// Does nothing while no manager exists. Otherwise it disposes the current manager and
		/// builds a fresh one from the store's configuration, all under the manager lock so no
		/// other thread sees it half-replaced.
		/// </summary>
		public virtual void ResetContentManager()
		{
			lock (_contentsManagerLock)
			{
				if (_contentsManager != null)
				{
					(_contentsManager as IDisposable).Dispose();
					_contentsManager = null;
					InitContentsManager();
				}
			}
		}

		/// <summary>
		/// An existing manager only has its network configuration refreshed from the store. A new
		/// one gets its configuration from the store plus option values, its Location parsed by
		/// name from the store's location, and its SiteRead forwarded. From then on the store holds
		/// a wrapper around the manager's configuration.
		/// </summary>
		protected void InitContentsManager()
		{
			lock (_contentsManagerLock)
			{
				if (_contentsManager != null)
				{
					// Refreshing from the store's configuration picks up values that
					// CheckPermissions has set on it since the manager was built.
					_contentsManager.NetworkConfiguration = ((SPS2003InfoStore)InfoStore).NetworkConfiguration.GetManagerNetworkConfiguration();
				}
				else
				{
					SPS2003NetworkConfigurationWrapper networkConfiguration = ((SPS2003InfoStore)InfoStore).NetworkConfiguration;
					SPS2003NetworkConfiguration managerNetworkConfig =
						((SPS2003InfoStore)InfoStore).NetworkConfiguration.GetManagerNetworkConfiguration();
					// Enum.Parse by name needs a LookupToChoice member with the same name as the
					// option value; otherwise it throws ArgumentException. The same holds for the
					// Location parse below.
					managerNetworkConfig.LookupToChoiceHandling = (LookupToChoice)Enum.Parse(typeof(LookupToChoice),
						Options.OptionAutoFixLookup.ToString());

					managerNetworkConfig.ReadADUsersAndGroups = Options.OptionReadADUsersAndGroup;
					managerNetworkConfig.DoNotReadDisabledUsers = Options.OptionDoNotReadDisabledUsers;
					managerNetworkConfig.GetRootSitesTimeout = Options.OptionTimeOut;
					_contentsManager = CreateContentsManager(managerNetworkConfig);
					_contentsManager.Location = (Location) Enum.Parse(typeof (Location), InfoStore.Location.ToString());
					// The store keeps this wrapper from now on, which is the object
					// CheckPermissions reads back after calling this method.
					SPS2003NetworkConfigurationWrapper clonedNetworkConfig = new SPS2003NetworkConfigurationWrapper(_contentsManager.NetworkConfiguration);
					((SPS2003InfoStore)InfoStore).SetNetworkConfiguration(clonedNetworkConfig);
					_contentsManager.SiteRead += ContentsManager_SiteRead;
					_contentsManager.ExecutionReport = this.ExecutionReport;
				}
			}
		}

		/// <summary>
		/// A failure here is only logged, so a retry goes on without default resources.
		/// </summary>
		private void InitContentsManagersDefaultResources()
		{
			try
			{
				_contentsManager.LoadDefaultResources();
			}
			catch (Exception exception)
			{
				Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving resources.", exception);
			}
		}

		/// <summary>
		/// Returns the virtual servers collected so far, or null once a stop is signalled. Progress
		/// is reset to zero, and the queue is seeded either by a full InitializeReader or, when
		/// earlier items were skipped, by moving them into a new work queue. The worker pool then
		/// drains it. _spsVirtualServers is not cleared here, so a replay also returns the servers
		/// of the first read.
		/// </summary>
		private IRootCompositeInfoItem[] ReadPendingItems()
		{
			// SetPropertyExtraDataFromManagerProperty writes conversion failures to the
			// ConversionErrors log, which is routed to its own file here.
			Log.SetSeparateLogFile("ConversionErrors", "ConversionErrors");
			_psiTick = 0;
			_psiRange = 0;

			Command cmd = CommandManager.ThreadCommand;

			if (cmd != null && _psiRange >= 0 && _psiRange <= 1)
				if (cmd.RequiresProgressStatusIndicator)
					cmd.CurrentSubIndicator.Update(_psiRange, "Connecting to " + ServerName + "...");

			if (cmd != null && cmd.RequiresProgressStatusIndicator)
				if (cmd.CurrentSubIndicator.StopSignaled)
					return (null);

			using (Stoppers.StartStopper("ConcreteReadAll"))
			{
				#region Step 3: Read to cache

				// The skipped queue is emptied after copying, so items that fail again in this
				// pass are collected afresh.
				if (_skippedSpsItems.Count == 0)
				{
					InitializeReader();
				}
				else
				{
					_loadedSpsItems = new Queue<InfoItem>(_skippedSpsItems);
					_skippedSpsItems.Clear();
				}
				if (cmd != null && cmd.RequiresProgressStatusIndicator)
					if (cmd.CurrentSubIndicator.StopSignaled)
						return (null);

				// Blocks until every worker is idle at the same moment or a stop has been handled.
				LoadSpsItemsAsynch();
				#endregion
			}
			Stoppers.DumpStatisticsToLog();
			if (cmd != null && cmd.RequiresProgressStatusIndicator)
				if (cmd.CurrentSubIndicator.StopSignaled)
					return (null);
			return (_spsVirtualServers.Cast<IRootCompositeInfoItem>().ToArray());
		}

		/// <summary>
		/// Reads from the Source. This method is overridden, so if you need to read custom items, you need to implement the method as follows:
		/// 
		/// protected override IRootCompositeInfoItem[] ConcreteReadAll()
		/// {
		///		IRootCompositeInfoItem[] result;
		///		result = Base.ConcreteReadAll();
		///		execution task to read your custom data (ports, databases, etc)
		///		return (result);
		/// }
		/// 
		/// </summary>
		protected override IRootCompositeInfoItem[] ConcreteReadAll()
		{
			Command cmd = CommandManager.ThreadCommand;

			// A stop during reading returns the servers read so far without waiting for Active
			// Directory or adding its entities.
			IRootCompositeInfoItem[] readItems = ReadPendingItems();
			if (cmd != null && cmd.RequiresProgressStatusIndicator)
				if (cmd.CurrentSubIndicator.StopSignaled)
					return (readItems);

			// The wait happens only while the asynchronous fetch is active and reading from Active
			// Directory is enabled; otherwise whatever entities have already arrived are used.
			if (_trustedDomainAdEntities.IsActive)
			{
				if (Options.OptionReadFromAD != ReadADSecurityEnum.None) {
					if (ExecutionReport != null) {
						ExecutionReport.AddEntry("Waiting to finish reading from Active Directory");
					}
					_trustedDomainAdEntities.Wait();
				}
			}

			_trustedDomainAdEntities.Reset();
			Log.WriteLine(LogLevel.Message, LogName, "No. of entities obtained from All Trusted Domain: ", _trustedDomainAdEntities.Count);
			// Only entries that are SecurityEntity instances can be added to store security; the
			// others are logged and left out.
			foreach (KeyValuePair<string, IADSecurityEntity> adEntity in _trustedDomainAdEntities)
			{
				IADSecurityEntity entity = adEntity.Value;

				if (!(entity is SecurityEntity))
				{
					Log.WriteLine(LogLevel.High, LogName, "The entity '{0}' is not added to export from Deployer", entity.Name);
					continue;
				}
				InfoStore.InfoStoreSecurity.AddEntity((SecurityEntity)entity);
			}
			Log.WriteLine(LogLevel.Message, LogName, "No. of entities added to export from Deployer:", InfoStore.InfoStoreSecurity.Entities.Count);

			// Connection details are logged only for a source store.
			if (InfoStore.Location == InfoStoreLocation.Source)
				Log.WriteLine(LogLevel.Message, "Getting connection details", SystemInformation.GetConnectionDetails());

			if (ExecutionReport != null) {
				ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Finished reading from SharePoint");
			}

			return (readItems);
		}

		/// <summary>
		/// Starts OptionNetworkUsage pooled workers and polls every 2.5 seconds until all their
		/// idle events are set at once; WaitAll accepts at most 64 handles. On a stop signal it
		/// aborts the command's other live threads. Setting isEveryBodyIdle at the end makes each
		/// worker leave its loop.
		/// </summary>
		private void LoadSpsItemsAsynch()
		{
			if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
				pauseAndResume.WaitOne();

			int numberOfThreads = Options.OptionNetworkUsage;
			List<ManualResetEvent> imIdles = new List<ManualResetEvent>(numberOfThreads);
			Command cmd = CommandManager.ThreadCommand;

			ManualResetEvent isEveryBodyIdle = new ManualResetEvent(false);
			// The pause object waits on its own event, which is open unless a pause is in effect.
			ManualResetEvent pauseEvent = new ManualResetEvent(!Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused);
			// Installed before the workers start, and each worker installs it again, so the
			// coordinator and the workers wait on one event.
			pauseAndResume.SetMRE(pauseEvent);

			// Each worker gets its own idle event but shares the end signal and the pause event.
			for (int i = 0; i < numberOfThreads; i++)
			{
				ThreadState state = new ThreadState(cmd, isEveryBodyIdle);
				state.State = pauseEvent;
				ThreadPool.QueueUserWorkItem(LoadSpsItems, state);

				imIdles.Add(state.ImIdle);
			}

			WaitHandle[] unThreadManaged = imIdles.ToArray();
			// WaitAll succeeds only when every worker is idle at the same instant. A worker that
			// picks up newly queued work resets its event, so the loop continues while any worker
			// is still busy.
			while (!WaitHandle.WaitAll(unThreadManaged, 2500, false))
			{
				if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
					pauseAndResume.WaitOne();

				if (cmd.RequiresProgressStatusIndicator)
					if (cmd.CurrentSubIndicator.StopSignaled)
					{
						// On a stop, every live thread tied to the command other than this one is
						// aborted and unregistered.
						foreach (Thread thread in CommandManager.GetCommandThreads(cmd))
						{
							if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
								pauseAndResume.WaitOne();

							if (thread != Thread.CurrentThread && thread.IsAlive)
							{
								thread.Abort();
								CommandManager.RemoveCommandThread(cmd, thread);
							}
						}
					}
			}

			// Once all workers are idle, this ends their outer loops; each leaves within its 100
			// ms poll.
			isEveryBodyIdle.Set();
		}

		/// <summary>
		/// Worker body. AssociateCommandToThread must come first, because ReadSpsItemsChildren and
		/// the Get methods read CommandManager.ThreadCommand on this thread. The worker drains the
		/// queue, marks itself idle in finally after each pass and polls the end signal every 100
		/// ms; while the queue is empty it stays idle.
		/// </summary>
		private void LoadSpsItems(Object state)
		{
			ThreadState threadState = (ThreadState)state;

			try
			{
				threadState.Cmd.AssociateCommandToThread();
				pauseAndResume.SetMRE((ManualResetEvent)threadState.State);

				while (!threadState.IsEveryBodyIdle.WaitOne(100, false))
				{
					try
					{
						if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
							pauseAndResume.WaitOne();

						// Count is read without the lock, so another worker may take the last item
						// first. ReadSpsItemsChildren then gets null, no branch matches, and
						// nothing is requeued.
						while (_loadedSpsItems.Count > 0)
						{
							if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
								pauseAndResume.WaitOne();

							// Marked busy before the item is taken, so the coordinator does not
							// see this worker idle while the item may still enqueue children.
							threadState.ImIdle.Reset();

							if (threadState.Cmd.RequiresProgressStatusIndicator)
								if (threadState.Cmd.CurrentSubIndicator.StopSignaled)
								{
									threadState.ImIdle.Set();
									return;
								}

							ReadSpsItemsChildren();

							// Once a virtual server has been read, the target URL is cleared after
							// every item, so GetSubItems falls back to the current list URL for
							// immediate-child folders.
							if (this._reloadedSite)
								_reloadedFolderUrl = string.Empty;
						}
					}
					catch (ThreadInterruptedException)
					{
						// An interrupt marks the worker idle and is rethrown to the outer handler,
						// which ends the worker; any other exception is dropped and the loop
						// carries on.
						threadState.ImIdle.Set();
						throw;
					}
					catch
					{
						// swallow exceptions 
					}
					finally
					{
						threadState.ImIdle.Set();
					}
				}
			}
			catch (ThreadInterruptedException)
			{
			}
			finally
			{
				threadState.ImIdle.Set();
			}
		}

		/// <summary>
		/// Re-reads the given items. Any copy already present is removed from the store, its parent
		/// is queued and read on this thread filtered to the item's URL, and whatever that read
		/// queues is moved to _skippedSpsItems. ReadPendingItems then expands those through the
		/// worker pool. A failed lite permission check clears the migration error type and returns
		/// without reading.
		/// </summary>
		protected override void ConcreteRetryReadingItem(IEnumerable<CompositeInfoItem> compositeItems)
		{
			InitContentsManager();
			if (!CheckPermissions(true))
			{
				AutoMigration.ErrorType = MigrationErrorType.None;
				return;
			}
			InitContentsManagersDefaultResources();
			UpdateLanguages();
			foreach (CompositeInfoItem inItem in compositeItems)
			{
				if (inItem == null)
					continue;
				#region Step 1: Remove from cache existed different spec' items
				// Requires a parent. The whole item is removed when the store allows it; otherwise
				// each item the composite enumerates is removed one at a time.
				if (inItem.Parent.Children[inItem.Url] != null)
				{
					if (InfoStore.CanRemoveItem(inItem))
					{
						InfoStore.RemoveItem(inItem);
					}
					else
					{
						foreach (InfoItem item in inItem)
						{
							InfoStore.RemoveItem(item);
						}
					}
					SPS2003InfoStore.RemoveDeletedItemAfterCommit(inItem);
				}
				#endregion
				// The parent is queued so that the next ReadSpsItemsChildren call re-reads it,
				// limited to this item's URL.
				_loadedSpsItems.Enqueue(inItem.Parent);

				string url;
				#region Step 3: Read specific items

				// EncodedAbsUrl is unescaped when present, so a%20b becomes a b; otherwise the
				// store URL is used.
				if (inItem.Properties["EncodedAbsUrl"] != null)
					url = Uri.UnescapeDataString(inItem.Properties["EncodedAbsUrl"].ToString());
				else
					url = inItem.Url;

				// What this targeted read queues is moved to _skippedSpsItems, so ReadPendingItems
				// below replays it instead of reinitialising.
				ReadSpsItemsChildren(url);
				while (_loadedSpsItems.Count > 0)
					_skippedSpsItems.Enqueue(_loadedSpsItems.Dequeue());
				#endregion
			}

			// The worker pool runs only when the targeted reads queued children; otherwise no
			// further reading happens.
			if (_skippedSpsItems.Count > 0)
				ReadPendingItems();

			if (_trustedDomainAdEntities.IsActive)
			{
				if (Options.OptionReadFromAD != ReadADSecurityEnum.None) {
					if (ExecutionReport != null) {
						ExecutionReport.AddEntry("Waiting to finish reading from Active Directory");
					}
					_trustedDomainAdEntities.Wait();
				}
			}

			_trustedDomainAdEntities.Reset();
			// Same entity transfer as ConcreteReadAll, without logging the entities that are left
			// out.
			foreach (KeyValuePair<string, IADSecurityEntity> adEntity in _trustedDomainAdEntities)
			{
				IADSecurityEntity entity = adEntity.Value;

				if (entity is SecurityEntity)
					InfoStore.InfoStoreSecurity.AddEntity((SecurityEntity)entity);
			}
			if (InfoStore.Location == InfoStoreLocation.Source)
				Log.WriteLine(LogLevel.Message, "Getting connection details", SystemInformation.GetConnectionDetails());

			ReadingWithSuccess = true;
		}

		/// <summary>
		/// Looks up the server id of a broken site or list. A root site returns its RootSiteId, and
		/// a list returns the GUID found by URL among its parent site's lists. Any other site, or a
		/// list that is not found, gives Guid.Empty, which the callers reject. A lookup failure
		/// returns BadItemId instead of throwing; an item that is neither a site nor a list throws
		/// NotSupportedException.
		/// </summary>
		private Guid GetItemSpsId(InfoItem item)
		{
			if (!(item is SPS2003Site) && !(item is SPS2003BaseList))
				throw new NotSupportedException(item.GetType().Name);

			Guid result = Guid.Empty;
			try
			{
				if (item is SPS2003RootWss)
				{
					result = ((SPS2003RootWss)item).RootSiteId;
				}
				else if (item is SPS2003BaseList)
				{
					Site site = SPS2003Converter.GetSiteManager(((SPS2003Site) item.Parent));
					SPList list = _contentsManager.GetLists(site, Options.OptionReadHiddenList, String.Empty, false).GetListByUrl(item.Url);
					if (list != null) result = list.Guid;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Error, LogName, "Failed to get Guid for {0}", item.Url, ex);
				return Talnelio.Common.SPS2003Handler.Constants.BadItemId;
			}
			return (result);
		}

		/// <summary>
		/// Fills _trustedDomainAdEntities outside a full read. It seeds the special groups, signs
		/// in against the first configured virtual server, which must exist, and starts the
		/// asynchronous domain user fetch. A user name without @ gets the credential domain
		/// appended, so user with domain corp becomes user@corp.
		/// </summary>
		public void ReadUserAndGroup()
		{
			InitADEntities();
			InitContentsManager();
			SPS2003NetworkConfiguration cfg = this._contentsManager.NetworkConfiguration;
			string userName = cfg.SpsServerCredentials.UserName;
			string password = cfg.SpsServerCredentials.Password;
			string userDomainName = cfg.SpsServerCredentials.Domain;
			string serverUrl = cfg.VirtualServers[0].Url;
			if (!userName.Contains("@"))
			{
				userName = userName + "@" + userDomainName;
			}
			Admin.FedAuthLogin(serverUrl, userName, password);
			this._contentsManager.GetUsersOfDomainsAsync(_trustedDomainAdEntities);
		}

		/// <summary>
		/// Seeds the work queue for a full read: manager and resources, Active Directory fetches
		/// for a non-online source store, languages, templates per language, then one queued item
		/// per virtual server. The thread's command is used without a null check, so a command must
		/// be associated with the thread. A stop returns early with whatever has been queued so
		/// far.
		/// </summary>
		private void InitializeReader()
		{
			Command cmd = CommandManager.ThreadCommand;

			#region Step 1: Get Contents manager

			#region Initial read objects

			InitContentsManager();
			InitContentsManagersDefaultResources();

			#endregion

			// User and group data is collected only from a source store that is not treated as
			// online. The special groups are seeded and the sync time saved first, then the three
			// fetches run asynchronously into _trustedDomainAdEntities.
			if (InfoStore.Location == InfoStoreLocation.Source && !InfoStore.IsOnPremiseAsOnline)
			{
				InitADEntities();
				SaveUserGroupSyncDate();
				_contentsManager.GetUsersOfDomainsAsync(_trustedDomainAdEntities);
				_contentsManager.GetUsersOfMembershipProvidersAsync(_trustedDomainAdEntities);
				_contentsManager.ImportUsersFromXmlAsync(_trustedDomainAdEntities);
			}

			#endregion

			if (cmd.RequiresProgressStatusIndicator)
				if (cmd.CurrentSubIndicator.StopSignaled)
					return;

			#region Step 3: Read languages

			GetLanguages();

			#endregion

			#region Step 4: Read Default resources

			try
			{
				_contentsManager.LoadDefaultResources();
			}
			catch (Exception exception)
			{
				Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving resources.", exception);
			}

			#endregion

			if (cmd.RequiresProgressStatusIndicator)
				if (cmd.CurrentSubIndicator.StopSignaled)
					return;

			if (cmd.RequiresProgressStatusIndicator)
				if (cmd.CurrentSubIndicator.StopSignaled)
					return;

			#region Step 6: Read site templates

			Stopwatch sw = new Stopwatch();
			sw.Start();

			// Templates are read only for languages already in the store, which GetLanguages has
			// just filled.
			foreach (SPS2003Language lang in ((SPS2003InfoStore)InfoStore).LanguageCollection)
			{
				if (cmd.RequiresProgressStatusIndicator)
					if (cmd.CurrentSubIndicator.StopSignaled)
						return;
				uint languageId = (uint)lang.LanguageId;
				GetTemplates(languageId);
			}

			sw.Stop();
			Log.WriteLine(LogLevel.High, LogName, "Reading templates took '{0}'", sw.Elapsed);

			#endregion

			if (cmd.RequiresProgressStatusIndicator)
				if (cmd.CurrentSubIndicator.StopSignaled)
					return;

			if (cmd.RequiresProgressStatusIndicator)
				if (cmd.CurrentSubIndicator.StopSignaled)
					return;

			#region Step 9: Read root sites

			if (cmd.RequiresProgressStatusIndicator)
				if (cmd.CurrentSubIndicator.StopSignaled)
					return;

			// Progress: 0.09 is added now, and each root site read adds 0.9 / (sites + 1). For
			// example, with 9 sites in all the tick is 0.09, so after all nine the bar reaches
			// 0.09 + 0.81 = 0.90.
			int totalSites = VirtualServers.Sum(vs => vs.SiteCount);
			_psiTick = 0.9 / (totalSites + 1);
			_psiRange += 0.09;

			var listRSites = new List<SPS2003VirtualServer>();
			foreach (Talnelio.Common.SPS2003Handler.VirtualServer vs in VirtualServers)
			{
				if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
					pauseAndResume.WaitOne();

				if (cmd.RequiresProgressStatusIndicator)
					if (cmd.CurrentSubIndicator.StopSignaled)
						return;

				// Each virtual server becomes a store item, queued as a first-level work item and
				// recorded for the result.
				SPS2003VirtualServer spsVirtualServer = new SPS2003VirtualServer((SPS2003InfoStore)this.InfoStore, vs);
				_loadedSpsItems.Enqueue(spsVirtualServer);
				if (VerboseLogging)
					this.LogReadItem(spsVirtualServer);
				listRSites.Add(spsVirtualServer);
				_spsVirtualServers.Add(spsVirtualServer);
				if (_psiRange >= 0 && _psiRange <= 1)
					if (cmd.RequiresProgressStatusIndicator)
						cmd.CurrentSubIndicator.Update(_psiRange, "Reading items...");
			}
			#endregion
		}

		/// <summary>
		/// Records the time of this user and group collection in SecurityInfo.xml in the project
		/// folder, as a LastSyncDateTime element under Data. The time is local, in the current
		/// culture's default format, and any earlier file is deleted first.
		/// </summary>
		private void SaveUserGroupSyncDate()
		{
			string infoProjectFolder = this._infoStore.InfoProject.ProjectFolder;
			string xmlFileName = "SecurityInfo.xml";
			string filePath = Path.Combine(infoProjectFolder, xmlFileName);

			if (File.Exists(filePath))
				File.Delete(filePath);

			XDocument xdoc = new XDocument(
						   new XElement("Data",
									   new XElement("LastSyncDateTime", System.DateTime.Now.ToString())));
			xdoc.Save(filePath);
		}

		/// <summary>
		/// Starts the entity set afresh with the special groups from ADServices, so the
		/// asynchronous fetches add to a known base.
		/// </summary>
		private void InitADEntities()
		{
			if (_trustedDomainAdEntities.Count > 0)
				_trustedDomainAdEntities.Clear();

			foreach (IADSecurityEntity group in ADServices.GetSpecialGroups())
			{
				_trustedDomainAdEntities.Add(group);
			}
		}

		/// <summary>
		/// Takes one item from the shared queue and reads its children. A virtual server goes
		/// through GetRootSites, a site through GetSiteSubItems, and a document library or folder
		/// through GetSubItems. A false result parks the item in _skippedSpsItems, while an item of
		/// any other type, or none at all, is neither read nor parked. Each root site processed
		/// advances progress by one tick.
		/// </summary>
		private void ReadSpsItemsChildren(string specificItemUrl = null)
		{
			if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
				pauseAndResume.WaitOne();

			Command cmd = CommandManager.ThreadCommand;

			if (cmd.RequiresProgressStatusIndicator)
				if (cmd.CurrentSubIndicator.StopSignaled)
					return;

			// The first targeted URL stays in force until a worker clears it, so a later call
			// cannot overwrite an active retry target.
			if (String.IsNullOrEmpty(_reloadedFolderUrl)) {
				_reloadedFolderUrl = specificItemUrl;
			}

			InfoItem sps2003Item = null;
			lock (_loadedSpsItems)
			{
				if (_loadedSpsItems.Count > 0)
					sps2003Item = _loadedSpsItems.Dequeue();
			}

			#region Step 4.1: Read items

			bool readSuccessfully = false;
			bool readNotSuccessfully = false;

			if (sps2003Item is SPS2003VirtualServer)
			{
				readSuccessfully = GetRootSites((SPS2003VirtualServer)sps2003Item, specificItemUrl);
				// Turns on clearing of the retry target after each item in the worker loop.
				_reloadedSite = true;
			}
			else if (sps2003Item is SPS2003Site)
				readSuccessfully = GetSiteSubItems((SPS2003Site)sps2003Item, specificItemUrl);
			else if (sps2003Item is SPS2003DocumentLibrary)
			{
				int foldCount = 0, fileCount = 0;
				var library = (SPS2003BaseList)sps2003Item;
				// Re-arms the threshold warning for this library. Folders read later from the
				// queue keep adding to the same counters, since GetSubItems counts by the list's
				// GUID.
				ResetListViewThresholdForList(library.Guid);
				// The library serves as both list and folder, so GetSubItems reads its root level.
				readSuccessfully = GetSubItems(library, (SPS2003BaseList)sps2003Item, specificItemUrl);
				string nameList = library.Name;
				// Counts the folders and files among the library's children after the read, for
				// the log line only.
				foreach (var item in library.Children)
				{
					if (item is SPS2003Folder)
						foldCount += 1;
					else if (item is SPS2003File)
						fileCount += 1;
				}
				Log.WriteLine(LogLevel.High, LogName, "The count available  ListName : " + nameList + " Folder : " + foldCount + " File : " + fileCount);
			}
			else if (sps2003Item is SPS2003Folder)
				readSuccessfully = GetSubItems(((SPS2003Folder)sps2003Item).GetParentList(), (SPS2003Folder)sps2003Item, specificItemUrl);
			else
				readNotSuccessfully = true;

			// readNotSuccessfully marks the no-match case, which keeps unknown or missing items
			// out of the skipped queue.
			if (!readSuccessfully && !readNotSuccessfully)
				lock (_skippedSpsItems)
					_skippedSpsItems.Enqueue(sps2003Item);

			// Progress moves only for root sites, matching the per-site tick set in
			// InitializeReader.
			if (sps2003Item is ISPS2003RootSite)
			{
				_psiRange += _psiTick;
				if (_psiRange >= 0 && _psiRange <= 1)
					if (cmd.RequiresProgressStatusIndicator)
						cmd.CurrentSubIndicator.Update(_psiRange, "Reading items...");
			}

			#endregion
		}

		/// <summary>
		/// Locked enqueue used while workers run; the seeding code in InitializeReader and
		/// ConcreteRetryReadingItem enqueues directly.
		/// </summary>
		private void EnqueueLoadedItem(InfoItem item)
		{
			lock (_loadedSpsItems)
			{
				_loadedSpsItems.Enqueue(item);
			}
		}

		/// <summary>
		/// Sets both counters for the list to zero. IncreaseAndWarnListViewThreshold only adds to
		/// lists that have an entry, so this also turns counting on for the list.
		/// </summary>
		private void ResetListViewThresholdForList(Guid guid)
		{
			_listItemCountDict[guid] = 0;
			_uniqueRoleListItemCountDict[guid] = 0;
		}

		/// <summary>
		/// Adds a batch's counts and warns once a total passes 5,000. For example, batches of 3,000
		/// and 2,500 items give 5,500: one warning is written and the entry removed, so later
		/// batches of the same list add nothing until the list is reset.
		/// </summary>
		private void IncreaseAndWarnListViewThreshold(Guid guid, string listName, long itemCount, long uniqueRoleItemCount)
		{
			long countValue;

			if (_listItemCountDict.TryGetValue(guid, out countValue))
			{
				var totalItemsCount = countValue + itemCount;
				_listItemCountDict[guid] = totalItemsCount;
				if (totalItemsCount > 5000)
				{
					ExecutionReport?.ERWarning("The number of items({0:N0}) in the list exceeds the list view threshold, which is 5,000 items. ListName:'{1}'", totalItemsCount, listName);
					_listItemCountDict.Remove(guid);
				}
			}

			if (_uniqueRoleListItemCountDict.TryGetValue(guid, out countValue))
			{
				var totalUniqueItemsCount = countValue + uniqueRoleItemCount;
				_uniqueRoleListItemCountDict[guid] = totalUniqueItemsCount;
				if (totalUniqueItemsCount > 5000)
				{
					ExecutionReport?.ERWarning("The number of uniquely permissioned items ({0}+) in the list exceeds the general SharePoint limit of 5000. ListName:'{1}'", totalUniqueItemsCount,
						listName);
					_uniqueRoleListItemCountDict.Remove(guid);
				}
			}
		}

		/// <summary>
		/// These overloads wrap a single site in a collection and use the reader's own store when
		/// none is given.
		/// </summary>
		public bool IsRootSiteAlreadyConnected(Site site)
		{
			SiteCollection sc = new SiteCollection(site);
			return this.IsRootSiteAlreadyConnected(sc);
		}

		public static bool IsRootSiteAlreadyConnected(Site site, SPS2003InfoStore infoStore)
		{
			return (IsRootSiteAlreadyConnected(new SiteCollection(site), infoStore));
		}

		private bool IsRootSiteAlreadyConnected(SiteCollection sites)
		{
			return (IsRootSiteAlreadyConnected(sites, (SPS2003InfoStore)InfoStore));
		}

		/// <summary>
		/// True when another store of the project on the same farm already holds a non-broken root
		/// site with one of these sites' RootSiteIds. For a target store the counterpart is sought
		/// among source stores, otherwise among target stores, trying the types in the order below
		/// and taking the first found. Sites are keyed by RootSiteId, so two non-bad sites sharing
		/// one make ToDictionary throw.
		/// </summary>
		private static bool IsRootSiteAlreadyConnected(SiteCollection sites, SPS2003InfoStore infoStore)
		{
			Dictionary<Guid, Site> rootSiteIdToSite = sites.GetNonBadSites.ToDictionary(site => site.RootSiteId);

			InfoStore sps2003SourceInfoStore;
			if (infoStore.Location == InfoStoreLocation.Target)
			{
				sps2003SourceInfoStore = infoStore.InfoProject.GetInfoStoreByType(typeof(SPS2003InfoStore).Name, InfoStoreLocation.Source);
				if (sps2003SourceInfoStore == null) { sps2003SourceInfoStore = infoStore.InfoProject.GetInfoStoreByType(typeof(SPS2007InfoStore).Name, InfoStoreLocation.Source); }
				if (sps2003SourceInfoStore == null) { sps2003SourceInfoStore = infoStore.InfoProject.GetInfoStoreByType(typeof(SPS2010InfoStore).Name, InfoStoreLocation.Source); }
				if (sps2003SourceInfoStore == null) { sps2003SourceInfoStore = infoStore.InfoProject.GetInfoStoreByType(typeof(SPS2013InfoStore).Name, InfoStoreLocation.Source); }
				if (sps2003SourceInfoStore == null) { sps2003SourceInfoStore = infoStore.InfoProject.GetInfoStoreByType(typeof(SPRemoteInfoStore).Name, InfoStoreLocation.Source); }
				if (sps2003SourceInfoStore == null) { sps2003SourceInfoStore = infoStore.InfoProject.GetInfoStoreByType(typeof(SPS2013OnlineInfoStore).Name, InfoStoreLocation.Source); }
			}
			else
			{
				sps2003SourceInfoStore = infoStore.InfoProject.GetInfoStoreByType(typeof(SPS2003InfoStore).Name, InfoStoreLocation.Target);
				if (sps2003SourceInfoStore == null) { sps2003SourceInfoStore = infoStore.InfoProject.GetInfoStoreByType(typeof(SPS2007InfoStore).Name, InfoStoreLocation.Target); }
				if (sps2003SourceInfoStore == null) { sps2003SourceInfoStore = infoStore.InfoProject.GetInfoStoreByType(typeof(SPS2010InfoStore).Name, InfoStoreLocation.Target); }
				if (sps2003SourceInfoStore == null) { sps2003SourceInfoStore = infoStore.InfoProject.GetInfoStoreByType(typeof(SPS2013InfoStore).Name, InfoStoreLocation.Target); }
				if (sps2003SourceInfoStore == null) { sps2003SourceInfoStore = infoStore.InfoProject.GetInfoStoreByType(typeof(SPRemoteInfoStore).Name, InfoStoreLocation.Target); }
				if (sps2003SourceInfoStore == null) { sps2003SourceInfoStore = infoStore.InfoProject.GetInfoStoreByType(typeof(SPS2013OnlineInfoStore).Name, InfoStoreLocation.Target); }
			}

			if (sps2003SourceInfoStore == null)
				return (false);

			// This store's network configuration must be set; the counterpart's may be missing,
			// which leaves its values null.
			string sourceSqlServer = infoStore.NetworkConfiguration.ConfigDBSQLServerInstance;
			string targetSqlServer = null;
			if (((SPS2003InfoStore)sps2003SourceInfoStore).NetworkConfiguration != null)
				targetSqlServer = ((SPS2003InfoStore)sps2003SourceInfoStore).NetworkConfiguration.ConfigDBSQLServerInstance;

			bool isConnectedToSameFarm = false;
			// Same farm means the same configuration database server, compared ignoring case; when
			// neither store has one, the cluster IP addresses are compared instead. If only one
			// store has a SQL server, or a store has no cluster IP, the farms are treated as different.
			if (sourceSqlServer != null && targetSqlServer != null)
				isConnectedToSameFarm = (string.Compare(sourceSqlServer, targetSqlServer, true) == 0);
			else if (sourceSqlServer == null && targetSqlServer == null)
			{
				IPAddress sourceClusterIp = infoStore.NetworkConfiguration.SPS2003ClusterIP;
				IPAddress targetClusterIp = null;
				if (((SPS2003InfoStore)sps2003SourceInfoStore).NetworkConfiguration != null)
					targetClusterIp = ((SPS2003InfoStore)sps2003SourceInfoStore).NetworkConfiguration.SPS2003ClusterIP;

				isConnectedToSameFarm = sourceClusterIp != null && sourceClusterIp.Equals(targetClusterIp);
			}

			if (!isConnectedToSameFarm)
				return (false);

			// Only root sites directly under the counterpart's virtual servers are compared, not
			// subsites.
			SPS2003VirtualServer[] targetVirtualServers = sps2003SourceInfoStore.Roots.OfType<SPS2003VirtualServer>().ToArray();
			foreach (SPS2003VirtualServer targetVirtualServer in targetVirtualServers)
			{
				if (targetVirtualServer.Children.OfType<SPS2003Site>().Where(site => (site is ISPS2003RootSite && !site.IsBroken)).
						Any(site => rootSiteIdToSite.ContainsKey(((ISPS2003RootSite)site).RootSiteId)))
				{
					return (true);
				}
			}

			return (false);
		}

		/// <summary>
		/// Adds every language the server reports to the store. A failure is reported as a warning,
		/// and then no language is added.
		/// </summary>
		private void GetLanguages()
		{
			SPLanguage[] languages;

			try
			{
				if (ExecutionReport != null) {
					ExecutionReport.AddEntry(ExecutionReportEntryType.Information, "Reading Languages...");
				}

				languages = _contentsManager.GetLanguages();
			}
			catch (Exception ex)
			{
				if (ExecutionReport != null) {
					ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retrieving Languages: {0}", ex.Message, ex);
				}

				Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Languages", ex);
				return;
			}

			foreach (SPLanguage language in languages)
			{
				SPS2003Language spsLanguage = new SPS2003Language(language.LCID, language.Name);
				((SPS2003InfoStore)InfoStore).AddLanguage(spsLanguage);
			}
		}

		/// <summary>
		/// Retry variant of GetLanguages: it adds only languages whose LCID the store does not have
		/// yet, so repeated calls do not duplicate entries.
		/// </summary>
		private void UpdateLanguages()
		{
			SPLanguage[] languages;

			try
			{
				if (ExecutionReport != null) {
					ExecutionReport.AddEntry(ExecutionReportEntryType.Information, "Looking for new Site Languages...");
				}

				languages = _contentsManager.GetLanguages();
			}
			catch (Exception ex)
			{
				if (ExecutionReport != null) {
					ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed to retrieve new Site Languages: {0}", ex.Message, ex);
				}

				Log.WriteLine(LogLevel.Error, LogName, "Failed to retrieve new Site Languages", ex);
				return;
			}

			IEnumerable<SPS2003Language> existingLanguages = ((SPS2003InfoStore)InfoStore).LanguageCollection;
			foreach (SPLanguage language in languages)
			{
				SPS2003Language existingLanguage = existingLanguages.FirstOrDefault(i => i.LanguageId == language.LCID);
				if (existingLanguage == null)
				{
					SPS2003Language spsLanguage = new SPS2003Language(language.LCID, language.Name);
					((SPS2003InfoStore)InfoStore).AddLanguage(spsLanguage);
				}
			}
		}

		protected void GetBlockedExtensions()
		{
			try
			{
				if (ExecutionReport != null) {
					ExecutionReport.AddEntry(ExecutionReportEntryType.Information, "Reading blocked extensions...");
				}

				//get blocked file extensions for all virtual servers
				Dictionary<string, string[]> blacklist = _contentsManager.GetBlockedFileExtensions();

				foreach (SPS2003VirtualServer vserver in InfoStore.Roots.OfType<SPS2003VirtualServer>())
				{
					#region VServer is not broken
					if (!(vserver.IsBroken))
					{
						try
						{
							if (blacklist.ContainsKey(vserver.Url + InfoStore.UrlSeparator))
								vserver.BlockedExtensions = blacklist[vserver.Url + InfoStore.UrlSeparator];
						}
						catch (Exception ex)
						{
							if (ExecutionReport != null) {
								ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retrieving blocked extensions for Virtual Server '{0}': {1}", vserver.Url, ex.Message);
							}

							Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving blocked extensions", ex);
						}
					}
					#endregion
				}
			}
			catch (Exception ex)
			{
				if (ExecutionReport != null) {
					ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retrieving blocked extensions: {0}", ex.Message);
				}

				Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving blocked extensions", ex);
			}
		}

		/// <summary>
		/// GetTemplates loads the site templates for one language into the store: a target store
		/// makes its new sites and lists from them.
		/// </summary>
		private void GetTemplates(uint languageId)
		{
			SPWebTemplateCollection spsTemplates;

			try
			{
				if (ExecutionReport != null) {
					ExecutionReport.AddEntry(ExecutionReportEntryType.Information, "Reading sites templates from Site Definitions for Language ID: '{0}'...", languageId);
				}

				// A failure to fetch templates for this language is warned about, and the language
				// is skipped.
				spsTemplates = _contentsManager.GetWebTemplates(languageId);
			}
			catch (Exception ex)
			{
				if (ExecutionReport != null) {
					ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retrieving templates", ex);
				}

				Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving templates", ex);
				return;
			}

			Command cmd = CommandManager.ThreadCommand;

			// Each template is converted on its own. A failure adds a warning, logs the error and
			// dumps the template as XML, and the loop goes on.
			foreach (SPWebTemplate template in spsTemplates)
			{
				try
				{
					if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
						pauseAndResume.WaitOne();

					if (cmd != null && cmd.RequiresProgressStatusIndicator)
						if (cmd.CurrentSubIndicator.StopSignaled)
							return;
					SPS2003SiteTemplate sps2003SiteTemplate = ManagerTemplateToSPSTemplate(template, languageId);
					// Null means the conversion failed and was already reported; such a template
					// is neither stored nor has its list templates read.
					if (sps2003SiteTemplate == null) continue;
					// List templates are gathered into a global site template before the site
					// template itself is added to the store.
					if (template.ListTemplates != null)
						GetListTemplates(template, (int)languageId);
					((SPS2003InfoStore)InfoStore).AddSiteTemplate(sps2003SiteTemplate);
				}
				catch (Exception ex)
				{
					if (ExecutionReport != null) {
						ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed processing template '{0}'. See log for details.", template.Name);
					}

					Log.WriteLine(LogLevel.Error, LogName, "Failed processing template '{0}'", template.Name, ex);
					// The dump has its own try because serialising the template can itself throw.
					try
					{
						Log.WriteLine(LogLevel.Message, LogName, "Dumping template: '{0}'", Utils.SerializeToXml(template));
					}
					catch (Exception exceptionInSerialize)
					{
						Log.WriteLine(LogLevel.Error, this.LogName, "Failed to dump template {0}, probably because SerializeSOAP has failed with exception", template.Name, exceptionInSerialize);
					}
				}
			}
		}

		/// <summary>
		/// Builds a store site template from a manager template. List configurations and list
		/// templates are merged and converted. A template with no list templates instead borrows
		/// those of the global site template already in the store for the same ID, configuration,
		/// name and language. Returns null, after a log entry and a warning, when that global
		/// template is missing or anything throws.
		/// </summary>
		private SPS2003SiteTemplate ManagerTemplateToSPSTemplate(SPWebTemplate managerTemplate, uint languageId)
		{
			var allLists = new ListTemplateCollection();

			if (managerTemplate.ListConfigurations != null)
				allLists.AddRange(managerTemplate.ListConfigurations);

			if (managerTemplate.ListTemplates != null)
				allLists.AddRange(managerTemplate.ListTemplates);

			var sptlCollection = new List<SPS2003SiteTemplateList>(ManagerListsToSPSLists(allLists));

			SPS2003SiteTemplate sps2003SiteTemplate;
			try
			{
				if (managerTemplate.ListTemplates == null || managerTemplate.ListTemplates.Count == 0)
				{
					var sps2003GlobalSiteTemplate = ((SPS2003InfoStore)(InfoStore)).GetGlobalSiteTemplate(
						managerTemplate.ID,
						managerTemplate.ConfigurationId, managerTemplate.Name,
						Guid.Empty, (int)languageId,
						true);
					if (sps2003GlobalSiteTemplate == null)
					{
						Log.WriteLine(LogLevel.Message, LogName, "Failed reading Site template. Template Repository is NULL. Name: {0} ({1})", managerTemplate.Title, managerTemplate.Name);
						if (ExecutionReport != null) {
							ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading Site template. Name: '{0}'", managerTemplate.Title);
						}

						return (null);
					}

					foreach (SPS2003ListTemplate spsListTemplate in sps2003GlobalSiteTemplate.Children.OfType<SPS2003ListTemplate>())
					{
						// Each borrowed list template is copied with its first children property
						// set and is marked as not being a list configuration.
						SPS2003SiteTemplateList listInfo = new SPS2003SiteTemplateList(spsListTemplate.Name, spsListTemplate.Title, spsListTemplate.DisplayName, spsListTemplate.RelativePath,
							spsListTemplate.ServerTemplate,
							spsListTemplate.BaseType, spsListTemplate.RootSiteOnly, spsListTemplate.ChildrenPropertySets[0], false, spsListTemplate.IsUnique, spsListTemplate.IsHidden,
							spsListTemplate.SupportFolders,
							spsListTemplate.CanSupportFolders, spsListTemplate.IsCatalog, spsListTemplate.EnableMinorVersion, spsListTemplate.EnableQuickLaunch, spsListTemplate.RequireCheckOut,
							(int)spsListTemplate.DraftVersionVisibility);
						listInfo.FeatureId = spsListTemplate.FeatureId;
						listInfo.SupportContentType = spsListTemplate.SupportContentType;
						listInfo.ContentTypesId = spsListTemplate.ContentTypesId;
						sptlCollection.Add(listInfo);
					}
				}

				// The hidden flag is passed as the inverse of IsVisible.
				sps2003SiteTemplate = new SPS2003SiteTemplate(managerTemplate.ID, managerTemplate.ConfigurationId,
					managerTemplate.Title, managerTemplate.Name, managerTemplate.IsUnique,
					managerTemplate.IsPortal, !managerTemplate.IsVisible, managerTemplate.ImageUrl,
					managerTemplate.IsCustom, languageId, sptlCollection.ToArray(), managerTemplate.AssociatedSiteFeatures);

				sps2003SiteTemplate.WebTemplateFeatureId = managerTemplate.WebTemplateFeatureId;
				sps2003SiteTemplate.ContentTypes = managerTemplate.ContentTypes;
				sps2003SiteTemplate.BaseTemplateName = managerTemplate.BaseTemplateName;
				sps2003SiteTemplate.WebFeatures = managerTemplate.WebFeatures;
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Message, LogName, "Failed reading Site template. Name: {0} ({1})", managerTemplate.Title, managerTemplate.Name, ex);
				if (ExecutionReport != null) {
					ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading Site template. Name: '{0}'", managerTemplate.Title);
				}

				return (null);
			}

			return (sps2003SiteTemplate);
		}

		/// <summary>
		/// Converts each manager list template into a site-template list entry. Its property set is
		/// built as a hidden template set, which CreatePropertySet shares with an equal existing
		/// template set. A template that throws is warned about, logged with an XML dump and left
		/// out, while the others still convert.
		/// </summary>
		private IEnumerable<SPS2003SiteTemplateList> ManagerListsToSPSLists(IEnumerable<ListTemplate> managerLists)
		{
			List<SPS2003SiteTemplateList> newLists = new List<SPS2003SiteTemplateList>();

			foreach (ListTemplate list in managerLists)
			{
				try
				{
					int compositeType = SPS2003InfoStore.CreatePropertySetCompositeType((int)list.BaseType, list.ServerTemplate);
					// Missing properties are only logged; conversion continues with a property set
					// built from no fields.
					if (list.Properties == null)
					{
						Log.WriteLine(LogLevel.Error, LogName, "List template '{0}' was read without properties", list.Name);
						Log.WriteLine(LogLevel.Message, LogName, "Dumping list template: '{0}'", Utils.SerializeToXml(list));
					}

					InfoItemPropertySet propertySet = CreatePropertySet(list.Properties, true, compositeType, true);
					// The URL is trimmed of separators and replaced by the title when nothing is
					// left. With separator /, /Lists/Tasks/ becomes Lists/Tasks, while null or /
					// gives the title.
					string listUrl = list.Url == null || list.Url.Trim(InfoStore.UrlSeparator).Length == 0 ? list.Title : list.Url.Trim(InfoStore.UrlSeparator);
					SPS2003SiteTemplateList listInfo = new SPS2003SiteTemplateList(list.Name, list.Title, list.DisplayName, listUrl, list.ServerTemplate,
						(int)list.BaseType, list.RootWebOnly, propertySet, list is TemplateListConfiguration, list.IsUnique, list.IsHidden, list.SupportFolderCreation,
						list.ServerTemplateCanCreateFolders, list.IsCatalog, list.EnableMinorVersion, list.OnQuickLaunch, list.RequireCheckout,
						list.DraftVersionVisibility);

					listInfo.AllowAttachments = list.EnableAttachments;
					listInfo.AllowMultipleResponses = list.AllowMultipleResponses;
					listInfo.ContentApproval = list.EnableModeration;
					listInfo.SupportsVersions = list.EnableVersioning;
					listInfo.CanBeDeleted = list.AllowDeletion;
					listInfo.FeatureId = list.FeatureId;
					listInfo.RequireCheckOut = list.RequireCheckout;
					listInfo.SupportContentType = list.SupportContentType;
					listInfo.DraftVersionVisibility = list.DraftVersionVisibility;
					listInfo.ContentTypesId = list.ContentTypesId;
					newLists.Add(listInfo);
				}
				catch (Exception ex)
				{
					if (ExecutionReport != null) {
						ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed processing list template '{0}'. See logs for details", list.Name);
					}

					Log.WriteLine(LogLevel.Error, LogName, "Failed processing list template '{0}'", list.Name, ex);
					Log.WriteLine(LogLevel.Message, LogName, "Dumping list template: '{0}'", Utils.SerializeToXml(list));
				}
			}

			return (newLists.ToArray());
		}

		/// <summary>
		/// Fetches each virtual server's root sites once per cache lifetime; lock(this) makes
		/// concurrent workers asking for the same server share a single fetch.
		/// CheckPermissions(bool) clears the cache.
		/// </summary>
		public SiteCollection GetRootSitesOfVirtualServer(Talnelio.Common.SPS2003Handler.VirtualServer vs)
		{
			SiteCollection res;

			lock (this)
			{
				if (!_virtualServersRootSitesCache.TryGetValue(vs.Url, out res))
				{
					res = _contentsManager.GetRootSitesLite(vs);
					_virtualServersRootSitesCache[vs.Url] = res;
				}
			}

			return (res);
		}

		/// <summary>
		/// Reads the root sites of one virtual server, limited by specificItemUrl for a retry. Each
		/// site becomes a home area or root web site item. Sites filtered out by RootSites, already
		/// loaded in a counterpart store of the same farm, or without a known language are created
		/// with BadItemId and not queued. Any site that throws is recorded as a bad placeholder and
		/// makes the method return false, which parks the server for another pass.
		/// </summary>
		private bool GetRootSites(SPS2003VirtualServer sps2003VServer, string specificItemUrl)
		{
			Talnelio.Common.SPS2003Handler.VirtualServer virtualServerManager;
			SiteCollection vsSitesCollection;
			try
			{
				// OneDrive and SharePoint Online stores get no progress entry; SPS2003 stores show
				// Virtual Server, and any other type shows Web Application.
				if (InfoStore.InfoStoreType != InfoStoreType.Onedrive &&
					InfoStore.InfoStoreType != InfoStoreType.SPS2013Online)
				{
					if (ExecutionReport != null)
					{
						ExecutionReport.AddEntry(ExecutionReportEntryType.Information, "Reading {0}: '{1}'...",
							InfoStore.InfoStoreType == InfoStoreType.SPS2003 ? "Virtual Server" : "Web Application",
							sps2003VServer.Name);
					}
				}

				// If the server or its root sites cannot be fetched, returning false parks the
				// virtual server in _skippedSpsItems.
				virtualServerManager = SPS2003Converter.GetVirtualServerManager(sps2003VServer);
				vsSitesCollection = GetRootSitesOfVirtualServer(virtualServerManager);
			}
			catch (Exception e)
			{
				Log.WriteLine(LogLevel.Error, LogName, "GetRootSites", e);
				return false;
			}

			bool readSuccessfully = true;
			Command cmd = CommandManager.ThreadCommand;

			// Resets a global option each time a virtual server is read.
			Options.OptionSelectedNodeIDName = new List<string>();

			// Stays false only when no site matched, which triggers the not-found warning for a
			// retry.
			bool isSiteFound = false;

			foreach (Talnelio.Common.SPS2003Handler.Site site in vsSitesCollection.GetSitesByUrl(specificItemUrl))
			{
				try
				{
					if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
						pauseAndResume.WaitOne();

					if (cmd != null && cmd.RequiresProgressStatusIndicator)
						if (cmd.CurrentSubIndicator.StopSignaled)
							return (false);

					isSiteFound = true;
					//Option skipSites
					bool isThisSiteOfSkip = false;
					if (RootSites != null)
					{
						isThisSiteOfSkip = (RootSites.GetSiteByUrl(site.Url) == null);
					}
					// The connected-store check runs only for sites not already skipped by
					// RootSites, and OptionOverrideReadSPSRestrictions turns it off.
					if (!Talnelio.Common.Options.OptionOverrideReadSPSRestrictions &&
						!isThisSiteOfSkip
						&& this.IsRootSiteAlreadyConnected(site))
					{
						isThisSiteOfSkip = true;
					}

					// The site's LCID is tried first, then its default language. If the store has
					// neither, the site is skipped with a warning because its language is
					// excluded.
					SPS2003Language spsLanguage = ((SPS2003InfoStore)InfoStore).GetLanguageById(site.Language.LCID);
					if (spsLanguage == null)
					{
						spsLanguage = ((SPS2003InfoStore)InfoStore).GetLanguageById(site.DefaultLanguageId);
						if (spsLanguage == null)
						{
							string excludedLanguageMessage = string.Format("Language LCID='{0}' of site '{1}' is excluded in Deployer option.", site.Language.LCID, site.Url);
							if (this.ExecutionReport != null)
							{
								this.ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, excludedLanguageMessage);
							}
							Log.WriteLine(LogLevel.Message, LogName, excludedLanguageMessage);
							isThisSiteOfSkip = true;
						}
					}

					if (cmd != null && cmd.RequiresProgressStatusIndicator)
						if (cmd.CurrentSubIndicator.StopSignaled)
							return (false);

					// A site already in the store is left as it is; a match that is a virtual
					// server does not count as an existing site.
					InfoItem foundItem = ((SPS2003InfoStore)InfoStore).GetInfoItemByUrlAndType(site.Url, typeof(SPS2003Site));
					if (foundItem != null && !(foundItem is SPS2003VirtualServer))
					{
						continue;
					}
					#region Continue if the root site will not be skipped
					if (isThisSiteOfSkip == false)
					{
						if (ExecutionReport != null) {
							ExecutionReport.AddEntry(ExecutionReportEntryType.Information, "Reading root Site: '{0}'...", site.Url);
						}

						// Full site details are loaded only for sites that will be read.
						_contentsManager.GetSite(site, false, ReadNavigation);
					}
					#endregion

					#region if area
					// Area sites become home areas with publishing infrastructure marked as
					// active.
					if (site is Talnelio.Common.SPS2003Handler.Area)
					{
						SPS2003HomeArea newSps2003Area = new SPS2003HomeArea(site.Url,
							site.Name,
							(SPS2003InfoStore)sps2003VServer.InfoStore,
							site.Url, site.Guid,
							string.Empty, string.Empty,
							sps2003VServer, spsLanguage);

						newSps2003Area.SiteDbName = site.SiteDbName;
						newSps2003Area.RootSiteId = site.RootSiteId;
						newSps2003Area.TemplateId = site.TemplateId;
						newSps2003Area.IsSPS2003PortalArea = site.IsSPS2003PortalArea;
						newSps2003Area.TimeZone = site.TimeZone;
						newSps2003Area.WelcomePageUrl = site.WelcomePageUrl;
						newSps2003Area.IsPublishingInfrastructureActivated = true;
						// A locale the store lacks is added, named from CultureInfo when the
						// server gives no name; for example, LCID 1033 becomes English (United
						// States). LCID 0 leaves the locale unset.
						if ((site.Locale != null) && (site.Locale.LCID != 0))
						{
							SPS2003Language foundLanguage = ((SPS2003InfoStore)sps2003VServer.InfoStore).GetLanguageById(site.Locale.LCID);
							if (foundLanguage == null)
							{
								string name = site.Locale.Name;
								if (string.IsNullOrEmpty(name))
									name = System.Globalization.CultureInfo.GetCultureInfo(site.Locale.LCID).DisplayName;
								foundLanguage = new SPS2003Language(site.Locale.LCID, name);
								((SPS2003InfoStore)InfoStore).AddLanguage(foundLanguage);
							}

							newSps2003Area.Locale = foundLanguage;
						}

						if (site.Template != null && newSps2003Area.PropertySet[SPS2003InfoStore.SiteTemplateNameProperty.Name] != null)
						{
							newSps2003Area.TemplateName = site.Template.Name;
						}

						// Only sites that are read get security and are queued for their subsites
						// and lists; skipped ones stay as BadItemId placeholders.
						if (!isThisSiteOfSkip)
						{
							SetSiteSecurity(newSps2003Area, site);

							EnqueueLoadedItem(newSps2003Area);
						}
						else
							newSps2003Area.Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;

						// Welcome page web parts are not read for SharePoint Online or OneDrive
						// stores. The list whose URL ends with lstman.aspx supplies the list id,
						// with the last such match winning, and each error the manager returns
						// goes to both the log and the report.
						if (ReadWebParts && !string.IsNullOrEmpty(newSps2003Area.WelcomePageUrl) &&
							InfoStore.InfoStoreType != InfoStoreType.SPS2013Online &&
							InfoStore.InfoStoreType != InfoStoreType.Onedrive)
						{
							SPListCollection lists = _contentsManager.GetLists(site,
								this.ListTemplateIds != null && this.ListTemplateIds.Length == 0,
								Options.OptionReadHiddenList, specificItemUrl, this.ListTemplateIds, this.UpdateLinkResolverDatabase);

							string listId = string.Empty;
							foreach (SPList item in lists)
							{
								if (item.Url.ToLower().EndsWith("lstman.aspx"))
									listId = item.Guid.ToString();
							}
							string[] welcomePageErrorMessages = null;
							TzSPWebPartCollection webpartwsProperties = _contentsManager.GetPageWebParts(newSps2003Area.Url, newSps2003Area.WelcomePageUrl,
								listId, newSps2003Area.Url, site.Author, out welcomePageErrorMessages);
							if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
								pauseAndResume.WaitOne();
							if (welcomePageErrorMessages != null)
							{
								foreach (string errorMessage in welcomePageErrorMessages)
								{
									Log.WriteLine(LogLevel.Error, LogName, errorMessage);
									base.ExecutionReport.AddEntry(ExecutionReportEntryType.Error, errorMessage);
								}
							}
							if (webpartwsProperties != null && webpartwsProperties.Count > 0)
								newSps2003Area.AddWelcomePageWebParts(webpartwsProperties);
						}

						if (VerboseLogging) LogReadItem(newSps2003Area);
					}
					#endregion

					#region if WSS
					else if (site is Talnelio.Common.SPS2003Handler.WSS)
					{
						Talnelio.Common.SPS2003Handler.SiteTemplate siteTemplate = site.Template;
						SPS2003RootWss newSps2003RootWss = new SPS2003RootWss((SPS2003InfoStore)sps2003VServer.InfoStore,
							sps2003VServer, site.Url, site.Url, site.Name, site.Description,
							site.Guid,
							(spsLanguage),
							(siteTemplate == null) ? null : ((SPS2003InfoStore)InfoStore).GetSiteTemplateByName(siteTemplate.Name, false, site.Language.LCID), site.PropertyBag);
						// The check comes after construction, so the throw lands in the catch
						// below, which records the site as a bad placeholder.
						if (site.Guid == Guid.Empty || site.Guid == Talnelio.Common.SPS2003Handler.Constants.BadItemId)
							throw new Exception(String.Format("Failed to load bad site: {0}", site.Url));
						newSps2003RootWss.SiteDbName = site.SiteDbName;
						newSps2003RootWss.RootSiteId = site.RootSiteId;
						newSps2003RootWss.TemplateId = site.TemplateId;
						newSps2003RootWss.TimeZone = site.TimeZone;
						newSps2003RootWss.InheritNavigation = site.InheritNavigation;
						newSps2003RootWss.OnTopNavigationBar = site.OnTopLinkBar;
						newSps2003RootWss.OnQuickLaunch = site.OnQuicklaunchNav;
						newSps2003RootWss.InheritCurrentNavigation = site.InheritCurrentNavigation;
						if (ReadNavigation)
						{
							newSps2003RootWss.QuickLaunch = site.QuickLaunch;
							newSps2003RootWss.TopNavigationBar = site.TopNavigationBar;
							newSps2003RootWss.ExcludedUrlsWithGuid = site.ExcludedUrlsWithGuid;
							newSps2003RootWss.ExcludedCurrentNavUrlsWithGuid = site.ExcludedCurrentNavUrlsWithGuid;
							newSps2003RootWss.IncludePageNavigation = site.IncludePageNavigation;
							newSps2003RootWss.IncludeSubSiteNavigation = site.IncludeSubSiteNavigation;
							newSps2003RootWss.GlobalIncludeSubSites = site.GlobalIncludeSubSites;
							newSps2003RootWss.GlobalIncludePages = site.GlobalIncludePages;
							newSps2003RootWss.CurrentIncludeSubsites = site.CurrentIncludeSubsites;
							newSps2003RootWss.CurrentIncludePages = site.CurrentIncludePages;
						}
						//featureinfo
						newSps2003RootWss.ActiveFeaturesGuid = site.ActiveGuid;

						newSps2003RootWss.WelcomePageUrl = site.WelcomePageUrl;
						newSps2003RootWss.SourceSiteCustomMetaData = site.SourceSiteCustomMetaData;
						newSps2003RootWss.IsPublishingActivated = site.IsPublishingActivated;
						newSps2003RootWss.IsPublishingInfrastructureActivated = site.IsPublishingInfrastructureActivated;
						// A null WebId leaves Guid.Empty; a string that is not a GUID makes the
						// Guid constructor throw, which the catch below handles.
						if (site.Web.WebId != null)
							newSps2003RootWss.WebID = new Guid(site.Web.WebId);
						else
							newSps2003RootWss.WebID = Guid.Empty;
						if ((site.Locale != null) && (site.Locale.LCID != 0))
						{
							SPS2003Language foundLanguage = ((SPS2003InfoStore)sps2003VServer.InfoStore).GetLanguageById(site.Locale.LCID);
							if (foundLanguage == null)
							{
								string name = site.Locale.Name;
								if (string.IsNullOrEmpty(name))
									name = System.Globalization.CultureInfo.GetCultureInfo(site.Locale.LCID).DisplayName;
								foundLanguage = new SPS2003Language(site.Locale.LCID, name);
								((SPS2003InfoStore)InfoStore).AddLanguage(foundLanguage);
							}
							newSps2003RootWss.Locale = foundLanguage;
						}

						if (site.Template != null && newSps2003RootWss.PropertySet[SPS2003InfoStore.SiteTemplateNameProperty.Name] != null)
						{
							newSps2003RootWss.TemplateName = site.Template.Name;
						}

						newSps2003RootWss.IsSPS2003PortalArea = site.IsSPS2003PortalArea;

						if (ReadWebParts && !string.IsNullOrEmpty(newSps2003RootWss.WelcomePageUrl) &&
							InfoStore.InfoStoreType != InfoStoreType.SPS2013Online && InfoStore.InfoStoreType != InfoStoreType.Onedrive)
						{
							SPListCollection lists = _contentsManager.GetLists(site,
								this.ListTemplateIds != null && this.ListTemplateIds.Length == 0,
								Options.OptionReadHiddenList, specificItemUrl, this.ListTemplateIds, this.UpdateLinkResolverDatabase);

							string listId = string.Empty;
							foreach (SPList item in lists)
							{
								if (item.Url.ToLower().EndsWith("lstman.aspx"))
									listId = item.Guid.ToString();
							}

							string[] welcomePageErrorMessages = null;
							TzSPWebPartCollection webPartCollection = _contentsManager.GetPageWebParts(((Talnelio.DE2.BusinessLogic.InfoItem)newSps2003RootWss).Url,
								newSps2003RootWss.WelcomePageUrl, listId,
								((Talnelio.DE2.BusinessLogic.InfoItem)newSps2003RootWss).Url, site.Author,
								out welcomePageErrorMessages);
							if (welcomePageErrorMessages != null)
							{
								foreach (string errorMessage in welcomePageErrorMessages)
								{
									Log.WriteLine(LogLevel.Error, LogName, errorMessage);
									base.ExecutionReport.AddEntry(ExecutionReportEntryType.Error, errorMessage);
								}
							}
							if (webPartCollection != null && webPartCollection.Count > 0)
								newSps2003RootWss.AddWelcomePageWebParts(webPartCollection);
						}

						// Sites that are read also get security, site columns and content types
						// when the store supports them, and, on a non-target store, their custom
						// templates.
						if (!isThisSiteOfSkip)
						{
							SetSiteSecurity(newSps2003RootWss, site);
							if (this._infoStore.SupportsContentTypes)
							{
								SetSiteColumns(newSps2003RootWss, site);
								SetSiteContentTypes(newSps2003RootWss, site);
							}
							if (this.InfoStore.Location != InfoStoreLocation.Target && site.CustomSiteTemplates != null)
							{
								SPWebTemplate workspaceTemplate = null;
								//we need to add all the non workspace templates first because the custom guid's will refer to them.
								foreach (SPWebTemplate customSPSTemplate in site.CustomSiteTemplates)
								{
									if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
										pauseAndResume.WaitOne();

									// A template with ID -1 is held back as the workspace
									// template; every other custom template is converted and added
									// to the root site.
									if(customSPSTemplate.ID == -1)
									{
										workspaceTemplate = customSPSTemplate;
									}
									else
									{
										SPS2003SiteTemplate template = ManagerTemplateToSPSTemplate(customSPSTemplate, (site.LCID));
										if (template != null)
											newSps2003RootWss.AddCustomSiteTemplate(template);
									}
								}

								//now look up all the list definitions that are not found in the site,
								if (workspaceTemplate != null)
								{
									HashSet<Guid> existingListTemplateFeatureIds = new HashSet<Guid>();

									foreach (SPS2003ListTemplate sps2003ListTemplate in newSps2003RootWss.SupportedListTemplates)
									{
										if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
											pauseAndResume.WaitOne();
										if (sps2003ListTemplate.FeatureId != Guid.Empty)
											existingListTemplateFeatureIds.Add(sps2003ListTemplate.FeatureId);
									}

									foreach (ListTemplate possibleListTemplate in workspaceTemplate.ListTemplates)
									{
										// A workspace list template is added when it has no
										// feature id or its feature id is not among the root
										// site's supported list templates.
										if (possibleListTemplate.FeatureId == Guid.Empty || !existingListTemplateFeatureIds.Contains(possibleListTemplate.FeatureId))
										{
											//add the new list definition that Microsoft cannot tell us about, to the root site.
											ManagerListTemplateToSPSListTemplate(possibleListTemplate, newSps2003RootWss);
										}
									}

									existingListTemplateFeatureIds.Clear();
								}
							}

							EnqueueLoadedItem(newSps2003RootWss);
						}
						else
							newSps2003RootWss.Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;

						if (VerboseLogging) LogReadItem(newSps2003RootWss);
					}
					#endregion
					else
					{
						throw new DEUnexpectedException("rootSite");
					}
				}
				catch (Exception ex)
				{
					// On failure the site is marked bad wherever possible: an existing site item,
					// a site found under an existing virtual server, or a newly built placeholder
					// root site or home area given BadItemId.
					string name = (site == null) ? "?" : (site.Url ?? site.Guid.ToString());
					Log.WriteLine(LogLevel.Error, LogName, "GetRootSites: Error processing root Site '{0}'", name, ex);
					if (ExecutionReport != null) {
						ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Error getting root Site: '{0}'", name);
					}

					InfoItem infoItem = InfoStore[site.Url];
					if (infoItem != null)
					{
						if (infoItem is SPS2003Site)
							((SPS2003Site)infoItem).Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;
						else if (infoItem is SPS2003VirtualServer)
						{
							SPS2003VirtualServer virtualServer = infoItem as SPS2003VirtualServer;
							InfoItem foundItem = virtualServer[site.Url];
							if (foundItem != null)
								((SPS2003Site)foundItem).Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;
							else
							{
								Talnelio.Common.SPS2003Handler.SPLanguage siteLanguage = site.Language;
								Talnelio.Common.SPS2003Handler.SiteTemplate rootSiteTemplate = site.Template;
								SPS2003RootWss newSps2003RootWss = new SPS2003RootWss((SPS2003InfoStore)virtualServer.InfoStore, sps2003VServer, site.Url, site.Url, site.Name, site.Description, site.Guid, ((siteLanguage == null) ? null : ((SPS2003InfoStore)InfoStore).GetLanguageById(siteLanguage.LCID)), ((rootSiteTemplate == null) ? null : ((SPS2003InfoStore)InfoStore).GetSiteTemplateByName(rootSiteTemplate.Name, false, siteLanguage.LCID)));
								newSps2003RootWss.Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;
							}
						}
					}
					else if (site is Talnelio.Common.SPS2003Handler.Area)
					{
						SPS2003HomeArea sps2003Area = new SPS2003HomeArea(site.Url, site.Name, (SPS2003InfoStore)sps2003VServer.InfoStore, site.Url, site.Guid, string.Empty, string.Empty, sps2003VServer, ((site.Language == null) ? null : ((SPS2003InfoStore)sps2003VServer.InfoStore).GetLanguageById(site.Language.LCID)));
						sps2003Area.Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;
					}
					else
					{
						Talnelio.Common.SPS2003Handler.SPLanguage siteLanguage = site.Language;
						Talnelio.Common.SPS2003Handler.SiteTemplate rootSiteTemplate = site.Template;
						SPS2003RootWss newSps2003RootWss = new SPS2003RootWss((SPS2003InfoStore)sps2003VServer.InfoStore, sps2003VServer, site.Url, site.Url, site.Name, site.Description, site.Guid, ((siteLanguage == null) ? null : ((SPS2003InfoStore)InfoStore).GetLanguageById(siteLanguage.LCID)), ((rootSiteTemplate == null) ? null : ((SPS2003InfoStore)InfoStore).GetSiteTemplateByName(rootSiteTemplate.Name, false, siteLanguage.LCID)));
						newSps2003RootWss.Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;
						newSps2003RootWss.SourceSiteCustomMetaData = site.SourceSiteCustomMetaData;
					}
					// One failed site makes the whole virtual server return false.
					readSuccessfully = false;
				}
			}
			// Only a retry reports a site that could not be found.
			if (specificItemUrl != null)
			{
				if (!isSiteFound)
				{
					if (ExecutionReport != null) {
						ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Site was not found (might have been deleted): '{0}'", specificItemUrl);
					}
				}
			}
			return (readSuccessfully);
		}

		/// <summary>
		/// Empty hook that subclasses override to copy content types onto a read site.
		/// </summary>
		protected virtual void SetSiteContentTypes(SPS2003Wss wss, Talnelio.Common.SPS2003Handler.Site siteManager)
		{
		}

		/// <summary>
		/// Empty hook for copying a list's content types, called from GetSiteList.
		/// </summary>
		protected virtual void SetListContentTypes(SPS2003BaseList list, Talnelio.Common.SPS2003Handler.SPList listManager)
		{
		}

		/// <summary>
		/// Empty hook for copying site columns, called before SetSiteContentTypes.
		/// </summary>
		protected virtual void SetSiteColumns(SPS2003Wss wss, Talnelio.Common.SPS2003Handler.Site siteManager)
		{
		}

		/// <summary>
		/// Empty hook for list RSS settings, called from GetSiteList.
		/// </summary>
		protected virtual void SetListRssSettings(SPS2003BaseList list, Talnelio.Common.SPS2003Handler.SPList listManager)
		{
		}

		/// <summary>
		/// List permissions are copied only for lists with their own permissions: the manager's ACL
		/// takes the new list as its owner and is registered in store security under it. Inheriting
		/// lists get nothing here.
		/// </summary>
		private void SetListSecurity(SPS2003BaseList list, Talnelio.Common.SPS2003Handler.SPList listManager)
		{
			//list security
			if ((listManager.Permissions != null) && (!listManager.InheritedSecurity))
			{
				((AccessControlList)listManager.Permissions).Owner = list;
				InfoStore.InfoStoreSecurity[list] = (AccessControlList)listManager.Permissions;
			}
		}

		/// <summary>
		/// Empty hook; GetSubItems calls it for every folder and file it creates.
		/// </summary>
		protected virtual void SetListItemSecurity(InfoItem infoItem, Talnelio.Common.SPS2003Handler.ListItem spItem)
		{ }

		/// <summary>
		/// Collects a web template's list templates under a global site template, skipping
		/// OFFILE#0. Work is done only when the store has no matching global template, or every
		/// time for GROUP#0; a new global template is then created with a fresh GUID as its name,
		/// title and display name. The first list template that fails is logged, any item at its
		/// URL is removed, and the rest are not read.
		/// </summary>
		private void GetListTemplates(SPWebTemplate spWebTemplate, int languageId)
		{
			#region Preconditions

			if (spWebTemplate == null)
				throw new ArgumentNullException("spWebTemplate");

			#endregion

			if (("OFFILE#0".Equals(spWebTemplate.Name)))
				return;
			// A null feature id string gives Guid.Empty.
			Guid webTemplateFeatureId = spWebTemplate.WebTemplateFeatureId != null ? new Guid(spWebTemplate.WebTemplateFeatureId) : Guid.Empty;
			SPS2003GlobalSiteTemplate template = ((SPS2003InfoStore)(InfoStore)).GetGlobalSiteTemplate(spWebTemplate.ID, spWebTemplate.ConfigurationId, spWebTemplate.Name, webTemplateFeatureId, languageId, false);
			if (template == null || (spWebTemplate.Name == "GROUP#0"))
			{
				string newTemplateName = System.Guid.NewGuid().ToString();
				template = new SPS2003GlobalSiteTemplate((SPS2003InfoStore)InfoStore, ((SPS2003InfoStore)InfoStore).SiteTemplateRepository, newTemplateName, newTemplateName, newTemplateName, "Site Template", webTemplateFeatureId, webTemplateFeatureId, spWebTemplate.ID, spWebTemplate.ConfigurationId, languageId);
			}
			else
				return; // Already loaded this template

			var cmd = CommandManager.ThreadCommand;
			if (spWebTemplate.ListTemplates != null)
			{
				foreach (ListTemplate listTemplate in spWebTemplate.ListTemplates)
				{
					try
					{
						if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
							pauseAndResume.WaitOne();

						if (cmd != null && cmd.RequiresProgressStatusIndicator)
							if (cmd.CurrentSubIndicator.StopSignaled)
								return;
						ManagerListTemplateToSPSListTemplate(listTemplate, template);
					}
					catch (Exception ex)
					{
						Log.WriteLine(LogLevel.Error, LogName, "GetListTemplates: Failed creating list: {0}", listTemplate.Url, ex);

						InfoItem item = InfoStore[listTemplate.Url];

						if (item != null)
							InfoStore.RemoveItem(item);

						return;
					}
				}
			}
		}

		/// <summary>
		/// The default download hooks return false; subclasses that can download versions or
		/// attachments override them.
		/// </summary>
		public virtual bool DownloadDocumentVersion(Talnelio.Common.SPS2003Handler.Item listItem, string tempFilePath)
		{
			return false;
		}

		public virtual bool DownloadAttachment(Talnelio.Common.SPS2003Handler.Item listItem, FileDetails attachment, string attachmentPath)
		{
			return false;
		}

		/// <summary>
		/// Creates a list template under a site or a global template. Under a global site template
		/// its property set may be shared with an equal one; under any other parent, forceUnique
		/// keeps it separate. The name and URL get a fresh GUID suffix, such as Tasks_ followed by
		/// a GUID, so repeated calls create distinct items.
		/// </summary>
		protected SPS2003ListTemplate ManagerListTemplateToSPSListTemplate(ListTemplate listTemplate, SPS2003Site parent)
		{
			int compositeType = SPS2003InfoStore.CreatePropertySetCompositeType((int)listTemplate.BaseType, listTemplate.ServerTemplate);
			bool forceUnique = !(parent is SPS2003GlobalSiteTemplate);
			InfoItemPropertySet childrenPropertySet = CreatePropertySet(listTemplate.Properties, false, compositeType, true, forceUnique);

			// The hidden flag is always cleared on the children property set.
			if (childrenPropertySet.IsHidden)
				childrenPropertySet.IsHidden = false;

			ListCreationParamsStruct listCreationParams = new ListCreationParamsStruct();
			listCreationParams.allowMultipleResponses = listTemplate.AllowMultipleResponses;
			listCreationParams.automaticallyCreated = false;
			listCreationParams.baseType = (int)listTemplate.BaseType;
			listCreationParams.canListBeDeleted = listTemplate.AllowDeletion;
			listCreationParams.childrenPropertySet = childrenPropertySet;
			listCreationParams.contentApproval = listTemplate.EnableModeration;
			listCreationParams.enableMinorVersion = listTemplate.EnableMinorVersion;
			listCreationParams.enableQuickLaunch = listTemplate.OnQuickLaunch;
			listCreationParams.featureId = listTemplate.FeatureId;
			listCreationParams.guid = listTemplate.Guid;
			listCreationParams.infoStore = parent.InfoStore;
			listCreationParams.name = listTemplate.Name + "_" + Guid.NewGuid().ToString();
			listCreationParams.parent = parent;
			listCreationParams.requireCheckout = listTemplate.RequireCheckout;
			listCreationParams.serverTemplate = listTemplate.ServerTemplate;
			listCreationParams.supportContentType = listTemplate.SupportContentType;
			listCreationParams.propertySet = null;
			listCreationParams.supportFolders = listTemplate.SupportFolderCreation;
			listCreationParams.allowFolderCreation = listTemplate.ServerTemplateCanCreateFolders;
			listCreationParams.supportsAttachments = listTemplate.EnableAttachments;
			listCreationParams.supportsVersions = listTemplate.EnableVersioning;
			listCreationParams.url = parent.Url + "_" + Guid.NewGuid().ToString();
			listCreationParams.displayName = listTemplate.DisplayName ?? string.Empty;
			listCreationParams.title = listTemplate.Title;
			listCreationParams.language = listTemplate.Language;
			listCreationParams.ContentTypesId = listTemplate.ContentTypesId;

			// -3 is given as the server template argument, and the result is used as an
			// SPS2003ListTemplate.
			SPS2003ListTemplate newListTemplate = SPS2003List.CreateList(listCreationParams, (int)listTemplate.BaseType, -3) as SPS2003ListTemplate;
			newListTemplate.ManagerXml = listTemplate.GetXml();
			newListTemplate.RelativePath = listTemplate.Url;
			newListTemplate.IsUnique = listTemplate.IsUnique;
			newListTemplate.RootSiteOnly = listTemplate.RootWebOnly;
			newListTemplate.IsHidden = listTemplate.IsHidden;
			newListTemplate.MultipleDataList = listTemplate.MultipleDataList;
			newListTemplate.FeatureScope = listTemplate.FeatureScope;
			return newListTemplate;
		}

		/// <summary>
		/// Reads the subsites and lists of one site. A store item is created for each child
		/// subsite, but only those within TotalDepthToGoForReadingSubsite, or the retry target, get
		/// security and templates and are queued; the rest get BadItemId. Lists go through
		/// GetSiteList. False means the site could not be read or a stop was signalled; failures on
		/// single subsites or lists only remove that item.
		/// </summary>
		private bool GetSiteSubItems(SPS2003Site sps2003Site, string specificItemUrl)
		{
			// For example, a site with two ancestors has depth 3; with
			// TotalDepthToGoForReadingSubsite set to 3, loadDeep is false and its subsites are not
			// queued unless targeted.
			bool loadDeep = TotalDepthToGoForReadingSubsite > GetCurrentSiteDepth(sps2003Site);

			Log.WriteStatLine("[StatTrace]: GetSiteSubItems Start");

			bool readSuccessfully = true;
			Command cmd = CommandManager.ThreadCommand;

			Talnelio.Common.SPS2003Handler.Site siteManager;
			SiteCollection subSitesCollection;
			SPListCollection lists;

			try
			{
				// A broken site recovers its GUID before reading; Guid.Empty cannot be used and
				// aborts the read.
				if (sps2003Site.IsBroken)
				{
					Guid id = GetItemSpsId(sps2003Site);
					if (id == Guid.Empty) throw new DEUnexpectedException("guid");
					sps2003Site.Guid = id;
				}
				#region Retrieve Site subsites and Lists
				Log.WriteStatLine("[StatTrace]: UploadDocument2 Start");

				Log.WriteStatLine("[StatTrace]: GetSiteSubItems GetSiteManager");
				siteManager = SPS2003Converter.GetSiteManager(sps2003Site);

				// On SPS2003 stores the site manager's roles come from the nearest ancestor that
				// does not inherit permissions.
				if (sps2003Site.InfoStore.InfoStoreType == InfoStoreType.SPS2003)
				{
					//Setting Permissions in siteManager.Roles
					SPS2003Site nonInheritingAncestorSite = ((SPSInfoStoreSecurity)sps2003Site.InfoStore.InfoStoreSecurity).GetNonInheritingAncestorSite(sps2003Site);

					siteManager.Roles = ((SPSInfoStoreSecurity)sps2003Site.InfoStore.InfoStoreSecurity).GetSiteSPRoles(nonInheritingAncestorSite);
				}

				base.ExecutionReport?.AddEntry(ExecutionReportEntryType.Information, "Reading Site Subsites: '{0}'...", siteManager.Url);

				// The second argument is true only for a shallow read that is either untargeted or
				// targets this site itself.
				subSitesCollection = _contentsManager.GetSubSites(siteManager,
					!loadDeep && (string.IsNullOrEmpty(specificItemUrl) || siteManager.Url == specificItemUrl),
					specificItemUrl, ReadNavigation);

				if (cmd != null && cmd.RequiresProgressStatusIndicator)
					if (cmd.CurrentSubIndicator.StopSignaled)
					{
						return (false);
					}

				base.ExecutionReport?.AddEntry(ExecutionReportEntryType.Information, "Reading Site Lists: '{0}'...", siteManager.Url);

				// When the retry target is the only subsite returned, lists are skipped, since
				// only that subsite is wanted.
				if (!string.IsNullOrEmpty(specificItemUrl) && subSitesCollection.Count == 1 && subSitesCollection.First().Url == specificItemUrl)
					lists = new SPListCollection();
				else
					lists = _contentsManager.GetLists(siteManager,
						this.ListTemplateIds != null && this.ListTemplateIds.Length == 0,
						Options.OptionReadHiddenList, specificItemUrl, this.ListTemplateIds, this.UpdateLinkResolverDatabase);
				if (cmd != null && cmd.RequiresProgressStatusIndicator)
					if (cmd.CurrentSubIndicator.StopSignaled)
						return (false);

				#endregion
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Error, LogName, "GetSiteSubItems: Failed to get sub items for site: {0}", sps2003Site.Url, ex);
				// Only an untargeted read marks the site bad; a failed retry leaves its GUID
				// unchanged.
				if (specificItemUrl == null)
					sps2003Site.Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;
				return (false);
			}

			#region Process SubSites

			IEnumerable<Talnelio.Common.SPS2003Handler.Site> spsSubSites = subSitesCollection.GetSitesByUrl(specificItemUrl);
			foreach (Talnelio.Common.SPS2003Handler.Site subSite in spsSubSites)
			{
				try
				{
					if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
						pauseAndResume.WaitOne();

					if (cmd != null && cmd.RequiresProgressStatusIndicator)
						if (cmd.CurrentSubIndicator.StopSignaled)
						{
							return (false);
						}
					Log.WriteStatLine("[StatTrace]: GetSiteSubItems GetChildByUrlAndVersion");
					// Subsites already present are skipped, so a replayed site does not create
					// duplicates.
					if (sps2003Site.GetChildByUrl(subSite.Url, true) != null)
						continue;

					// Users and cross-site groups are merged into the root site's security once
					// per subsite, with the flag cleared first.
					if (subSite.SecurityEntitiesUpdated)
					{
						subSite.SecurityEntitiesUpdated = false;

						InfoStoreSecurity infoStoreSecurity = base.InfoStore.InfoStoreSecurity;
						SPS2003Site thisRootSite = sps2003Site.GetRootSite() as SPS2003Site;

						infoStoreSecurity.AddItemSecurityEntity(thisRootSite, subSite.SiteUsers);
						infoStoreSecurity.AddItemSecurityEntity(thisRootSite, subSite.CrossSiteGroups);
					}
					Log.WriteStatLine("[StatTrace]: GetSiteSubItems new SPS2003Area");
					SPS2003Site newSPS2003Site;
					// An area subsite is built with its parent cast to SPS2003Area, so it needs an
					// area parent; a failed cast lands in the catch below.
					if (subSite is Talnelio.Common.SPS2003Handler.Area)
						newSPS2003Site = new SPS2003Area((SPS2003Area)sps2003Site, (Talnelio.Common.SPS2003Handler.Area)subSite);
					else
						newSPS2003Site = new SPS2003Wss(sps2003Site, (Talnelio.Common.SPS2003Handler.WSS)subSite);

					if (subSite.Web.WebId != null)
						newSPS2003Site.WebID = new Guid(subSite.Web.WebId);
					else
						newSPS2003Site.WebID = Guid.Empty;
					newSPS2003Site.SiteDbName = subSite.SiteDbName;
					newSPS2003Site.RootSiteId = subSite.RootSiteId;
					newSPS2003Site.TemplateId = subSite.TemplateId;

					newSPS2003Site.IsSPS2003PortalArea = subSite.IsSPS2003PortalArea;
					newSPS2003Site.WelcomePageUrl = subSite.WelcomePageUrl;
					newSPS2003Site.TimeZone = subSite.TimeZone;
					newSPS2003Site.InheritNavigation = subSite.InheritNavigation;
					newSPS2003Site.InheritCurrentNavigation = subSite.InheritCurrentNavigation;
					newSPS2003Site.OnTopNavigationBar = subSite.OnTopLinkBar;
					newSPS2003Site.OnQuickLaunch = subSite.OnQuicklaunchNav;

					if (ReadNavigation)
					{
						newSPS2003Site.QuickLaunch = subSite.QuickLaunch;
						newSPS2003Site.TopNavigationBar = subSite.TopNavigationBar;
						newSPS2003Site.IncludePageNavigation = subSite.IncludePageNavigation;
						newSPS2003Site.IncludeSubSiteNavigation = subSite.IncludeSubSiteNavigation;
						newSPS2003Site.GlobalIncludeSubSites = subSite.GlobalIncludeSubSites;
						newSPS2003Site.GlobalIncludePages = subSite.GlobalIncludePages;
						newSPS2003Site.CurrentIncludeSubsites = subSite.CurrentIncludeSubsites;
						newSPS2003Site.CurrentIncludePages = subSite.CurrentIncludePages;
						newSPS2003Site.ExcludedUrlsWithGuid = subSite.ExcludedUrlsWithGuid;
						newSPS2003Site.ExcludedCurrentNavUrlsWithGuid = subSite.ExcludedCurrentNavUrlsWithGuid;
					}

					//feature info
					newSPS2003Site.ActiveFeaturesGuid = subSite.ActiveGuid;

					newSPS2003Site.IsPublishingActivated = subSite.IsPublishingActivated;
					newSPS2003Site.IsPublishingInfrastructureActivated = subSite.IsPublishingInfrastructureActivated;

					if (ReadWebParts && !string.IsNullOrEmpty(newSPS2003Site.WelcomePageUrl) &&
						InfoStore.InfoStoreType != InfoStoreType.SPS2013Online &&
						InfoStore.InfoStoreType != InfoStoreType.Onedrive)
					{
						string listId = string.Empty;
						foreach (SPList item in lists)
						{
							if (item.Url.ToLower().EndsWith("lstman.aspx"))
								listId = item.Guid.ToString();
						}
						string[] welcomePageErrorMessages = null;
						// An author without a backslash is matched to a site user whose text
						// DisplayName - LoginName contains it, ignoring case, and the first
						// match's login name is used. For example, Site Owner matches Site Owner -
						// CORP\owner. A failure leaves the author text unchanged.
						string authorLoginName = subSite.Author;
						if (!string.IsNullOrEmpty(subSite.Author))
						{
							try
							{
								if (!subSite.Author.Contains("\\"))
								{
									foreach (SPUser pageUser in subSite.SiteUsers)
									{
										if ((((SecurityEntity)pageUser).DisplayName + " - " + pageUser.LoginName).IndexOf(subSite.Author, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
										{
											authorLoginName = pageUser.LoginName;
											break;
										}
									}
								}
							}
							catch (Exception exp)
							{
								Log.WriteLine(LogLevel.Error, LogName, "GetSiteSubItems: Could not find user '{0}' in site '{1}'", subSite.Author, subSite.Url, exp);
							}
						}
						TzSPWebPartCollection webpartwsProperties = _contentsManager.GetPageWebParts(newSPS2003Site.Url, newSPS2003Site.WelcomePageUrl, listId,
							newSPS2003Site.Url, authorLoginName, out welcomePageErrorMessages);
						if (welcomePageErrorMessages != null)
						{
							foreach (string errorMessage in welcomePageErrorMessages)
							{
								Log.WriteLine(LogLevel.Error, LogName, errorMessage);
								base.ExecutionReport.AddEntry(ExecutionReportEntryType.Error, errorMessage);
							}
						}
						if (webpartwsProperties != null && webpartwsProperties.Count > 0)
							newSPS2003Site.AddWelcomePageWebParts(webpartwsProperties);
					}

					if ((subSite.Locale != null) && (subSite.Locale.LCID != 0))
					{
						SPS2003Language foundLanguage = newSPS2003Site.InfoStore.GetLanguageById(subSite.Locale.LCID);
						if (foundLanguage == null)
						{
							string name = subSite.Locale.Name;
							if (string.IsNullOrEmpty(name))
								name = System.Globalization.CultureInfo.GetCultureInfo(subSite.Locale.LCID).DisplayName;
							foundLanguage = new SPS2003Language(subSite.Locale.LCID, name);
							((SPS2003InfoStore)InfoStore).AddLanguage(foundLanguage);
						}
						newSPS2003Site.Locale = foundLanguage;
					}

					if (subSite.Template != null && newSPS2003Site.PropertySet[SPS2003InfoStore.SiteTemplateNameProperty.Name] != null)
					{
						newSPS2003Site.TemplateName = subSite.Template.Name;
					}

					if (newSPS2003Site is SPS2003Wss && subSite is Talnelio.Common.SPS2003Handler.WSS)
					{
						newSPS2003Site.InheritNavigation = subSite.InheritNavigation;
						newSPS2003Site.OnTopNavigationBar = subSite.OnTopLinkBar;
						newSPS2003Site.OnQuickLaunch = subSite.OnQuicklaunchNav;
					}

					// Subsites within depth, or equal to the target, get security, columns,
					// content types and web-scoped list templates unless they are broken.
					if ((loadDeep) || (specificItemUrl == subSite.Url))
					{
						if (!(newSPS2003Site.IsBroken))
						{
							Log.WriteStatLine("[StatTrace]: GetSiteSubItems SetSiteSecurity");
							SetSiteSecurity(newSPS2003Site, subSite);
							if (newSPS2003Site is SPS2003Wss && this._infoStore.SupportsContentTypes)
							{
								SetSiteColumns((SPS2003Wss)newSPS2003Site, subSite);
								SetSiteContentTypes((SPS2003Wss)newSPS2003Site, subSite);
							}
							GetWebScopedListTemplates(subSite, newSPS2003Site);
						}
					}
					// Only those subsites are queued; every other one, broken or beyond depth,
					// keeps BadItemId so it is not expanded.
					if ((loadDeep) || (specificItemUrl == subSite.Url))
					{
						if (!(newSPS2003Site.IsBroken))
						{
							EnqueueLoadedItem(newSPS2003Site);
						}
						else
							newSPS2003Site.Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;
					}
					else
						newSPS2003Site.Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;

					if (VerboseLogging)
					{
						Log.WriteStatLine("[StatTrace]: GetSiteSubItems LogReadItem");
						LogReadItem(newSPS2003Site);
					}
				}
				catch (Exception ex)
				{
					// Removes any half-built subsite; an error while logging or removing
					// propagates and ends the whole method.
					try
					{
						Log.WriteLine(LogLevel.Error, LogName, "GetSiteSubItems: Failed creating site: {0}", siteManager.Url, ex);

						InfoItem infoItem = InfoStore[subSite.Url];

						if (infoItem != null)
							InfoStore.RemoveItem(infoItem);
					}
					catch (Exception ex2)
					{
						Log.WriteLine(LogLevel.Error, LogName, "GetSiteSubItems: Error in logging exceptions of GetSiteSubItems", ex2);
						throw;
					}
				}
			}
			#endregion

			#region Process Lists

			foreach (Talnelio.Common.SPS2003Handler.SPList list in lists)
			{
				if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
					pauseAndResume.WaitOne();

				if (cmd != null && cmd.RequiresProgressStatusIndicator)
					if (cmd.CurrentSubIndicator.StopSignaled)
						return (false);

				Log.WriteStatLine("[StatTrace]: GetSiteSubItems GetChildByUrlAndVersion");

				// Lists already in the site are skipped, and the security entities of the list's
				// parent site are merged as for subsites.
				if (sps2003Site.GetChildByUrl(list.Url, true) != null)
					continue;
				if (list.ParentSite.SecurityEntitiesUpdated)
				{
					list.ParentSite.SecurityEntitiesUpdated = false;

					InfoStoreSecurity infoStoreSecurity = base.InfoStore.InfoStoreSecurity;
					SPS2003Site thisRootSite = sps2003Site.GetRootSite() as SPS2003Site;

					infoStoreSecurity.AddItemSecurityEntity(thisRootSite, list.ParentSite.SiteUsers);
					infoStoreSecurity.AddItemSecurityEntity(thisRootSite, list.ParentSite.CrossSiteGroups);
				}
				GetSiteList(list, sps2003Site);
			}
			#endregion
			Log.WriteStatLine("[StatTrace]: GetSiteSubItems End");
			return (readSuccessfully);
		}

		/// <summary>
		/// Counts the item plus each ancestor: an item with no parent has depth 1, and one with two
		/// ancestors has depth 3.
		/// </summary>
		public int GetCurrentSiteDepth(InfoItem item)
		{
			int currentDepth = 1;
			CompositeInfoItem parent = item.Parent;
			while (parent != null)
			{
				parent = parent.Parent;
				currentDepth += 1;
			}
			return currentDepth;
		}

		/// <summary>
		/// Creates the store item for one list and decides whether it is queued for its items. Its
		/// property set is named after the list URL, so lists with the same URL share a set. A list
		/// that is broken, not allowed by ListTemplateIds, or not matching a set filter text gets
		/// BadItemId and a hidden property set. A failure removes any list already stored under its
		/// URL.
		/// </summary>
		public void GetSiteList(Talnelio.Common.SPS2003Handler.SPList list, SPS2003Site sps2003Site)
		{
			try
			{
				if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
					pauseAndResume.WaitOne();

				// Called for every list, this refreshes the existing manager's network
				// configuration from the store.
				InitContentsManager();

				CalneNia.SourceXmlGenerator srcXmlGenerator = null;
				string relatedPropertyMapping = string.Empty;
				#region Create the list itself

				Log.WriteStatLine("[StatTrace]: GetSiteSubItems CreatePropertySetCompositeType");
				int compositeType = SPS2003InfoStore.CreatePropertySetCompositeType((int)list.BaseType, list.ServerTemplate);

				Log.WriteStatLine("[StatTrace]: GetSiteSubItems CreatePropertySet");
				InfoItemPropertySet childrenPropertySet = CreatePropertySet(list.Properties, compositeType, list.Url);

				// A list without a display name property gets the store's default one.
				if (childrenPropertySet.DisplayNameProperty == null)
					childrenPropertySet.DisplayNameProperty = SPS2003InfoStore.GetDisplayNameProperty(childrenPropertySet);

				if (childrenPropertySet.IsHidden)
					childrenPropertySet.IsHidden = false;

				// ContentType may change only when the list supports content types and may never
				// be empty; _ModerationStatus may change only when content approval is on.
				InfoItemProperty contentTypeProp = childrenPropertySet["ContentType"];
				if (contentTypeProp != null)
				{
					contentTypeProp.CanChangeValue = list.SupportContentType;
					contentTypeProp.SetCanBeEmpty(false);
				}

				InfoItemProperty moderationStatusProp = childrenPropertySet["_ModerationStatus"];
				if (moderationStatusProp != null)
				{
					moderationStatusProp.CanChangeValue = list.EnableModeration;
				}
				// A site property bag containing this key supplies a source XML generator for the
				// list's GUID, and its related property mapping when it is a list generator;
				// failures in this lookup are ignored.
				if ((sps2003Site.PropertyBag != null) && (sps2003Site.PropertyBag.ContainsKey("{DFC8691F-2432-4741-B780-3CAE3235A612}")))
				{
					try
					{
						srcXmlGenerator = sps2003Site.GetValueFromPropertyBagListInfo(list.Guid);
						if (srcXmlGenerator is CalneNia.SPS2003BaseListSourceXmlGenerator)
						{
							relatedPropertyMapping = ((CalneNia.SPS2003BaseListSourceXmlGenerator)srcXmlGenerator).RelatedPropertyMapping;
						}
					}
					catch (Exception)
					{
						// Required to avoid reading exception related to Guid of column is not available in SourceXML generators.
					}
				}

				if (base.ExecutionReport != null) {
					base.ExecutionReport.AddEntry(ExecutionReportEntryType.Information, "Reading List: '{0}'...", list.Url);
				}

				Log.WriteStatLine("[StatTrace]: GetSiteSubItems new SPS2003<List>");
				ListCreationParamsStruct listCreationParams = new ListCreationParamsStruct();
				listCreationParams.allowMultipleResponses = list.AllowMultipleResponses;
				listCreationParams.automaticallyCreated = false;
				listCreationParams.baseType = (int)list.BaseType;
				listCreationParams.canListBeDeleted = list.AllowDeletion;
				listCreationParams.childrenPropertySet = childrenPropertySet;
				listCreationParams.contentApproval = list.EnableModeration;
				listCreationParams.description = (!string.IsNullOrEmpty(list.Description)) ? list.Description : string.Empty;
				listCreationParams.enableMinorVersion = list.EnableMinorVersion;
				listCreationParams.enableQuickLaunch = list.EnableQuickLaunch;
				listCreationParams.featureId = list.FeatureId;
				listCreationParams.guid = list.Guid;
				listCreationParams.infoStore = (SPS2003InfoStore)InfoStore;
				listCreationParams.name = list.Name;
				listCreationParams.parent = sps2003Site;
				listCreationParams.requireCheckout = list.RequireCheckout;
				listCreationParams.serverTemplate = list.ServerTemplate;
				listCreationParams.supportContentType = list.SupportContentType;
				listCreationParams.propertySet = null;
				listCreationParams.supportsAttachments = list.EnableAttachments;
				listCreationParams.supportsVersions = list.EnableVersioning;
				listCreationParams.url = list.Url;
				listCreationParams.title = list.Name;
				listCreationParams.supportFolders = list.SupportFolderCreation;
				listCreationParams.draftVersionVisibility = list.DraftVersionVisibility;
				listCreationParams.ContentTypesId = list.ContentTypesId;
				listCreationParams.RootFolderId = list.RootFolderId;

				int serverTemplate = list.ServerTemplate;
				// Area listings are created with -2 in place of their server template.
				if (list is AreaListing)
					serverTemplate = -2;

				SPS2003BaseList newList = SPS2003List.CreateList(listCreationParams, (int)list.BaseType, serverTemplate);
				Log.WriteStatLine("[StatTrace]: GetSiteSubItems list.GetXml()");
				newList.ManagerXml = list.GetXml();

				#region Additional attributes read in lists recursively using FoldersListItemCollection
				// Datalist
				newList.MultipleDataList = list.MultipleDataList;
				if (list.BaseType == Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
				{
					// Library Targetting
					newList.ItemsInTarget = list.ItemsInTarget;
					// Metadata Defaults
					newList.MetaDataDefaults = list.MetaDataDefaults;
				}
				LoadListTemplates(newList, list);
				#endregion

				Log.WriteStatLine("[StatTrace]: GetSiteSubItems SetListSecurity");
				SetListSecurity(newList, list);
				SetListContentTypes(newList, list);
				SetListRssSettings(newList, list);

				var isLoadRequired = !newList.IsBroken;

				// Once a filter text is set, ListTemplateIds no longer restricts the list; the
				// name filter decides instead.
				if (isLoadRequired && (ListTemplateIds == null || Array.IndexOf(ListTemplateIds, (int)list.BaseType) != -1 || !string.IsNullOrEmpty(Options.OptionsListFilterText)))
				{
					if (!string.IsNullOrEmpty(Options.OptionsListFilterText))
					{
						// check for multiple with separation of comma
						if (Options.OptionsListFilterText.Contains(','))
						{
							// Names are trimmed and compared ignoring case, so Documents, Tasks
							// matches a list named tasks.
							var optionLists = Options.OptionsListFilterText.Split(',').Select(p => p.Trim()).ToList();
							if (optionLists.Contains(list.Name.ToLower(), StringComparer.CurrentCultureIgnoreCase))
							{
								if (!(Options.OptionReadHierarchyOnly && Options.OptionReadNoFolders))
									EnqueueLoadedItem(newList);
							}
							else
							{
								newList.Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;
								newList.ChildrenPropertySet.IsHidden = true;
							}
						}
						else if (list.Name.Trim().ToLower() == Options.OptionsListFilterText.Trim().ToLower())
						{
							if (!(Options.OptionReadHierarchyOnly && Options.OptionReadNoFolders))
								EnqueueLoadedItem(newList);
						}
						else
						{
							newList.Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;
							newList.ChildrenPropertySet.IsHidden = true;
						}
					}
					else
					{
						// Even an accepted list stays unqueued when both OptionReadHierarchyOnly
						// and OptionReadNoFolders are on, yet it is not marked bad.
						if (!(Options.OptionReadHierarchyOnly && Options.OptionReadNoFolders))
							EnqueueLoadedItem(newList);
					}
				}
				else
				{
					newList.Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;
					newList.ChildrenPropertySet.IsHidden = true;
				}

				#region views
				if (list.Views != null)
				{
					newList.Views = list.Views;
				}
				#endregion

				if (VerboseLogging)
				{
					Log.WriteStatLine("[StatTrace]: GetSiteSubItems LogReadItem");
					LogReadItem(newList);
				}

				// Set after the loading decision, so lists marked bad get it too.
				newList.SourceXml = srcXmlGenerator;
				if (!string.IsNullOrEmpty(relatedPropertyMapping))
					newList.RelatedPropertyMapping = relatedPropertyMapping;
				#endregion
			}
			catch (Exception ex)
			{
				// Logs the list XML and removes any list already stored under the URL; errors
				// during this cleanup are only logged.
				try
				{
					Log.WriteLine(LogLevel.Error, LogName, "GetSiteSubItems: Failed creating list: {0}", list.Url, ex);
					Log.WriteLine(LogLevel.High, LogName, "GetSiteSubItems: Dumping failed list:\r\n{0} ", list.GetXml());

					InfoItem infoItem = InfoStore[list.Url];

					if (infoItem != null)
						InfoStore.RemoveItem(infoItem);
				}
				catch (Exception ex2)
				{
					Log.WriteLine(LogLevel.Error, LogName, "GetSiteSubItems: Error in logging exceptions of GetSiteSubItems", ex2);
				}
			}
		}

		protected virtual void GetWebScopedListTemplates(Talnelio.Common.SPS2003Handler.Site subSite,
														 SPS2003Site sps2003SubSite)
		{
		}

		protected virtual void LoadListTemplates(SPS2003BaseList sps2003List, Talnelio.Common.SPS2003Handler.SPList list)
		{
		}

		/// <summary>
		/// Reads the items of a list or folder; sps2003Folder is the list itself for its root
		/// level, or a folder within it. Folders become SPS2003Folder items and are queued
		/// according to the folder options. Other items, unless ReadHierarchyOnly is set, become
		/// SPS2003File items with properties, attachments, web parts and security. The first item
		/// that fails ends the batch with false, so the list or folder is parked and replayed
		/// later.
		/// </summary>
		public bool GetSubItems(SPS2003BaseList sps2003List, SPS2003Folder sps2003Folder, string specificItemUrl)
		{
			bool readSuccessfully = true;

			if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
				pauseAndResume.WaitOne();

			SPList spsList = null;
			Folder spsFolder = null;
			ItemCollection items;
			Command cmd = CommandManager.ThreadCommand;

			try
			{
				if (sps2003List.IsBroken)
				{
					Guid id = GetItemSpsId(sps2003List);
					if (id == Guid.Empty) throw new DEUnexpectedException("guid");
					sps2003List.Guid = id;
				}

				#region Retrieve items
				spsList = SPS2003Converter.GetListManager(sps2003List);
				// For the list's root level the folder manager is null.
				spsFolder = !(sps2003Folder is SPS2003BaseList) ? SPS2003Converter.GetFolderManager(sps2003Folder) : null;

				if (base.ExecutionReport != null) {
					base.ExecutionReport.AddEntry(ExecutionReportEntryType.Information, "Reading List items: '{0}'...", sps2003Folder.Url);
				}

				// The hierarchy flag passed is set for a hierarchy-only read and for any retry.
				items = _contentsManager.GetItemsAndProperties(spsList, spsFolder, spsList.Properties,
					ReadAllDocumentVersions, ReadHierarchyOnly || !string.IsNullOrEmpty(specificItemUrl), specificItemUrl, this.UpdateLinkResolverDatabase);
				if (cmd != null && cmd.RequiresProgressStatusIndicator)
					if (cmd.CurrentSubIndicator.StopSignaled)
						return false;
				#endregion
			}
			catch (Exception ex)
			{
				if (ExecutionReport != null) {
					ExecutionReport.ERError(ex, "GetSiteSubItems: Failed getting items and properties for list/folder: " + (spsFolder?.Url ?? spsList?.Url));
				}
				// A failed fetch marks the whole list bad, even when the target was a folder
				// inside it.
				sps2003List.Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;
				return false;
			}

			#region Flatten Discussions Hierarchy
			// flatten the discussion hierarchy (change /List/Replies/A/B/C to /List/Replies/C)
			if (sps2003List.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard)
			{
				// Flattening returns null on a stop, which the check below catches before the loop
				// would use the result.
				items = FlattenDiscussionsHirarchy(items);
				if (cmd != null && cmd.RequiresProgressStatusIndicator)
					if (cmd.CurrentSubIndicator.StopSignaled)
						return false;
			}
			#endregion

			#region Process Items
			var allDicDisItemsParent = new Dictionary<Item, SPS2003File>();
			Dictionary<string, Item> spsReadSuccessfullyItemsNames = new Dictionary<string, Item>();

			// Discussion boards, events and hierarchy tasks keep every returned item; other lists
			// are narrowed by GetItemsByUrl with the retry URL.
			var itemsToMigrate = sps2003List.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard || sps2003List.ServerTemplate == (int)SPListTemplateType.Events || sps2003List.ServerTemplate == (int)SPListTemplateType.HierarchyTasks ? items : items.GetItemsByUrl(specificItemUrl);
			foreach (Talnelio.Common.SPS2003Handler.Item item in itemsToMigrate)
			{
				try
				{
					if (Talnelio.Common.ExecutionReport.ExecutionReportForm.Paused)
						pauseAndResume.WaitOne();

					if (cmd != null && cmd.RequiresProgressStatusIndicator)
						if (cmd.CurrentSubIndicator.StopSignaled)
							return (false);

					// Items already present with the same name and version are skipped, so a
					// replay does not duplicate them.
					if (sps2003Folder.GetChildByNameAndVersion(item.Name, item.Version, false) != null)
						continue;

					if (spsReadSuccessfullyItemsNames.ContainsKey(item.Name))
					{
						continue;
					}

					// Site users and cross-site groups are merged once per parent site, as in
					// GetSiteSubItems.
					if (item.List != null && item.List.ParentSite != null && item.List.ParentSite.SecurityEntitiesUpdated)
					{
						item.List.ParentSite.SecurityEntitiesUpdated = false;

						InfoStoreSecurity infoStoreSecurity = base.InfoStore.InfoStoreSecurity;
						SPS2003Site thisRootSite = sps2003List.GetParentSite().GetRootSite() as SPS2003Site;

						infoStoreSecurity.AddItemSecurityEntity(thisRootSite, spsList.ParentSite.SiteUsers);
						infoStoreSecurity.AddItemSecurityEntity(thisRootSite, spsList.ParentSite.CrossSiteGroups);
					}
					// On SPS2003 stores, folders outside document libraries are not read.
					if (base.InfoStore.InfoStoreType == InfoStoreType.SPS2003 &&
						item is Talnelio.Common.SPS2003Handler.Folder &&
						sps2003List.BaseType != (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
					{
						continue;
					}

					#region Process Folders
					if (item is Talnelio.Common.SPS2003Handler.Folder)
					{
						// Document library folders without metadata defaults fetch them by URL
						// from the manager.
						if (spsList.BaseType == Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary && ((Talnelio.Common.SPS2003Handler.Folder)item).MetaDataDefaults == null)
							((Talnelio.Common.SPS2003Handler.Folder)item).MetaDataDefaults = _contentsManager.GetMetaDataDefaults(spsList, item.Url); // Get MetaDataDefaults from the folders
						SPS2003Folder newSPS2003Folder = new SPS2003Folder(sps2003Folder, (Talnelio.Common.SPS2003Handler.Folder)item);
						// The UniqueId property, matched ignoring case, becomes the folder's id
						// without braces, so {abc} becomes abc.
						if (item.Properties.Any(x => string.Compare(x.Name, "UniqueId", true) == 0))
						{
							Talnelio.Common.SPS2003Handler.Property property =
							   item.Properties.First(x => string.Compare(x.Name, "UniqueId", true) == 0);
							newSPS2003Folder.InfoItemUniqueId =
								property.Value.ToString().Trim(new char[] { '{', '}' });
						}
						newSPS2003Folder.SourceXml = item.SourceXml;
						// A source store copies folder property values only when
						// OptionLoadFolderMetaData is set; other stores always copy them.
						if (this.InfoStore.Location == InfoStoreLocation.Source)
						{
							((SPS2003InfoStore)this.InfoStore).NetworkConfiguration.GetManagerNetworkConfiguration();
							if (Options.OptionLoadFolderMetaData)
							{
								SetFolderPropertyValues(newSPS2003Folder, (Talnelio.Common.SPS2003Handler.Folder)item);
							}
						}
						else
						{
							SetFolderPropertyValues(newSPS2003Folder, (Talnelio.Common.SPS2003Handler.Folder)item);
						}
						SetListItemSecurity(newSPS2003Folder, (Talnelio.Common.SPS2003Handler.Folder)item);
						// With ReadNoFolder and ReadImmediateChildFolders both off, every folder
						// is queued. With ReadNoFolder off and ReadImmediateChildFolders on, only
						// folders whose own or parent URL equals _reloadedFolderUrl, defaulting to
						// the list URL, are queued, one level under the target. With ReadNoFolder
						// on, only the target folder itself is queued.
						if (ReadNoFolder == false)
						{
							if (ReadImmediateChildFolders == true)
							{
								_reloadedFolderUrl = String.IsNullOrEmpty(_reloadedFolderUrl) ? sps2003List.Url : _reloadedFolderUrl;
								if (newSPS2003Folder.Parent.Url == _reloadedFolderUrl || newSPS2003Folder.Url == _reloadedFolderUrl)
								{
									EnqueueLoadedItem(newSPS2003Folder);
								}
							}
							else
							{
								EnqueueLoadedItem(newSPS2003Folder);
							}
						}
						else
						{
							if (newSPS2003Folder.Url == _reloadedFolderUrl)
							{
								EnqueueLoadedItem(newSPS2003Folder);
							}
						}
						if (VerboseLogging)
						{
							LogReadItem(newSPS2003Folder);
						}
					}
					#endregion Process Folders
					#region Process Items
					else if (!(ReadHierarchyOnly))
					{
						SPS2003File newSPS2003File = new SPS2003File(sps2003Folder, (Talnelio.Common.SPS2003Handler.ListItem)item);
						newSPS2003File.SourceXml = item.SourceXml;

						if ((((Talnelio.Common.SPS2003Handler.ListItem)item).Attachments != null) &&
						   (((Talnelio.Common.SPS2003Handler.ListItem)item).Attachments.Count > 0))
						{
							newSPS2003File.AddAttachments((((Talnelio.Common.SPS2003Handler.ListItem)item).Attachments));
						}

						newSPS2003File.VersionComments = item.VersionComments;
						SetFileProperties(newSPS2003File, (Talnelio.Common.SPS2003Handler.ListItem)item);

						#region [ReadWeb_Parts_Retrive_Information_]
						// Pages get web parts except on SharePoint Online and OneDrive stores;
						// non-SPS2003 stores also take zone layout and ProgId from the first two
						// entries the manager returns.
						if ((this.ReadWebParts) && (newSPS2003File.IsPage) && (InfoStore.InfoStoreType != InfoStoreType.SPS2013Online && InfoStore.InfoStoreType != InfoStoreType.Onedrive))
						{
							string managerSiteUrl = (newSPS2003File.GetParentList().GetParentSite()).Url;
							if (InfoStore.InfoStoreType != InfoStoreType.SPS2003)
							{
								string[] pageZoneLayout = _contentsManager.GetZoneInfoProgId(managerSiteUrl, newSPS2003File.Url);
								if (pageZoneLayout != null)
								{
									newSPS2003File.PageZones = pageZoneLayout[0];
									newSPS2003File.ProgId = pageZoneLayout[1];
								}
							}

							string listId = String.Empty;

							if (item.List.ParentSite != null)
							{
								var slists = _contentsManager.GetLists(item.List.ParentSite,
								this.ListTemplateIds != null && this.ListTemplateIds.Length == 0,
								Options.OptionReadHiddenList, specificItemUrl, this.ListTemplateIds, this.UpdateLinkResolverDatabase);
								foreach (SPList lists in slists)
								{
									if (lists.Url.ToLower().EndsWith("lstman.aspx"))
										listId = lists.Guid.ToString();
								}
							}

							string[] errorMessage = null;
							TzSPWebPartCollection wsProperties = _contentsManager.GetPageWebParts(managerSiteUrl, newSPS2003File.Url, listId, managerSiteUrl, string.Empty, out errorMessage);
							if (errorMessage != null)
							{
								foreach (string message in errorMessage)
								{
									Log.WriteLine(LogLevel.Error, LogName, message);
									base.ExecutionReport.AddEntry(ExecutionReportEntryType.Error, message);
								}
							}
							if (wsProperties != null && wsProperties.Count > 0)
								newSPS2003File.AddWebPartsToFile(wsProperties);
						#endregion
						}
						// Discussion items are recorded as they are created so that a reply can
						// link to its parent's file. The lookup depends on the parent having been
						// created earlier in the batch; otherwise the miss is logged and
						// ParentItem is left null.
						if (item is Talnelio.Common.SPS2003Handler.DiscussionItem)
						{
							allDicDisItemsParent[item] = newSPS2003File;
							Talnelio.Common.SPS2003Handler.DiscussionItem wikiItem = (Talnelio.Common.SPS2003Handler.DiscussionItem)item;
							if (wikiItem.ParentItem != null)
							{
								SPS2003File itemCreated;
								if (!(allDicDisItemsParent.TryGetValue(wikiItem.ParentItem, out itemCreated)))
								{
									Log.WriteLine(LogLevel.Message, LogName, "GetSubItems: Parent item of discussion item {0} was not created yet", wikiItem.Url);
								}
								newSPS2003File.ParentItem = itemCreated;
							}
						}

						SetListItemSecurity(newSPS2003File, (Talnelio.Common.SPS2003Handler.ListItem)item);
						if (VerboseLogging)
						{
							LogReadItem(newSPS2003File);
						}
					}
					#endregion
				}
				catch (Exception ex)
				{
					// The first failing item is logged with its XML, any half-created child is
					// removed, and the batch ends with false; later items are read on the replay.
					Log.WriteLine(LogLevel.Error, LogName, "GetSubItems: Failed creating project item: {0}", item.Url, ex);
					Log.WriteLine(LogLevel.Error, LogName, "GetSubItems: Dumping failed item {0} ", item.GetXml());

					InfoItem infoItem = sps2003Folder.GetChildByNameAndVersion(item.Name, item.Version, false);

					if (infoItem != null)
						InfoStore.RemoveItem(infoItem);

					spsReadSuccessfullyItemsNames[item.Name] = item;
					return (false);
				}
			}
			{
				// The counts cover every item the manager returned, before any filtering or
				// skipping: all items, and the list items with unique permissions.
				long totalItemsCount = items.LongCount();
				long totalUniqueItemsCount = items.LongCount(x => x is Talnelio.Common.SPS2003Handler.ListItem && ((Talnelio.Common.SPS2003Handler.ListItem)x).UsingUniquePermissions);
				IncreaseAndWarnListViewThreshold(spsList.Guid, spsList.Name, totalItemsCount, totalUniqueItemsCount);
			}
			#endregion
			return (readSuccessfully);
		}

		/// <summary>
		/// Copies manager property values into the folder's property set, ignoring names the set
		/// lacks. Choice, multi-choice and taxonomy values are first checked as strings: an array
		/// is taken as string[], a single value becomes one entry, and null becomes an empty array.
		/// Illegal values are recorded in the store instead. Failures are logged per property, and
		/// RaiseModified runs once at the end.
		/// </summary>
		private void SetFolderPropertyValues(SPS2003Folder sps2003Folder, Talnelio.Common.SPS2003Handler.Folder handlerFolder)
		{
			foreach (Property property in handlerFolder.Properties)
			{
				try
				{
					InfoItemProperty propInItemProperty = sps2003Folder.PropertySet[property.Name];
					if (propInItemProperty == null) { continue; }
					if (propInItemProperty.PropertyType == PropertyType.Choice ||
						propInItemProperty.PropertyType == PropertyType.MultipleChoice ||
						propInItemProperty.PropertyType == PropertyType.TaxonomyField)
					{
						string[] values;
						if (property.DirectValue is Array)
						{
							values = (string[])property.DirectValue;
						}
						else
						{
							values = property.DirectValue == null ? Talnelio.Common.Collection.EmptyArray<string>.Instance : new[] { property.DirectValue.ToString() };
						}

						if (InfoItemProperty.IsLegalValue(propInItemProperty, values))
							sps2003Folder.SetPropertyValue(propInItemProperty, property.DirectValue, false, false);
						else
							InfoStore.SetIllegalPropertyListValue(sps2003Folder, propInItemProperty, values);
					}
					else
						sps2003Folder.SetPropertyValue(propInItemProperty, property.DirectValue, false, false);
				}
				catch (Exception ex)
				{
					Log.WriteLine(LogLevel.Error, LogName, "SetFolderPropertyValues: Failed setting property value of folder: '{0}', property : '{1}', error : '{2}'", sps2003Folder.Url, property.Name, ex.Message);
				}
			}
			sps2003Folder.RaiseModified();
		}

		/// <summary>
		/// Orders discussion items breadth-first: all given items first, in order, then the replies
		/// of each as it is dequeued. For example, a thread A with reply B, and B's reply C, yields
		/// A, B, C. Every item must be a DiscussionItem, or DEUnexpectedException is thrown; a stop
		/// returns null.
		/// </summary>
		private static ItemCollection FlattenDiscussionsHirarchy(ICollection<Talnelio.Common.SPS2003Handler.Item> items)
		{
			Talnelio.Common.SPS2003Handler.ItemCollection itemCollection = new Talnelio.Common.SPS2003Handler.ItemCollection(items.Count);
			Queue<Talnelio.Common.SPS2003Handler.DiscussionItem> subItems = new Queue<Talnelio.Common.SPS2003Handler.DiscussionItem>(items.Count);

			Command cmd = CommandManager.ThreadCommand;

			foreach (Talnelio.Common.SPS2003Handler.Item item in items)
			{
				if (cmd != null && cmd.RequiresProgressStatusIndicator)
					if (cmd.CurrentSubIndicator.StopSignaled)
						return null;

				if (!(item is Talnelio.Common.SPS2003Handler.DiscussionItem))
					throw new DEUnexpectedException("item should be a discussion item");

				subItems.Enqueue((Talnelio.Common.SPS2003Handler.DiscussionItem)item);
			}

			while (subItems.Count > 0)
			{
				if (cmd != null && cmd.RequiresProgressStatusIndicator)
					if (cmd.CurrentSubIndicator.StopSignaled)
						return null;

				Talnelio.Common.SPS2003Handler.DiscussionItem item = subItems.Dequeue();
				itemCollection.Add(item);

				IEnumerable<Talnelio.Common.SPS2003Handler.DiscussionItem> children = item.Children;
				if (children != null)
				{
					foreach (Talnelio.Common.SPS2003Handler.DiscussionItem child in children)
						subItems.Enqueue(child);
				}
			}

			return itemCollection;
		}

		/// <summary>
		/// Converts a manager field into an item property for list and template property sets. A
		/// field is editable when it is not hidden, read-only or built-in, or when it is a
		/// non-hidden, non-built-in, read-only computed field, since &amp;&amp; binds tighter than
		/// ||. ContentType is never saved, a built-in Attachments field is locked, and built-in
		/// properties then pass through the store's rules for their base type.
		/// </summary>
		protected InfoItemProperty ConvertManagerPropertyToInfoItemProperty(Property managerProperty, int compositeType)
		{
			int baseType, serverTemplate;
			SPS2003InfoStore.GetPropertySetBaseTypeAndServerTemplate(compositeType, out baseType,
				out serverTemplate);
			PropertyType propType = SpsPropertyTypeToInfoItemPropertyType(managerProperty.Type);
			bool canChangeValue = !managerProperty.Hidden && !managerProperty.ReadOnly &&
								  !managerProperty.BuiltIn || managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.Computed &&
								  managerProperty.ReadOnly && !managerProperty.BuiltIn && !managerProperty.Hidden;
			bool canSaveValue = !managerProperty.Hidden && !managerProperty.ReadOnly &&
								managerProperty.Name != "ContentType";
			bool isModifiable = CanPropertyBeModified(managerProperty);
			bool isHidden = managerProperty.Hidden;
			bool isBuiltInProperty = managerProperty.BuiltIn;

			if (managerProperty.BuiltIn && managerProperty.Name == "Attachments")
			{
				canSaveValue = false;
				isModifiable = false;
				canChangeValue = false;
			}

			double dNumber;
			// A percentage default is stored scaled, so 0.25 becomes 25. IsPercentage must be true
			// or false text here, because Boolean.Parse throws on anything else.
			if (!String.IsNullOrEmpty(managerProperty.IsPercentage) && Boolean.Parse(managerProperty.IsPercentage) && managerProperty.DefaultValue != null && double.TryParse(managerProperty.DefaultValue.ToString(), out dNumber))
				managerProperty.DefaultValue = dNumber * 100;

			// Managed metadata fields that allow fill-in become fill-in choices.
			if (managerProperty.IsManagedMetadataProperty && managerProperty.AllowFillInChoiceProperty)
				managerProperty.FillInChoice = true;

			string displayName = string.IsNullOrEmpty(managerProperty.DisplayName) ? managerProperty.Name : managerProperty.DisplayName;
			// Choice, lookup, Boolean and taxonomy types are flagged as list-valued, and a
			// required field is marked as unable to be empty.
			SPS2003InfoItemProperty result = new SPS2003InfoItemProperty(managerProperty.Name, displayName,
				managerProperty.Description, propType, canChangeValue,
				isModifiable, canSaveValue,
				(managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.Choice ||
				 managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.MultiChoice ||
				 managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.Lookup ||
				 managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.LookupMulti ||
				 managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.Boolean ||
				 managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.TaxonomyField),
				managerProperty.Choices == null ?
				new List<string>(0) : new List<string>(managerProperty.Choices),
				managerProperty.FillInChoice, !managerProperty.Required,
				isBuiltInProperty, isHidden, managerProperty.DefaultValue);
			result.SPID = managerProperty.FieldId.ToString();
			result.Group = managerProperty.Group;

			if (result.BuiltInProperty)
				((SPS2003InfoStore)InfoStore).SPSBuiltInPropertyRules.UpdateProperty(result, baseType);

			// DiscussionLastUpdated dates stay editable and publishing hyperlinks never are,
			// whatever the rules above set.
			if (result.PropertyType == PropertyType.DateTime && result.Name == "DiscussionLastUpdated")
				result.CanChangeValue = true;

			if (result.PropertyType == PropertyType.PublishingHyperLink)
				result.CanChangeValue = false;

			if (result.PropertyType == PropertyType.UserMulti || result.PropertyType == PropertyType.User)
			{
				result.UserSelectionMode = managerProperty.UserSelectionMode;
				result.AllowMultipleValues = managerProperty.AllowMultipleValues;
			}

			if (result.PropertyType == PropertyType.Note)
			{
				result.NoteTextType = managerProperty.NoteTextType;
			}
			if (managerProperty.IsSurveyQuestion)
				result.IsSurveyQuestion = true;

			SetPropertyExtraDataFromManagerProperty(result, managerProperty);

			return result;
		}

		/// <summary>
		/// Site-column variant of the conversion. Unlike ConvertManagerPropertyToInfoItemProperty,
		/// it allows ContentType to be saved, takes modifiability from
		/// SPSUtils.Can2007PropertyBeModified, applies no built-in property rules and leaves
		/// fill-in for managed metadata unchanged. Being static, it can be called without a reader.
		/// </summary>
		protected static InfoItemProperty ConvertManagerPropertyToInfoItemPropertyForSettingColumns(Property managerProperty, int compositeType)
		{
			int baseType, serverTemplate;
			SPS2003InfoStore.GetPropertySetBaseTypeAndServerTemplate(compositeType, out baseType,
				out serverTemplate);

			#region assigning 
			PropertyType propType = SpsPropertyTypeToInfoItemPropertyType(managerProperty.Type);

			bool canChangeValue = !managerProperty.Hidden && !managerProperty.ReadOnly &&
								  !managerProperty.BuiltIn || managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.Computed &&
								  managerProperty.ReadOnly && !managerProperty.BuiltIn && !managerProperty.Hidden;
			bool canSaveValue = !managerProperty.Hidden && !managerProperty.ReadOnly;
			bool isModifiable = SPSUtils.Can2007PropertyBeModified(managerProperty);
			bool isHidden = managerProperty.Hidden;
			bool isBuiltInProperty = managerProperty.BuiltIn;

			if (managerProperty.BuiltIn && managerProperty.Name == "Attachments")
			{
				canSaveValue = false;
				isModifiable = false;
				canChangeValue = false;
			}

			double dNumber;
			if (!String.IsNullOrEmpty(managerProperty.IsPercentage) && Boolean.Parse(managerProperty.IsPercentage) && managerProperty.DefaultValue != null && double.TryParse(managerProperty.DefaultValue.ToString(), out dNumber))
				managerProperty.DefaultValue = dNumber * 100;
			#endregion

			string displayName = string.IsNullOrEmpty(managerProperty.DisplayName) ? managerProperty.Name : managerProperty.DisplayName;
			SPS2003InfoItemProperty result = new SPS2003InfoItemProperty(managerProperty.Name, displayName,
				managerProperty.Description, propType, canChangeValue,
				isModifiable, canSaveValue,
				(managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.Choice ||
				 managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.MultiChoice ||
				 managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.Lookup ||
				 managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.LookupMulti ||
				 managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.Boolean ||
				 managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.TaxonomyField),
				managerProperty.Choices == null ?
				new List<string>(0) : new List<string>(managerProperty.Choices),
				managerProperty.FillInChoice, !managerProperty.Required,
				isBuiltInProperty, isHidden, managerProperty.DefaultValue);
			result.SPID = managerProperty.FieldId.ToString();
			result.Group = managerProperty.Group;

			if (result.PropertyType == PropertyType.DateTime && result.Name == "DiscussionLastUpdated")
				result.CanChangeValue = true;

			if (result.PropertyType == PropertyType.PublishingHyperLink)
				result.CanChangeValue = false;

			if (result.PropertyType == PropertyType.UserMulti || result.PropertyType == PropertyType.User)
			{
				result.UserSelectionMode = managerProperty.UserSelectionMode;
				result.AllowMultipleValues = managerProperty.AllowMultipleValues;
			}

			if (result.PropertyType == PropertyType.Note)
			{
				result.NoteTextType = managerProperty.NoteTextType;
			}

			if (managerProperty.IsSurveyQuestion)
				result.IsSurveyQuestion = true;

			SetPropertyExtraDataFromManagerProperty(result, managerProperty);
			return result;
		}

		/// <summary>
		/// Maps manager field types to item property types, and any type not listed becomes Text.
		/// Several types share a target: Computed, URL and URLWithDescription give HyperLink;
		/// Calculated and the computed file leaf reference give Computed; Integer, Number, Counter
		/// and Currency give Number; Undefined, HTML and FullHtml give Note.
		/// </summary>
		internal static PropertyType SpsPropertyTypeToInfoItemPropertyType(Talnelio.Common.SPS2003Handler.PropertyType spsPropertyType)
		{
			switch (spsPropertyType)
			{
				case Talnelio.Common.SPS2003Handler.PropertyType.Attachments:
					return PropertyType.EntityAttachment;
				case Talnelio.Common.SPS2003Handler.PropertyType.DateTime:
					return PropertyType.DateTime;

				case Talnelio.Common.SPS2003Handler.PropertyType.UserMulti:
					return PropertyType.UserMulti;

				case Talnelio.Common.SPS2003Handler.PropertyType.Boolean:
					return PropertyType.Boolean;

				case Talnelio.Common.SPS2003Handler.PropertyType.URL:
					return PropertyType.HyperLink;

				case Talnelio.Common.SPS2003Handler.PropertyType.Computed:
					return PropertyType.HyperLink;

				case Talnelio.Common.SPS2003Handler.PropertyType.Guid:
					return PropertyType.Guid;

				case Talnelio.Common.SPS2003Handler.PropertyType.Text:
					return PropertyType.Text;

				case Talnelio.Common.SPS2003Handler.PropertyType.Choice:
					return PropertyType.Choice;

				case Talnelio.Common.SPS2003Handler.PropertyType.MultiChoice:
					return PropertyType.MultipleChoice;

				case Talnelio.Common.SPS2003Handler.PropertyType.Note:
					return PropertyType.Note;

				case Talnelio.Common.SPS2003Handler.PropertyType.File:
					return PropertyType.File;

				case Talnelio.Common.SPS2003Handler.PropertyType.Lookup:
					return PropertyType.Lookup;

				case Talnelio.Common.SPS2003Handler.PropertyType.Calculated:
					return PropertyType.Computed;

				case Talnelio.Common.SPS2003Handler.PropertyType.URLWithDescription:
					return PropertyType.HyperLink;

				case Talnelio.Common.SPS2003Handler.PropertyType.Integer:
					return PropertyType.Number;

				case Talnelio.Common.SPS2003Handler.PropertyType.ThreadIndex:
					return PropertyType.ThreadIndex;

				case Talnelio.Common.SPS2003Handler.PropertyType.File_ComputedFileLeafRef:
					return PropertyType.Computed;

				case Talnelio.Common.SPS2003Handler.PropertyType.Number:
					return PropertyType.Number;

				case Talnelio.Common.SPS2003Handler.PropertyType.Counter:
					return PropertyType.Number;

				case Talnelio.Common.SPS2003Handler.PropertyType.Image:
					return PropertyType.PublishingImage;

				case Talnelio.Common.SPS2003Handler.PropertyType.Currency:
					return PropertyType.Number;

				case Talnelio.Common.SPS2003Handler.PropertyType.User:
					return PropertyType.User;

				case Talnelio.Common.SPS2003Handler.PropertyType.LookupMulti:
					return PropertyType.LookUpMulti;

				case Talnelio.Common.SPS2003Handler.PropertyType.PublishingHyperLink:
					return PropertyType.PublishingHyperLink;

				case Talnelio.Common.SPS2003Handler.PropertyType.Undefined:
					return PropertyType.Note;

				case Talnelio.Common.SPS2003Handler.PropertyType.FullHtml:
				case Talnelio.Common.SPS2003Handler.PropertyType.HTML:
					return PropertyType.Note;

				case Talnelio.Common.SPS2003Handler.PropertyType.Author:
					return PropertyType.User;

				case Talnelio.Common.SPS2003Handler.PropertyType.TaxonomyField:
					return PropertyType.TaxonomyField;

				default:
					return PropertyType.Text;
			}
		}

		/// <summary>
		/// Copies field limits and extras onto the property as extra-data strings. Numeric and
		/// Boolean values are stored in their original text only when they parse, so a MaxLength of
		/// 255 is kept and abc is dropped. An LCID of 0 is not stored. ExtraData pairs, and the
		/// SPID of a new property, are copied only when ExtraAttributes is non-empty.
		/// </summary>
		internal static void SetPropertyExtraDataFromManagerProperty(InfoItemProperty property, Talnelio.Common.SPS2003Handler.Property managerProperty, bool isNewProperty = false)
		{
			if (managerProperty.MaxLength != null && managerProperty.MaxLength.Trim().Length > 0)
			{
				try
				{
					float propNumber;
					if (float.TryParse(managerProperty.MaxLength, out propNumber))
						property.SetExtraData("PropertyMaxTextLengthEntry", managerProperty.MaxLength);
				}
				catch (Exception ex)
				{
					Log.WriteLine("ConversionErrors", "Could not convert MaxLength extra data of property {0}", property.Name, ex);
				}
			}

			if (managerProperty.MinValue != null && managerProperty.MinValue.Trim().Length > 0)
			{
				try
				{
					float propNumber;
					if (float.TryParse(managerProperty.MinValue, out propNumber))
						property.SetExtraData("PropertyMinIntegerEntry", managerProperty.MinValue);
				}
				catch (Exception ex)
				{
					Log.WriteLine("ConversionErrors", "Could not convert MinValue extra data of property {0}", property.Name, ex);
				}
			}

			if (managerProperty.MaxValue != null && managerProperty.MaxValue.Trim().Length > 0)
			{
				try
				{
					float propNumber;
					if (float.TryParse(managerProperty.MaxValue, out propNumber))
						property.SetExtraData("PropertyMaxIntegerEntry", managerProperty.MaxValue);
				}
				catch (Exception ex)
				{
					Log.WriteLine("ConversionErrors", "Could not convert MaxValue extra data of property {0}", property.Name, ex);
				}
			}

			if (managerProperty.DecimalPlaces != null && managerProperty.DecimalPlaces.Trim().Length > 0)
			{
				try
				{
					int val = 0;
					if (Int32.TryParse(managerProperty.DecimalPlaces, out val))
						property.SetExtraData("Decimals", managerProperty.DecimalPlaces);
				}
				catch (Exception ex)
				{
					Log.WriteLine("ConversionErrors", "Could not convert Decimal Places extra data of property {0}", property.Name, ex);
				}
			}

			if (managerProperty.IsPercentage != null && managerProperty.IsPercentage.Trim().Length > 0)
			{
				try
				{
					bool inPercentage = false;
					if (Boolean.TryParse(managerProperty.IsPercentage, out inPercentage))
						property.SetExtraData("Percentage", managerProperty.IsPercentage);
				}
				catch (Exception ex)
				{
					Log.WriteLine("ConversionErrors", "Could not convert Percentage extra data of property {0}", property.Name, ex);
				}
			}

			if (managerProperty.Format != null && managerProperty.Format.Trim().Length > 0)
				property.SetExtraData("PropertyFormatCurrencyEntry", managerProperty.Format);

			if (managerProperty.LCID != 0)
				property.SetExtraData("PropertyLCIDEntry", managerProperty.LCID.ToString());

			if (!String.IsNullOrEmpty(managerProperty.ExtraAttributes))
			{
				property.SetExtraData("PropertyExtraAttributesEntry", managerProperty.ExtraAttributes);
				if (isNewProperty)
				{
					(property as SPS2003InfoItemProperty).SPID = managerProperty.FieldId.ToString();
				}
				if (managerProperty.ExtraData != null)
				{
					foreach (KeyValuePair<string, string> kvp in managerProperty.ExtraData)
						property.SetExtraData(kvp.Key, kvp.Value);
				}
			}

			if (managerProperty.OrigName != null)
				property.SetExtraData("PropertyOrigNameEntry", managerProperty.OrigName);

			if (managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.Note)
				property.SetExtraData("PropertyNoteTextType", managerProperty.NoteTextType.ToString());

			if (managerProperty.DefaultView)
				property.SetExtraData("PropertyDefaultViewEntry", true.ToString());
		}

		//Set file properties.

		private void SetFileProperties(SPS2003File spsFile, Talnelio.Common.SPS2003Handler.ListItem file)
		{
			// Same scheme as SetFolderPropertyValues, extended to lookups and users. A User value
			// is never cast as an array but converted with ToString, so it is always a single
			// entry.
			foreach (Property property in file.Properties)
			{
				try
				{
					InfoItemProperty propInItemProperty = spsFile.PropertySet[property.Name];
					if (propInItemProperty == null)
						continue;
					if (propInItemProperty.PropertyType == PropertyType.Choice ||
						propInItemProperty.PropertyType == PropertyType.MultipleChoice ||
						propInItemProperty.PropertyType == PropertyType.Lookup
						|| propInItemProperty.PropertyType == PropertyType.LookUpMulti
						|| propInItemProperty.PropertyType == PropertyType.TaxonomyField ||
						propInItemProperty.PropertyType == PropertyType.User)
					{
						string[] values;
						if (propInItemProperty.PropertyType != PropertyType.User &&
							property.DirectValue is Array)
						{
							values = (string[])property.DirectValue;
						}
						else
						{
							values = property.DirectValue == null ? Talnelio.Common.Collection.EmptyArray<string>.Instance : new[] { property.DirectValue.ToString() };
						}

						if (InfoItemProperty.IsLegalValue(propInItemProperty, values))
							spsFile.SetPropertyValue(propInItemProperty, property.DirectValue, false, false);
						else
							InfoStore.SetIllegalPropertyListValue(spsFile, propInItemProperty, values);
					}
					else
						spsFile.SetPropertyValue(propInItemProperty, property.DirectValue, false, false);
				}
				catch (Exception ex)
				{
					Log.WriteLine(LogLevel.Error, LogName, "SetFileProperties: Failed setting property value of File: '{0}', property : '{1}', error : '{2}'", spsFile.Url, property.Name, ex.Message);
				}
			}
			// RaiseModified runs once after all properties, not once per property.
			spsFile.RaiseModified();
		}

		/// <summary>
		/// Writes the reader type, the item label and the URL to the reader's log; callers invoke
		/// it only under VerboseLogging.
		/// </summary>
		private void LogReadItem(InfoItem item)
		{
			string itemTypeName = GetDisplayNameForInfoItemType(item);
			Log.WriteLine(LogName, "{0}\tRead {1}\t{2}", this.GetType().Name, itemTypeName, item.Url);
		}

		/// <summary>
		/// The type checks run in order and the first match wins, so a type that passes several
		/// checks gets the earliest label; anything else is Unknown.
		/// </summary>
		private static string GetDisplayNameForInfoItemType(InfoItem item)
		{
			string itemTypeName;

			if (item is SPS2003VirtualServer)
				itemTypeName = "Virtual Server";
			else if (item is SPS2003RootWss)
				itemTypeName = "Root Site";
			else if (item is SPS2003HomeArea)
				itemTypeName = "Home Area";
			else if (item is SPS2003Area)
				itemTypeName = "Area";
			else if (item is SPS2003Wss)
				itemTypeName = "Site";
			else if (item is SPS2003DocumentLibrary)
				itemTypeName = "Document Library";
			else if (item is SPS2003Folder)
				itemTypeName = "Folder";
			else if (item is SPS2003File)
				itemTypeName = "File";
			else
				itemTypeName = "Unknown";
			return itemTypeName;
		}

		/// <summary>
		/// Property set named after the list URL, neither hidden nor a template and not forced
		/// unique, so CreatePropertySet reuses a set already stored under that name.
		/// </summary>
		private InfoItemPropertySet CreatePropertySet(IEnumerable<Talnelio.Common.SPS2003Handler.Property> properties, int compositeType, string listUrl)
		{
			return CreatePropertySet(properties, false, compositeType, false, listUrl, false);
		}

		/// <summary>
		/// Uses a generated name and no forced uniqueness.
		/// </summary>
		private InfoItemPropertySet CreatePropertySet(IEnumerable<Talnelio.Common.SPS2003Handler.Property> properties, bool isHidden, int compositeType, bool isForTemplate)
		{
			return CreatePropertySet(properties, isHidden, compositeType, isForTemplate, String.Empty, false);
		}

		private InfoItemPropertySet CreatePropertySet(IEnumerable<Talnelio.Common.SPS2003Handler.Property> properties, bool isHidden, int compositeType, bool isForTemplate, bool forceUnique)
		{
			return CreatePropertySet(properties, isHidden, compositeType, isForTemplate, String.Empty, forceUnique);
		}

		/// <summary>
		/// Builds a property set from manager fields and, unless forceUnique is set, returns an
		/// existing equivalent set instead: template sets are matched by Equals against a different
		/// instance, other sets by name. Only an unmatched new set is attached to the store. The
		/// whole step holds the store's property-set writer lock, upgraded from a reader lock if
		/// the caller holds one, and released or downgraded in finally.
		/// </summary>
		private InfoItemPropertySet CreatePropertySet(IEnumerable<Talnelio.Common.SPS2003Handler.Property> properties, bool isHidden, int compositeType, bool isForTemplate, string listUrl, bool forceUnique)
		{
			InfoItemPropertySet result;

			System.Threading.LockCookie lockCookie = new LockCookie();

			try
			{
				lockCookie = InfoStore.PropertySetsRWLock.AcquireOrUpgradeToWriterLock(Timeout.Infinite);

				string newPropertySetName;
				if (string.IsNullOrEmpty(listUrl))
					newPropertySetName = InfoStore.NewPropertySetName(compositeType, isForTemplate);
				else
					newPropertySetName = listUrl;

				InfoItemPropertySet newPropertySet = new InfoItemPropertySet(newPropertySetName, newPropertySetName, null, false, false, isHidden, isForTemplate, compositeType);

				if (properties != null)
				{
					#region Process properties
					foreach (Talnelio.Common.SPS2003Handler.Property managerProperty in properties)
					{
						// These four system fields are left out of the set.
						if ((managerProperty.Name == InfoItemProperty.NamePropertyName) ||
							(managerProperty.Name == InfoItemProperty.VersionPropertyName) ||
							(managerProperty.Name == InfoItemProperty.UrlPropertyName) ||
							(managerProperty.Name == InfoItemProperty.UrlForOpenCommandPropertyName))
						{
						}
						else
						{
							InfoItemProperty itemProperty = ConvertManagerPropertyToInfoItemProperty(managerProperty, compositeType);
							newPropertySet.Add(itemProperty);
						}
					}
					#endregion
				}

				bool isPropertySetFound = false;
				result = newPropertySet;
				if (forceUnique == false)
				{
					foreach (InfoItemPropertySet propertySet in InfoStore.PropertySets)
					{
						if (propertySet.IsTemplate != isForTemplate)
							continue;

						if (isForTemplate)
						{
							// A template set equal in content but not the same object is reused,
							// and the new set is then discarded.
							if (!(newPropertySet.Equals(propertySet)) || (newPropertySet == propertySet))
								continue;

							result = propertySet;
							isPropertySetFound = true;
							break;
						}
						else
						{
							if (newPropertySet.Name == propertySet.Name)
							{
								result = propertySet;
								isPropertySetFound = true;
								break;
							}
						}
					}
				}

				if (!(isPropertySetFound))
					newPropertySet.InfoStore = InfoStore;
			}
			finally
			{
				InfoStore.PropertySetsRWLock.ReleaseOrDowngradeFromWriterLock(ref lockCookie);
			}

			return result;
		}

		/// <summary>
		/// By default there are no membership providers; subclasses may override this.
		/// </summary>
		public virtual IEnumerable<MembershipProvider> GetMembershipProviders()
		{
			return new List<MembershipProvider>(0);
		}

		public virtual ReadDomainListResponse DomainListProvider()
		{
			return new ReadDomainListResponse();
		}

		/// <summary>
		/// Forwards only when something is subscribed.
		/// </summary>
		private void ContentsManager_SiteRead(object sender, Talnelio.Common.SPS2003Handler.SiteEventArgs args)
		{
			if (SiteRead != null)
				SiteRead(sender, new ManagerSiteEventArgs(args.Site));
		}

		/// <summary>
		/// Creates an appropriate contents manager
		/// </summary>
		/// <param name="networkConfiguration"></param>
		/// <returns></returns>
		protected abstract Talnelio.Common.SPS2003Handler.ISPSContentsManager CreateContentsManager(Talnelio.Common.SPS2003Handler.SPS2003NetworkConfiguration networkConfiguration);
		/// <summary>
		/// Called by GetRootSites and GetSiteSubItems for every site that is read.
		/// </summary>
		protected abstract void SetSiteSecurity(SPS2003Site site, Talnelio.Common.SPS2003Handler.Site siteManager);
		/// <summary>
		/// Decides modifiability in ConvertManagerPropertyToInfoItemProperty.
		/// </summary>
		protected abstract bool CanPropertyBeModified(Talnelio.Common.SPS2003Handler.Property managerProperty);
		public abstract bool CheckAdConnectivity(string userName, string password, string domainName);
		public abstract string[] GetCachedDomainsList(string[] domainList);
		public abstract string GetValidNameForDomain(string inDomainName, string username, string password);
		#endregion Methods

		#region IDisposable implementation

		/// <summary>
		/// Clears the queues, caches and server list, detaches from and disposes the contents
		/// manager, then disposes the base; _disposed makes a second call do nothing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				_skippedSpsItems.Clear();
				_spsVirtualServers.Clear();
				_virtualServersRootSitesCache.Clear();
				_loadedSpsItems.Clear();
				VirtualServers = null;

				if (_contentsManager != null)
				{
					_contentsManager.SiteRead -= ContentsManager_SiteRead;
					(_contentsManager as IDisposable).Dispose();
				}

				base.Dispose(disposing);

				_disposed = true;
			}
		}

		#endregion
	}
}

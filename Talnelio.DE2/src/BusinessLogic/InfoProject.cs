/*
 * Manages one project file and its database connection, and keeps a registry of info stores with
 * their source or target location plus an optional db handler for each. AddStore and RemoveStore
 * change the registry, and each raises an event. Load reads the source stores one by one and then
 * the target stores in parallel. Save writes sources before targets under a lock, records the save
 * time in the Version table and closes the connection. Backup and restore copy the project file
 * beside itself, the IsLoading, IsSaving and IsBackingUp flags gate those copies and IsReady, and
 * Dispose raises Closing before releasing handlers, stores and the database boundary.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.Exporter;
using Talnelio.DE2.BusinessLogic.MessageBoxes;
using static Talnelio.DE2.Common.StringResource;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.GUI;
using Talnelio.Common.Commands;
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Data;
using System.IO;
using System.Threading;

namespace Talnelio.DE2.BusinessLogic
{
	public abstract class InfoProject: IDisposable
	{
		#region Fields

        /// <summary>
        /// Passed as the threshold to Utils.AnalyzeDriveSpace; Save refuses to run when that check
        /// fails.
        /// </summary>
        private int thresold = 256;
		private DbBoundary _dbBoundary;
		private string _projectFilePath;
		private string _backupFilePath;

		/// <summary>
		/// The registry of stores: its key set is the project's store list, and the value is where
		/// each store sits.
		/// </summary>
		private readonly Dictionary<InfoStore, InfoStoreLocation> _infoStoresToLocation = new Dictionary<InfoStore, InfoStoreLocation>();
		private readonly Dictionary<InfoStore, InfoStoreDbHandler> _storesDbHandlers = new Dictionary<InfoStore, InfoStoreDbHandler>();
		/// <summary>
		/// Source handlers created lazily by GetStoreHandler and kept until EndCommit cleans them
		/// up and drops them.
		/// </summary>
		private readonly Dictionary<InfoStore, InfoStoreSourceHandler> _storesHandlers = new Dictionary<InfoStore, InfoStoreSourceHandler>();

		private bool _isLoading = false;
		private bool _isSaving = false;
		private bool _isBackingUp = false;
		private bool _disposed = false;

		private DateTime _lastSaveTime = DateTime.Now;
		/// <summary>
		/// Held for the whole of Save, so two saves never interleave their handler updates and
		/// connection close.
		/// </summary>
		private object _lockObject = new object();

		//this is the thread owner of the project (in multi thread commands mode)
		private Mutex _projectMutex;

		#endregion

		protected InfoProject(string projectFilePath, DbBoundary dbBoundary)
		{
			if (projectFilePath == null)
			{
				throw new ArgumentNullException("projectFilePath");
			}

			// The cast to object forces a plain reference comparison, so any overloaded == on
			// DbBoundary is not used.
			if ((object)dbBoundary == null)
			{
				throw new ArgumentNullException("dbBoundary");
			}

			_projectFilePath = projectFilePath.Trim();
			// The path is trimmed before the check, so a path of only spaces counts as empty.
			if (_projectFilePath.Length == 0 || !File.Exists(_projectFilePath))
			{
				throw new ArgumentException("Project path is empty or does not exist.", "projectFilePath");
			}

			// The log folder sits beside the project file (see LogFullPath) and is created before
			// logging starts.
			if (!Directory.Exists(LogFullPath))
			{
				Directory.CreateDirectory(LogFullPath);
			}

			Log.InitializeLog(LogFullPath);
			Log.WriteLine(LogLevel.DBG, this, "Currently using {0} db type", dbBoundary.BackendDb);
			_dbBoundary = dbBoundary;
		}

		#region Properties

		public abstract Guid ProjectId { get; }

		public void RevertToDataBase(string projectFilePath)
		{
			DbBoundaryUtils.BackEndDbType dbType = _dbBoundary.BackendDb;

			_dbBoundary.Dispose();
			// The backend type is read before the old boundary is disposed, so the new one uses
			// the same kind of database; the project file path field is left unchanged.
			_dbBoundary = DbBoundaryUtils.GetDbBoundary(projectFilePath, InfoProjectHelper.GetDbPassword(), dbType);
		}

		public InfoStore AddStore(Type infoStoreType, InfoStoreLocation location)
		{
			if (infoStoreType == null)
			{
				throw new ArgumentNullException("infoStoreType");
			}

			// IsSubclassOf is false for InfoStore itself, so only derived types pass; the type
			// also needs a parameterless constructor for Activator.
			if (!infoStoreType.IsSubclassOf(typeof(InfoStore)))
			{
				throw new ArgumentException(StringResourceManager.Instance[Strings.ErrInvalidType], "infoStoreType");
			}

			var infoStore = (InfoStore)Activator.CreateInstance(infoStoreType);
			// The store is linked to this project before it is registered and before its db
			// handler is created.
			infoStore.SetInfoProject(this);

			lock (_infoStoresToLocation)
			{
				_infoStoresToLocation.Add(infoStore, location);
			}

			// A store may have no db handler; such a store is skipped by Save, Modified and Load.
			InfoStoreDbHandler dbHandler = infoStore.CreateDbHandler();
			if (dbHandler != null)
			{
				_storesDbHandlers.Add(infoStore, dbHandler);
			}

			// Subscribers see the store already registered and, if it has one, with its db handler
			// in place.
			if (InfoStoreAdded != null)
			{
				InfoStoreAdded(this, new InfoStoreEventArgs(infoStore));
			}

			return infoStore;
		}

        public bool Contains(InfoStore infoStore)
        {
            if (_infoStoresToLocation.ContainsKey(infoStore))
            {
                return true;
            }
            return false;
        }

        public void RemoveStore(InfoStore infoStore)
        {
            // The store is disconnected first, and any pending changes in its db handler are then
            // flushed before it leaves the registry.
            infoStore.Disconnect();

            InfoStoreDbHandler storeDbHandler;
            if (this._storesDbHandlers.TryGetValue(infoStore, out storeDbHandler))
            {
                storeDbHandler.Update(false, false);
            }

            lock (this._infoStoresToLocation)
            {
                this._infoStoresToLocation.Remove(infoStore);
            }

            lock (this._storesDbHandlers)
            {
                this._storesDbHandlers.Remove(infoStore);
            }

            if (InfoStoreRemoved != null)
            {
                InfoStoreRemoved(this, new InfoStoreEventArgs(infoStore));
            }

        }
        
        public InfoStore GetInfoStoreByType(string type, InfoStoreLocation location)
        {
            InfoStore result = null;
            foreach (KeyValuePair<InfoStore, InfoStoreLocation> pair in _infoStoresToLocation)
            {
                InfoStore store = pair.Key;
                InfoStoreLocation loc = pair.Value;
                // The match uses the short type name without namespace and is case-sensitive; the
                // first match in dictionary order wins, and null means none.
                if (store.GetType().Name.Equals(type) && loc == location)
                {
                    result = store;
                    break;
                }
            }
            return result;
        }

        internal InfoStore GetTargetInfoStore()
        {
            // Uses the store's own Location property, not the location recorded in the registry.
            return InfoStores.FirstOrDefault(t => t.Location == InfoStoreLocation.Target);
        }

        /// <summary>
        /// Save project to database
        /// </summary>
        public bool Save()
        {
            // On a failed space or file check, the user sees a message box and false is returned
            // without touching the database.
            if (!Utils.AnalyzeDriveSpace(this._projectFilePath, thresold))
            {
                MessageBoxManager.Instance.Show(VisualContainer.CurrentForm, "Save.NoMinFreeSpace");
                return false;
            }

            if (!File.Exists(_projectFilePath))
            {
                MessageBoxManager.Instance.Show(VisualContainer.CurrentForm, "FileNotFound", this._projectFilePath);
                return false;
            }

            Log.WriteLine(LogLevel.DBG, this, string.Format("Project save started at {0}:{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.Millisecond));
            lock (_lockObject)
            {
                DbBoundary.CompressDatabase();
                Exception dbSaveException = null;
                //an indicator to check if project was modified to avoid needless compress
                bool isModified = false;

                _isSaving = true;
                // OrderBy on a bool sorts false before true, so Source entries (false) come before
                // every other location.
                foreach (KeyValuePair<InfoStore, InfoStoreLocation> pair in _infoStoresToLocation.OrderBy(p => p.Value != InfoStoreLocation.Source)) // sources first, as Load: a target names its items' sources by their db ids
                {
                    InfoStore store = pair.Key;
                    if (store != null)
                    {
                        // The store is looked up again by type name and location, and the save is
                        // skipped while that store is loading or reading.
                        InfoStore workingStore = GetInfoStoreByType(store.GetType().Name, pair.Value);

                        if (!workingStore.IsLoading && !workingStore.IsReading)
                        {
                            try
                            {
                                InfoStoreDbHandler dbHandler;
                                if (_storesDbHandlers.TryGetValue(store, out dbHandler))
                                {
                                    if (dbHandler.HasUnsavedModifications)
                                    {
                                        isModified = true;
                                    }
                                    // Update runs even when the handler reports no unsaved
                                    // changes; isModified only records whether any had them.
                                    dbHandler.Update(true, true);
                                }
                            }
                            catch (Exception ex)
                            {
                                dbSaveException = ex;
                                // The first failing handler ends the loop, so stores after it in
                                // the order are not written.
                                break;
                            }
                        }
                    }
                }

                // When nothing was modified, a missing project file is reported as a failure here
                // and not left for a later step.
                if (dbSaveException == null && !isModified && !File.Exists(_projectFilePath))
                {
                    dbSaveException = new FileNotFoundException("Project file was not found or is corrupt", _projectFilePath);
                }

                if (dbSaveException == null)
                {
                    // Only a save without errors updates the stored save time.
                    this.LastSaveTime = DateTime.Now;
                    this.SaveLastTimeSaved();
                }

                //Important! close saved db file 
                DbBoundary.CloseConnection();
                // The connection is closed and the flag cleared before any failure is rethrown, so
                // a failed save still leaves the project out of the saving state.
                _isSaving = false;
                Log.WriteLine(LogLevel.DBG, this, string.Format("Project save ended at {0}:{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.Millisecond));

                if (dbSaveException != null)
                {
                    Log.WriteLine(this, "Critical failure while saving project", dbSaveException);
                    throw dbSaveException;
                }
            }

            return true;
        }

        public void Compact()
        {
            if (DbBoundary != null)
            {
                try
                {
                    // Disposal errors are ignored, and the field keeps the disposed boundary, so
                    // DbBoundary still returns it afterwards.
                    this._dbBoundary.Dispose();
                }
                catch { }
            }
        }

        public bool BackUpBeforeDisconnect()
        {
            try
            {
                _isBackingUp = true;
                // No copy is made while a save or load is running or when the project file is
                // gone.
                if ((this.IsSaving || this.IsLoading) || (!File.Exists(_projectFilePath)))
                    return false;

                string newFileName = _projectFilePath;
                // Everything from the last dot on is replaced, so "proj.tde" becomes
                // "proj_BeforeDisconnect.tde"; a name with no dot makes Substring throw, which
                // returns false.
                newFileName = newFileName.Substring(0, newFileName.LastIndexOf('.')) + "_BeforeDisconnect.tde";
                // An earlier backup with the same name is overwritten.
                File.Copy(_projectFilePath, newFileName, true);
                _backupFilePath = newFileName;
            }
            catch
            {
                _isBackingUp = false;
                return false;
            }

            finally
            {
                // The finally block clears the flag on every path, including the early return.
                _isBackingUp = false;
            }

            return true;
        }

        public bool ReplaceProjectFileWithBackupFile()
        {
            try
            {
                // Only a backup recorded by BackUpBeforeDisconnect since the last change of
                // ProjectFilePath can be restored, and only when no load or save is running.
                if ((this.IsLoading || this.IsSaving) || (string.IsNullOrEmpty(_backupFilePath) || (!File.Exists(_backupFilePath))))
                    return false;
                // Any copy failure, such as a locked file, is turned into a false result.
                File.Copy(_backupFilePath, _projectFilePath, true);
            }
            catch
            {
                return false;
            }

            return true;
        }

		#endregion

		#region Methods

		public InfoStoreLocation GetInfoStoreLocation(InfoStore infoStore)
		{
			InfoStoreLocation result;
			// A store that was never added, or has been removed, reports Unknown rather than
			// throwing.
			if (!_infoStoresToLocation.TryGetValue(infoStore, out result))
			{
				return InfoStoreLocation.Unknown;
			}
			return result;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Get the indicator whether project is modified after last save
		/// </summary>
		public bool Modified
		{
			get
			{
				// A store without a db handler counts as unmodified, so a project made only of
				// such stores is never Modified.
				foreach (KeyValuePair<InfoStore, InfoStoreLocation> pair in _infoStoresToLocation)
				{
					InfoStore store = pair.Key;
					InfoStoreDbHandler dbHandler;
					if (_storesDbHandlers.TryGetValue(store, out dbHandler))
					{
						if (dbHandler.HasUnsavedModifications)
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Default Language is always English
		/// </summary>
		public int DefaultLanguageLCID
		{
			get
			{
				return 1033; //This LCID value represents english language.
			}
		}

		/// <summary>
		/// Returns a list containing all load stores
		/// </summary>
		/// <returns></returns>
		public IEnumerable<InfoStore> InfoStores
		{
			get
			{
				if (_infoStoresToLocation == null || _infoStoresToLocation.Count == 0)
				{
					return Talnelio.Common.Collection.EmptyArray<InfoStore>.Instance;
				}
				// A new list is built on each call, so callers can iterate it while stores are
				// added or removed.
				return this._infoStoresToLocation.Keys.ToList<InfoStore>();
			}
		}

		public Mutex ProjectMutex {
			get { return _projectMutex; }
			set
			{
				// Setting the same mutex again is a no-op; a different value, including null,
				// closes the previous mutex first.
				if (ReferenceEquals(value, _projectMutex))
					return;

				if (_projectMutex != null)
					_projectMutex.Close();

				_projectMutex = value;
			}
		}

		public string ProjectFolder
		{
			get
			{
				return new FileInfo(_projectFilePath).DirectoryName;
			}
		}

		public string ProjectBackupFilePath
		{
			get { return _backupFilePath; }
		}

		public string ProjectFilePath
		{
			get { return _projectFilePath; }
			set
			{
				if (_projectFilePath == value)
					return;

				_projectFilePath = value;
				// A new path forgets the backup, since that backup belongs to the old file.
				_backupFilePath = null;
			}
		}

		public string LogFullPath
		{
			get
			{
				// Trailing backslashes of the directory are trimmed before "\Log" is appended, so
				// "folder\p.tde" gives "folder\Log".
				return (Path.GetDirectoryName(_projectFilePath).TrimEnd(StringSplits.BackSlash) + "\\Log");
			}
		}

        public DateTime LastSaveTime
        {
            get { return _lastSaveTime; }
            set
            {
                // Setting the value also rewrites the LastTimeSaved row in the database, and does
                // so before the field changes.
                SaveLastTimeSaved();
                _lastSaveTime = value;
            }
        }

        private void SaveLastTimeSaved()
        {
            try
            {
                // The delete and insert commands are built once, cached by name in the boundary,
                // and reused on later saves.
                IDbCommand cmd = DbBoundary.TryGetDataCommand("DeleteLastTimeSavedValueCommand");
                // The connection is checked before the first command runs, since Save and Load
                // close it when they finish.
                this._dbBoundary.VerifyConnection();
                if (cmd == null)
                {
                    // Deleting first keeps at most one LastTimeSaved row in Version.
                    cmd = DbBoundary.CreateDataCommand("DELETE FROM Version WHERE DataKey = 'LastTimeSaved'");
                    DbBoundary.AddCommandToCache("DeleteLastTimeSavedValueCommand", cmd);
                }
                cmd.ExecuteNonQuery();

                cmd = DbBoundary.TryGetDataCommand("AddLastTimeSavedValueCommand");
                if (cmd == null)
                {
                    cmd = DbBoundary.CreateDataCommand("INSERT INTO Version (DataKey, DataValue) Values ('LastTimeSaved', @value)");
                    // HH is the 24-hour clock, so 14:05 is stored as 14:05.
                    cmd.Parameters.Add(DbBoundary.CreateDataParameter("@value", DateTime.Now.ToString("dd\\/MM\\/yyyy HH:mm:ss")));
                    DbBoundary.AddCommandToCache("AddLastTimeSavedValueCommand", cmd);
                }
                // The cached insert command gets a fresh time on every call; the escaped slashes
                // in the format stay literal slashes whatever the culture's date separator is.
                DbBoundary.SetDataParameterValue(cmd, "@value", DateTime.Now.ToString("dd\\/MM\\/yyyy HH:mm:ss"));
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Failures are only logged, so a save does not fail because its time stamp could
                // not be written.
                Log.WriteLine(LogLevel.ERR, this, "Error while saving project's LastTimeSaved", ex);
            }
        }

		public DbBoundary DbBoundary
		{
			get
			{
				return _dbBoundary;
			}
		}

		public Dictionary<InfoStore, InfoStoreDbHandler> StoresDbHandlers
		{
			get
			{
				// A copy is returned, so callers cannot add or remove handlers in the project's
				// own map.
				return new Dictionary<InfoStore, InfoStoreDbHandler>(_storesDbHandlers);
			}
		}

		public IInfoStoreVisualContainer VisualContainer { get; set; }


        /// <summary>
        /// Load project from database
        /// </summary>
        /// <param name="infoStores">Infostores to load</param>
        /// <param name="psi">ProgressStatusIndicator to track the loading progress</param>
        public void Load(IEnumerable<InfoStore> infoStores, IProgressStatusIndicator psi)
        {
            ConcurrentDictionary<InfoStore, double> storeProgress;
            // The current thread's command is captured here so the parallel workers below can be
            // associated with it.
            var currCmd = CommandManager.ThreadCommand;

            Exception executionException = null;
            Log.WriteLine(LogLevel.DBG, this, string.Format("Project load started at {0}:{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.Millisecond));
            try
            {
                _isLoading = true;
                storeProgress = new ConcurrentDictionary<InfoStore, double>();
                // An early return still runs the finally block, which closes the connection and
                // clears the loading flag.
                if (psi != null && psi.StopSignaled)
                    return;

                // Source stores load one at a time and all of them finish before any target
                // starts.
                foreach (var infoStore in infoStores.Where(i => i.Location == InfoStoreLocation.Source))
                {
                    if (psi != null && psi.StopSignaled)
                        break;

                    InfoStoreDbHandler handler;
                    if (!_storesDbHandlers.TryGetValue(infoStore, out handler) || handler == null)
                        continue;

                    if (psi != null)
                    {
                        var store = infoStore;
                        handler.ProgressStatusIndicator.ProgressStatusUpdated += (s, e) =>
                        {
                            storeProgress[store] = e.Progress;
                            // Each store's latest progress is kept, and the sum is reported as is
                            // when it lies strictly between 0 and 1, otherwise it is averaged over
                            // the stores that have reported: 0.5 and 0.75 give 1.25/2 = 0.625,
                            // while 0.3 and 0.2 give 0.5.
                            double progress = storeProgress.Sum(kvp => kvp.Value);
                            psi.Update(progress > 0 && progress < 1 ? progress : progress / storeProgress.Count, e.Status);
                        };
                    }

                    try
                    {
                        handler.GetLoadSize();
                        handler.Load();
                    }
                    catch (Exception e)
                    {
                        // A failing source store does not stop the others; only the last exception
                        // is kept and rethrown at the end.
                        executionException = e;
                    }
                }

                // Target stores load in parallel, each worker being first associated with the
                // captured command.
                Parallel.ForEach(infoStores.Where(i => i.Location == InfoStoreLocation.Target), (infoStore, pls) =>
                {
                    currCmd.AssociateCommandToThread(Thread.CurrentThread);
                    if (psi != null && psi.StopSignaled)
                    {
                        // Break stops new iterations from starting, but iterations already running
                        // still finish.
                        pls.Break();
                        return;
                    }

                    InfoStoreDbHandler handler;
                    if (!_storesDbHandlers.TryGetValue(infoStore, out handler) || handler == null)
                        return;

                    if (psi != null)
                    {
                        handler.ProgressStatusIndicator.ProgressStatusUpdated += (s, e) =>
                        {
                            storeProgress[infoStore] = e.Progress;
                            double progress = storeProgress.Sum(kvp => kvp.Value);
                            psi.Update(progress > 0 && progress < 1 ? progress : progress / storeProgress.Count, e.Status);
                        };
                    }

                    try
                    {
                        handler.GetLoadSize();
                        handler.Load();
                    }
                    catch (Exception e)
                    {
                        executionException = e; // Important: Rethrow this exception on main execution thread
                    }
                });
            }
            finally
            {
                if (DbBoundary != null)
                {
                    DbBoundary.CloseConnection();
                }

                _isLoading = false;

                // Any kept exception is wrapped and rethrown after cleanup; a ThreadAbortException
                // is not wrapped. The end of the load is logged only when nothing was thrown.
                if (executionException != null && !(executionException is ThreadAbortException))
                {
                    throw new Exception("Failed during load of project.", executionException);
                }                
            }
            Log.WriteLine(LogLevel.DBG, this, string.Format("Project load ended at {0}:{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.Millisecond));
        }

		public bool IsLoading
		{
			get { return _isLoading; }
		}

		public bool IsSaving
		{
			get { return _isSaving; }
		}

		public bool IsBackingUp
		{
			get { return _isBackingUp; }
		}

		/// <summary>
		/// Returns true if all the infostores are ready.
		/// A Loading project or compact while saving is not ready,
		/// </summary>
		public bool IsReady
		{
			get
			{
				// Loading is not checked here; a project counts as ready when no save or backup is
				// running and every registered store reports ready, which holds trivially with no
				// stores.
				if (_isSaving || _isBackingUp)
				{
					return false;
				}
				return this._infoStoresToLocation.Select(kvp => kvp.Key).All(infoStore => infoStore.IsReady);
			}
		}
		#endregion

		#region Events
		public event EventHandler<InfoStoreEventArgs> InfoStoreRemoved;
		public event EventHandler<InfoStoreEventArgs> InfoStoreAdded;
		public event EventHandler Closing;
		#endregion

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~InfoProject()
		{
			Dispose(false);
		}

		/// <summary>
		/// Managed cleanup runs only on an explicit Dispose; the finalizer path just marks the
		/// object disposed, and later calls do nothing.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
                    // Closing is raised first, so listeners still see the stores, handlers and
                    // database.
                    if (Closing != null)
                    {
                        Closing(this, EventArgs.Empty);
                    }

					// Dispose Managed resources 
					if (_storesDbHandlers != null)
					{
						foreach (InfoStoreDbHandler handler in _storesDbHandlers.Values)
						{
							handler.Dispose();
						}
						_storesDbHandlers.Clear();
					}

					if (_storesHandlers != null)
					{
						// Cached source handlers are dropped without AfterCommitCleanUp, unlike in
						// EndCommit.
						_storesHandlers.Clear();
					}

					// InfoStores takes a snapshot of the registry, which is cleared only after
					// every store has been closed.
					foreach (InfoStore store in InfoStores)
					{
						store.CloseStore();
					}

					if (_dbBoundary != null)
					{
						_dbBoundary.Dispose();
					}
					_dbBoundary = null;
					_infoStoresToLocation.Clear();

                    AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(ECMAssemblyResolver.ERoom_AssemblyResolve);
				}

				_disposed = true;
			}
		}
		#endregion
        public string GetTargetInfostoreName()
        {
            // First throws when no store is registered as Target, and the match uses the
            // registry's location rather than the store's Location property.
            return _infoStoresToLocation.First(x => x.Value == InfoStoreLocation.Target).Key.InfoStoreType.ToString();
        }

		#region Transaction

		internal void EndCommit()
		{
			// Every source handler created since the last commit is cleaned up, then the cache is
			// emptied so the next GetStoreHandler builds a new one.
			foreach (var item in _storesHandlers)
			{
				item.Value.AfterCommitCleanUp();
			}
			_storesHandlers.Clear();
		}

		public InfoStoreSourceHandler GetStoreHandler(InfoStore store)
		{
			InfoStoreSourceHandler sourceHandler;
			// At most one source handler exists per store between commits; the first request
			// creates and caches it.
			if (!_storesHandlers.TryGetValue(store, out sourceHandler))
			{
				sourceHandler = store.CreateSourceHandler();
				_storesHandlers[store] = sourceHandler;
			}
			return sourceHandler;
		}
		#endregion
	}
}

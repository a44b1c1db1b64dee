/*
 * Hosts the licensing logic behind a single shared WCF service instance that keeps the current
 * license key in memory and persists it. The key comes from a local XML file, from the cloud with
 * saved credentials, or from a client-supplied response, and it is saved back through the same XML
 * envelope handler. Clients ask whether an action fits the license, and performed actions are
 * charged against the key. In production mode they are also queued in memory and in a SQLite
 * store. A 20-second timer pushes that queue to the cloud, swaps in the returned key and locks the
 * key whenever the sync fails, while a 10-second timer keeps rewriting the key file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Threading;
using Talnelio.Common.License;
using Talnelio.Common.LicensingService.DatabaseHandler;
using Talnelio.Common.SPS2007LicenseService.CloudModels;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.CloudLicensingHelper;
using Talnelio.Common.Branding;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Talnelio.Common.SPS2007LicenseService
{
    /// <summary>
    /// Single instance mode means one object serves every client call and both timers, so all
    /// fields below are shared across concurrent threads.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class LicensingService : ILicenseManager, ILicensingService
    {
        /// <summary>
        /// Drives the cloud sync. It is created only by the production constructor, so the free
        /// edition never syncs.
        /// </summary>
        private Timer _loadLicenseTimer;
        /// <summary>
        /// Periodically rewrites the current key to disk so in-memory changes from actions and
        /// syncs reach the file.
        /// </summary>
        private Timer _savelicenseActionsTimer;
        /// <summary>
        /// Identity of this service instance, written into the saved service details as a braced
        /// GUID string.
        /// </summary>
        private readonly Guid _uid;

        /// <summary>
        /// The current license key that every operation reads and replaces. A null value means no
        /// license, which most paths treat as "not allowed" or "not found".
        /// </summary>
        private LicensingServiceLicenseKey _licenseFile;
        /// <summary>
        /// UIDs of licenses already applied, used to refuse reapplying one. Only the free-edition
        /// constructor assigns it.
        /// </summary>
        private List<string> _usedLicenseUids;
        private string _defaultLicenseLocation;
        private string _defaultLicenseSaveLocation;
        /// <summary>
        /// Serializes writes of the key file between the save timer's pool thread and service
        /// calls.
        /// </summary>
        private readonly object _credentialsLocker;

        /// <summary>
        /// Lazily resolved and cached by the matching static property, so the path lookup and
        /// directory creation happen once per process.
        /// </summary>
        private static string _defaultServiceCredentialSaveLocation;
        
        private static string _defaultServiceDetailsSaveLocation;

        /// <summary>
        /// Persistent store for pending actions so queued actions outlive a restart. Only the
        /// production constructor creates it.
        /// </summary>
        private readonly DatabaseHandlerBase _databaseHandler;

        /// <summary>
        /// Parameterless entry point. It gives the instance a fresh GUID and takes the production
        /// path.
        /// </summary>
        public LicensingService()
            :this(Guid.NewGuid())
        {
        }

        /// <summary>
        /// Defaults to production. The free-edition constructor overwrites it, which a readonly
        /// field allows inside a constructor.
        /// </summary>
        public readonly LicenseMode _licenseMode = LicenseMode.ProductionLicense;
        /// <summary>
        /// Guards the pending-action list, the database rows and the cloud sync together, so no
        /// action can be added between sending the queue and clearing it.
        /// </summary>
        private object _lockObjectSyncLicense = new object();

        /// <summary>
        /// In-memory mirror of the pending actions kept in the database. The sync prefers it when
        /// the database holds fewer rows.
        /// </summary>
        private List<CloudLicenseActionDetails> _licenseActions;
        /// <summary>
        /// Production setup: resolves the license paths (migrating an old file if needed), opens
        /// the database handler and starts both timers. Timers start last, so their first ticks see
        /// fully built fields.
        /// </summary>
        public LicensingService(Guid uid)
        {
            this._uid = uid;
            _credentialsLocker = new object();
            // Read path may migrate the file from the executable folder into the shared data
            // folder. See GetCommonPath.
            this.DefaultLicenseLocation = GetCommonPath("License.xml");
            this._defaultLicenseSaveLocation = GetCommonSavePath("License.xml");
            this._databaseHandler = new SQLiteDatabaseHandler();

            Log.SetSeparateLogFile("LicensingService", "LicensingService");

            this._licenseActions = new List<CloudLicenseActionDetails>();

            // Sync runs every 20000 ms. The handler stops and restarts the timer, so a slow sync
            // never overlaps the next tick.
            _loadLicenseTimer = new Timer(20000); // 20 seconds
            _loadLicenseTimer.Elapsed += SyncLicenseTimer;
            _loadLicenseTimer.Start();

            // Every 10000 ms the current key is saved on a pool thread. SaveLicense returns at
            // once while there is no key.
            _savelicenseActionsTimer = new Timer(10000); // 10 seconds
            _savelicenseActionsTimer.Elapsed += SaveLicenseActions;
            _savelicenseActionsTimer.Start();
        }

        /// <summary>
        /// Free-edition setup: uses its own file name and keeps the supplied list of used UIDs. It
        /// creates no sync timer and no database handler, and since the mode is FreeEdition,
        /// PerformAction queues nothing.
        /// </summary>
        public LicensingService(Guid uid, List<string> usedLicenseUids)
        {
            this._uid = uid;
            this._usedLicenseUids = usedLicenseUids;
            this._licenseMode = LicenseMode.FreeEdition;

            this.DefaultLicenseLocation = GetCommonPath(@"License_Free.xml");
            this._defaultLicenseSaveLocation = GetCommonSavePath(@"License_Free.xml");
            _credentialsLocker = new object();

            Log.SetSeparateLogFile("LicensingService", "LicensingService");

            _savelicenseActionsTimer = new Timer(10000); // 10 seconds
            _savelicenseActionsTimer.Elapsed += SaveLicenseActions;
            _savelicenseActionsTimer.Start();
        }

        /// <summary>
        /// Stopping first prevents re-entry while a cloud call is still running. The sync catches
        /// all its own exceptions, so the restart is always reached.
        /// </summary>
        private void SyncLicenseTimer(object sender, ElapsedEventArgs e)
        {
            _loadLicenseTimer.Stop();
            this.SyncLicenceAndLockUnlockLicense();
            _loadLicenseTimer.Start();
        }
        
        /// <summary>
        /// Hands the save to the thread pool so the timer callback itself returns quickly.
        /// </summary>
        private void SaveLicenseActions(object sender, ElapsedEventArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(DoScheduledWork));
        }

        private void DoScheduledWork(object state)
        {
            this.SaveLicense();
        }

        /// <summary>
        /// Applies a license supplied as XML, decrypting it with the machine code given in the
        /// request rather than the local one. Failures are reported in the response instead of
        /// being thrown.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SetLSLicenseResponse SetLicenseOnPrem(SetLSLicenseRequest request)
        {
            SetLSLicenseResponse response = new SetLSLicenseResponse();
            try
            {
                var prodKeyHandler = new LicenseServiceLicenseXmlEnvelopeHandler(request.machineCode);
                LicensingServiceLicenseKey license = null;

                // An empty XML string leaves the key null and skips loading.
                bool temp = 
                    string.IsNullOrEmpty(request.lsLicenseXml);

                if (!temp)
                {
                    license = prodKeyHandler.LoadKeyFromString(request.lsLicenseXml);
                }

                // A UID found in the used list is refused, but this check applies only once a
                // license is already loaded.
                if (this._licenseFile != null && _usedLicenseUids.Contains(license.UID))
                {
                    response.warningAndErrors = new WarningOrErrorStruct();
                    response.warningAndErrors.Message = "License has been used, kindly contact support@vendor.example";
                    response.warningAndErrors.Error = EErrors.IncorrectLicense;
                }
                else
                {
                    // The license must have been generated within the last seven days. For
                    // example, one generated on the 1st gives the 8th after AddDays(7), so on the
                    // 9th it is rejected.
                    if (license.GenerationDate.AddDays(7) < DateTime.Now)
                    {
                        response.warningAndErrors = new WarningOrErrorStruct();
                        response.warningAndErrors.Message = "Machine code change is allowed for 7 days since last generatemachinecode file creation date";
                        response.warningAndErrors.Error = EErrors.IncorrectLicense;
                    }
                    else
                    {
                        // Accepting a license records its UID before saving, so the service
                        // details written next already include it in their history.
                        this._licenseFile = license;
                        _usedLicenseUids.Add(_licenseFile.UID);
                        this.SaveLicense();
                        this.SaveDetails();
                        this.logLicenseUID();
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch sets only a message, not an error code, so clients must check the
                // message for this failure.
                LogWriter.WriteMessage("Error - Unable to set the license", ex);
                response.warningAndErrors = new WarningOrErrorStruct();
                response.warningAndErrors.Message = "Error - Unable to set the license";
            }
            return response;
        }


        /// <summary>
        /// Replaces the current key with one converted from a cloud response. A null conversion is
        /// reported as LicenseNotAvailable and leaves the existing key untouched.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SetLSLicenseResponse SetLicense(CloudLicenseResponseModel CloudLicense)
        {
            SetLSLicenseResponse response = new SetLSLicenseResponse();
            try
            {
                var MachineCode = Talnelio.Common.License.LicensingServiceLicenseKey.GenerateLocalKey().ToString();

                var license = CloudLicensingClassHelper.GetLocalKeyFromCLoudResponse(CloudLicense);
                
                if (license == null)
                {
                    response.warningAndErrors = new WarningOrErrorStruct();
                    response.warningAndErrors.Message = "License could not be updated from Cloud";
                    response.warningAndErrors.Error = EErrors.LicenseNotAvailable;
                }
                else
                {
                    this._licenseFile = license;
                    this.SaveLicense();
                    this.logLicenseUID();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteMessage("Error - Unable to set the license", ex);
                response.warningAndErrors = new WarningOrErrorStruct();
                response.warningAndErrors.Message = "Error - Unable to set the license";
            }
            return response;
        }

        /// <summary>
        /// Asks the cloud for a license using the caller's credentials and this machine's locally
        /// generated code. The helper's result is returned as is.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public CloudLicenseResponseModel GetLicenseFromCloud(CloudLicenseRequest request)
        {
            CloudLicenseResponseModel SetLicenseRequest = new CloudLicenseResponseModel();

            try
            {
                var MachineCode = Talnelio.Common.License.LicensingServiceLicenseKey.GenerateLocalKey().ToString();
                return CloulLicenseAPIHelper.GetLicenseFromCloud(request.userName, request.passWord, MachineCode, false);
            }
            catch (Exception ex)
            {
                // On failure an empty model is returned whose message carries the exception text,
                // so the caller sees the raw cause.
                LogWriter.WriteMessage("Error - Unable to get license from cloud", ex);

                SetLicenseRequest.warningAndErrors = new WarningOrErrorStruct();
                SetLicenseRequest.warningAndErrors.Message = ex.Message;
            }
            return SetLicenseRequest;
        }

        /// <summary>
        /// Locks the in-memory key, writes it to the caller's file, then writes the locked state to
        /// the default location as well.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SaveLicenseAndLockResponse SaveLicenseAndLock(SaveLicenseAndLockRequest request)
        {
            SaveLicenseAndLockResponse response = new SaveLicenseAndLockResponse();

            try
            {
                string path = request.fileName;

                // Locking happens before writing, so the exported file contains the locked state.
                // With no key loaded this throws and the catch reports the generic error.
                this._licenseFile.LockLicense();

                string dest = path;
                this.SaveKeyFile(dest);
                // SaveKeyFile swallows its own errors, so checking that the file exists is the
                // only failure signal. In that case the lock is undone so the in-memory key
                // matches the missing file.
                if (!File.Exists(dest))
                {
                    this._licenseFile.UnLockLicense();
                    LogWriter.WriteLeveled(LogLevel.Low, $"{dest} license file doesn't exists");
                    throw new OperationCanceledException("License file doesn't exists");
                }

                this.SaveLicense();

                this.Log34();

                // A null warning struct is the success signal for this response.
                response.errorsAndWarnings = null;
            }
            catch (Exception ex)
            {
                response.errorsAndWarnings = new WarningOrErrorStruct();
                LogWriter.WriteMessage("Error - Unable to save license file", ex);
                response.errorsAndWarnings.Message = "Error - Unable to save license file";
            }

            return response;
        }

        /// <summary>
        /// Same as GetLicenseDetails with no request. The request argument is not read there.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public GetLicenseDetailsResponse GetLicense()
        {
            return this.GetLicenseDetails(null);
        }

        /// <summary>
        /// Writes proxy settings into the service's mapped config file under the shared data folder
        /// and reports the outcome through the return value and the ref message.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SaveProxySettings(ProxySettingsRequest request, ref string errorMessage)
        {
            bool result = false;

            try
            {
                string appConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talnelio", "bin", "Talnelio.Common.SPS2007LicenseService.dll.config");

                ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
                configMap.ExeConfigFilename = appConfigPath;
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);

                // The indexer yields null for a key that is not already in the file, which throws
                // here and ends up as a false result.
                config.AppSettings.Settings["ProxyUseProxyKey"].Value = request.UseProxy;
                config.AppSettings.Settings["ProxyServerKey"].Value = request.ProxyAddress;
                config.AppSettings.Settings["ProxyUserNameKey"].Value = request.Username;
                // Only the password is transformed, through Utils.EncryptString, before storing.
                // The other values are written as given.
                config.AppSettings.Settings["ProxyPasswordKey"].Value = Utils.EncryptString(request.Password);
                config.AppSettings.Settings["ProxyTimeOutKey"].Value = request.Timeout;
                config.Save(ConfigurationSaveMode.Modified);

                result = true;

                // Drops the cached appSettings section so later reads in this process pick up the
                // new values.
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (Exception ex)
            {
                result = false;
                errorMessage = ex.Message;
            }

            return result;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public GetLicenseDetailsResponse GetLicenseDetails(GetLicenseDetailsRequest request)
        {
            GetLicenseDetailsResponse response = new GetLicenseDetailsResponse();
            try
            {
                // Takes a local snapshot so a concurrent sync replacing the field cannot switch
                // keys between the null check and its use.
                var currentLicense = this._licenseFile;
                
                // Check Status
                if (currentLicense != null)
                {
                    // We have a license
                    response.licenseXml = this.GetLicenseXml();

                    // The machine code is regenerated on each call from the local key rather than
                    // stored.
                    response.machineCode = Talnelio.Common.License.LicensingServiceLicenseKey.GenerateLocalKey().ToString();

                    // The only warning produced here is LicenseLocked, and it is raised when any
                    // store's remaining quota is below 10 percent of its total, not from the key's
                    // locked flag.
                    if (this.IsQuotaLow())
                    {
                        response.warningsAndErrorsStruct = new WarningOrErrorStruct();
                        response.warningsAndErrorsStruct.Warning = EWarnings.LicenseLocked;
                    }
                    else
                    {
                        response.warningsAndErrorsStruct = null;
                    }
                }
                else
                {
                    // No license
                    response.warningsAndErrorsStruct = new WarningOrErrorStruct();
                    response.warningsAndErrorsStruct.Error = EErrors.LicenseNotFound;
                }
            }
            catch (Exception ex)
            {
                response.warningsAndErrorsStruct = new WarningOrErrorStruct();
                response.warningsAndErrorsStruct.Message = "Error - Unable to get license details";

                LogWriter.WriteMessage("Error - Unable to get license details", ex);
            }

            return response;
        }

        /// <summary>
        /// Logs the request and delegates to the private check. Exceptions become a FaultException
        /// carrying ExceptionDetail so the WCF client receives the cause.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool CanActionBePerformed(LicenseActionDetails actionDetails)
        {
            try
            {
                LogWriter.WriteMessage($"In CanActionBePerformed, action = {actionDetails.action}, sourceDetailsStr," +
                    $"{(actionDetails.sourceStoreDetailsStr ?? "N/A")}, targetDetailsStr = {(actionDetails.targetStoreDetailsStr ?? "N/A")}");

                return this.canActionBePerformed(actionDetails);
            }
            catch (Exception ex)
            {
                LogWriter.WriteMessage("Error - While checking if an action can be performed", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Charges an action against the key if it fits. Otherwise it clears the store licenses
        /// that refused it.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void PerformAction(LicenseActionDetails actionDetails)
        {
            try
            {
                if (this.canActionBePerformed(actionDetails))
                {
                    if (!string.IsNullOrEmpty(actionDetails.sourceStoreDetailsStr))
                    {
                        // Source and target are charged separately, each with the full action
                        // size. A store is skipped when its details string is empty.
                        bool res = this._licenseFile.PerformAction(actionDetails.SourceStoreDetails, actionDetails.actionSize, actionDetails.action);
                    }
                    if (!string.IsNullOrEmpty(actionDetails.targetStoreDetailsStr))
                    {
                        this._licenseFile.PerformAction(actionDetails.TargetStoreDetails, actionDetails.actionSize, actionDetails.action);
                    }
                    // Only production mode queues the action for the cloud sync.
                    if (_licenseMode == LicenseMode.ProductionLicense)
                    {
                        this.AddPendingAction(actionDetails);
                    }
                }
                else
                {
                    // Only the side that fails its own check is cleared. See
                    // ClearUnavailableInfoStoreLicenses.
                    this.ClearUnavailableInfoStoreLicenses(actionDetails);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteMessage("Error - unable to perform action", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// False when no key is loaded. Otherwise the key decides.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool CanPerformVerification()
        {
            try
            {
                if (this._licenseFile == null) return false;
                return this._licenseFile.IsMigrationVerificationValid();
            }
            catch (Exception ex)
            {
                LogWriter.WriteMessage("Error - Unable to verify license", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// A null request clears every store license on the key. Otherwise each side is rechecked
        /// on its own and only the side that would refuse the action is cleared, so a valid source
        /// survives a failing target.
        /// </summary>
        private void ClearUnavailableInfoStoreLicenses(LicenseActionDetails actionDetails)
        {
            if (actionDetails == null)
            {
                foreach (LicensingServiceInfoStoreLicense infostorelicense in _licenseFile.InfoStoreLicenses)
                {
                    _licenseFile.ClearInfoStoreLicense(infostorelicense.InfoStoreDetails);
                }
                return;
            }

            bool sourceRes = true;
            if (!string.IsNullOrEmpty(actionDetails.sourceStoreDetailsStr))
            {
                sourceRes = this._licenseFile.CanPerformAction(actionDetails.SourceStoreDetails, actionDetails.actionSize, actionDetails.action);
            }

            bool targetRes = true;
            if (!string.IsNullOrEmpty(actionDetails.targetStoreDetailsStr))
            {
                targetRes = this._licenseFile.CanPerformAction(actionDetails.TargetStoreDetails, actionDetails.actionSize, actionDetails.action);
            }

            if (!sourceRes)
            {
                this._licenseFile.ClearInfoStoreLicense(actionDetails.SourceStoreDetails);
            }

            if (!targetRes)
            {
                this._licenseFile.ClearInfoStoreLicense(actionDetails.TargetStoreDetails);
            }
        }

        /// <summary>
        /// Resolves a file under the shared data folder named after the company and migrates an
        /// older copy from the executable folder. If the shared copy exists, the old one is deleted
        /// on a best-effort basis.
        /// </summary>
        private static string GetCommonPath(string path)
        {
            string defaultLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Branding.Branding.CompanyName);

            if (!Directory.Exists(defaultLocation))
                Directory.CreateDirectory(defaultLocation);

            var result = Path.Combine(defaultLocation, path);
            var oldLocation = Path.Combine(Utils.GetExeFilePath(), path);

            if (File.Exists(result))
            {
                try
                {
                    if (File.Exists(oldLocation))
                    {
                        File.Delete(oldLocation);
                    }
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    // When the copy fails, for example because no old file exists, the old path is
                    // returned unless the shared copy appeared anyway. A failed delete after a
                    // good copy still returns the shared path.
                    File.Copy(Path.Combine(Utils.GetExeFilePath(), path), result);
                    File.Delete(Path.Combine(Utils.GetExeFilePath(), path));
                }
                catch
                {
                    if (!File.Exists(result))
                    {
                        return oldLocation;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the shared-folder path only, creating the folder if needed. No file is moved.
        /// </summary>
        private static string GetCommonSavePath(string path)
        {
            string defaultLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Branding.Branding.CompanyName);

            if (!Directory.Exists(defaultLocation))
                Directory.CreateDirectory(defaultLocation);

            return Path.Combine(defaultLocation, path);
        }

        public string DefaultLicenseLocation { get => _defaultLicenseLocation; set => _defaultLicenseLocation = value; }

        public string DefaultLicenseSaveLocation { get => _defaultLicenseSaveLocation; }

        /// <summary>
        /// Resolved once on first access, then served from the static cache.
        /// </summary>
        public static string DefaultServiceCredentialSaveLocation
        {
            get
            {
                if (!string.IsNullOrEmpty(_defaultServiceCredentialSaveLocation))
                    return _defaultServiceCredentialSaveLocation;

                _defaultServiceCredentialSaveLocation = GetCommonSavePath("ServiceDetailsCleaned.bin");

                return _defaultServiceCredentialSaveLocation;
            }
        }

        /// <summary>
        /// Same lazy caching as the credential location. Both getters build their path from the
        /// same file name.
        /// </summary>
        public static string DefaultServiceDetailsSaveLocation
        {
            get
            {
                if (!string.IsNullOrEmpty(_defaultServiceDetailsSaveLocation))
                    return _defaultServiceDetailsSaveLocation;

                _defaultServiceDetailsSaveLocation = GetCommonSavePath("ServiceDetailsCleaned.bin");

                return _defaultServiceDetailsSaveLocation;
            }
        }

        #region Private helper methods

        private void logLicenseUID()
        {
            if (_licenseFile != null)
                Log.WriteLine(LogLevel.Debug, "LicensingService", "License UID = {0}, license = {1}", _licenseFile.UID, _licenseFile.ToString());
            else
                Log.WriteLine(LogLevel.Debug, "LicensingService", "CurrentKey is null");
        }

        private void Log34()
        {
            Log.WriteLine(LogLevel.Debug, "LicensingService", "CurrentKey is saved");
        }

        private void logLoadedLicenseUID()
        {
            if (_licenseFile != null)
                Log.WriteLine(LogLevel.Debug, "LicensingService", "Loaded license UID = {0}, license = {1}", _licenseFile.UID, _licenseFile.ToString());
            else
                Log.WriteLine(LogLevel.Debug, "LicensingService", "Loaded key is null");
        }

        /// <summary>
        /// Encrypts with the local machine key. Every error is swallowed, so callers verify the
        /// result by checking that the file exists.
        /// </summary>
        private void SaveKeyFile(string path)
        {
            LicenseServiceLicenseXmlEnvelopeHandler keyHanlder = new LicenseServiceLicenseXmlEnvelopeHandler(LicensingServiceLicenseKey.GenerateLocalKey().ToString(), path);

            try
            {
                keyHanlder.SaveLicense(this._licenseFile);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads the key from the default location with the local machine key. On failure it first
        /// tries an old copy beside the save path, then the fallback key on the default file.
        /// </summary>
        private void LoadKeyFile()
        {
            LicenseServiceLicenseXmlEnvelopeHandler keyHandler = new LicenseServiceLicenseXmlEnvelopeHandler(LicensingServiceLicenseKey.GenerateLocalKey().ToString(), this.DefaultLicenseLocation);

            try
            {
                this._licenseFile = keyHandler.LoadLicense();
                logLoadedLicenseUID();
            }
            catch (Exception pKeyEx)
            {
                // The old name comes from replacing License.xml in the save path. For the
                // free-edition file name nothing matches, so the save path itself is tried.
                var pPath = this.DefaultLicenseSaveLocation.Replace("License.xml", "License_Old.xml");
                try
                {
                    if (File.Exists(pPath))
                    {
                        keyHandler = new LicenseServiceLicenseXmlEnvelopeHandler(LicensingServiceLicenseKey.GenerateLocalKey().ToString(), pPath);
                        this._licenseFile = keyHandler.LoadLicenseFromFile(pPath);
                    }
                    else
                    {
                        throw new Exception("License File doesn't exists.");
                    }
                }
                catch
                {
                    // If the fallback load also throws, the exception leaves this method to the
                    // caller.
                    LogWriter.WriteMessage("There was an error fetching the production license key going to load the development one", new object[0]);
                    // falling back to the Development Key
                    keyHandler = new LicenseServiceLicenseXmlEnvelopeHandler(LicensingServiceLicenseKey.GenerateFallBackKey().ToString(), this.DefaultLicenseLocation);
                    this._licenseFile = keyHandler.LoadLicense();
                }

                logLoadedLicenseUID();

                // The original exception is logged only when every attempt left the key null.
                if (this._licenseFile == null)
                {
                    LogWriter.WriteMessage("Error - Unable to load production key", pKeyEx);
                }
            }
        }

        /// <summary>
        /// Replaces the key with one fetched using saved credentials. A null response throws, while
        /// a response that converts to null leaves the current key in place.
        /// </summary>
        private void LoadLicenseFromCloud()
        {
            try
            {
                LogWriter.WriteMessage("Loading the license from cloud using the saved credential.");

                var cloudResponse =
                    CloulLicenseAPIHelper.GetLicenseFromCloudUsingExistingCredential();
                if (cloudResponse != null)
                {
                    var licenseFilefromCloud = CloudLicensingClassHelper.GetLocalKeyFromCLoudResponse(cloudResponse);
                    if (licenseFilefromCloud != null)
                    {
                        this._licenseFile = licenseFilefromCloud;
                        logLoadedLicenseUID();
                    }
                }
                else
                {
                    throw new Exception("No Cloud Response");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private string GetLicenseXml()
        {
            var prodKeyHandler = new LicenseServiceLicenseXmlEnvelopeHandler(LicensingServiceLicenseKey.GenerateLocalKey().ToString());
            return prodKeyHandler.GetLicenseXml(this._licenseFile);
        }

        /// <summary>
        /// Uses a snapshot only for the null check and then reads the field again. Either side
        /// passes when its details string is empty, so a request with neither side always passes
        /// once a key exists.
        /// </summary>
        private bool canActionBePerformed(LicenseActionDetails actionDetails)
        {
            var currentKey = this._licenseFile;
            if (currentKey == null) return false;

            bool sourceRes = true;
            if (!string.IsNullOrEmpty(actionDetails.sourceStoreDetailsStr))
            {
                sourceRes = this._licenseFile.CanPerformAction(actionDetails.SourceStoreDetails, actionDetails.actionSize, actionDetails.action);
            }

            bool targetRes = true;
            if (!string.IsNullOrEmpty(actionDetails.targetStoreDetailsStr))
            {
                targetRes = this._licenseFile.CanPerformAction(actionDetails.TargetStoreDetails, actionDetails.actionSize, actionDetails.action);
            }

            return sourceRes && targetRes;
        }
        #endregion

        /// <summary>
        /// The async void method returns at once and the work runs on the pool. It waits for the
        /// sync lock, so an action queued during a sync is added after the queue has been sent and
        /// cleared.
        /// </summary>
        private async void AddPendingAction(LicenseActionDetails actionDetails)
        {
            await Task.Run(() =>
            {
                lock (this._lockObjectSyncLicense)
                {
                    CloudLicenseActionDetails Action = new CloudLicenseActionDetails
                    {
                        license_id = this._licenseFile.UID,
                        action = actionDetails.action.ToString(),
                        action_size = actionDetails.actionSize,
                        source_store = string.IsNullOrEmpty(actionDetails.sourceStoreDetailsStr) ? string.Empty : actionDetails.SourceStoreDetails.Name,
                        target_store = string.IsNullOrEmpty(actionDetails.targetStoreDetailsStr) ? string.Empty : actionDetails.TargetStoreDetails.Name
                    };
                    // Kept in both places: the list for this process and the database so the
                    // action survives a restart. Store names fall back to empty strings when a
                    // side is absent.
                    _licenseActions.Add(Action);
                    _databaseHandler.AddPendingActions(Action);
                }
            });
        }

        /// <summary>
        /// Called only under the sync lock, after a successful cloud update. A new list is
        /// assigned, not cleared in place.
        /// </summary>
        private void ClearLicenseActions()
        {
            _licenseActions = new List<CloudLicenseActionDetails>();
            _databaseHandler.DeleteAllPendingActions();
        }

        /// <summary>
        /// A store is low when remaining times 10 is less than total. For example, with a total of
        /// 1000, a remaining of 99 gives 990 and counts as low, while 100 gives 1000 and does not.
        /// long.MaxValue is excluded before multiplying, which would overflow.
        /// </summary>
        private bool IsQuotaLow()
        {
            bool res = false;

            foreach (var infostorelicense in this._licenseFile.InfoStoreLicenses)
            {
                if ((infostorelicense.LicenseDetails.RemainingSizeQuota != long.MaxValue) &&
                    (infostorelicense.LicenseDetails.RemainingSizeQuota * 10 < infostorelicense.LicenseDetails.TotalSizeQuota))
                {
                    res = true;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Serializes, compresses and base64-encodes the current details, then overwrites the file
        /// with that text.
        /// </summary>
        private void _saveServiceDetails()
        {
            var savestringbase64 = Convert.ToBase64String(CompressorHelper.Compress(_getCurrentServiceDetails().GetBytes()));

            using (StreamWriter sw = new StreamWriter(DefaultServiceDetailsSaveLocation))
            {
                sw.Write(savestringbase64);
            }
        }

        /// <summary>
        /// Reverses the save steps. The trim lets the file carry surrounding whitespace or a
        /// trailing newline.
        /// </summary>
        private static ServiceDetails _getPreviousServiceDetails()
        {
            string resString;
            using (StreamReader sr = new StreamReader(DefaultServiceDetailsSaveLocation))
            {
                resString = sr.ReadToEnd();
            }
            return ServiceDetails.FromBytes(CompressorHelper.Decompress(Convert.FromBase64String(resString.Trim())));
        }

        private ServiceDetails _getCurrentServiceDetails()
        {
            var res = new ServiceDetails();
            
            // The B format writes the GUID inside braces with hyphens.
            res.serviceUid = _uid.ToString("B");

            // The history is set only for a non-empty list. Otherwise it keeps whatever default
            // ServiceDetails has.
            if (_usedLicenseUids != null)
                if (_usedLicenseUids.Count > 0)
                    res.LicenseHistory = _usedLicenseUids;

            return res;
        }

        /// <summary>
        /// Writes the service details and then confirms the file exists, throwing
        /// OperationCanceledException if it does not.
        /// </summary>
        public void SaveDetails()
        {
            if (!string.IsNullOrEmpty(DefaultServiceDetailsSaveLocation))
            {
                this._saveServiceDetails();

                if (!File.Exists(DefaultServiceDetailsSaveLocation))
                {
                    LogWriter.WriteLeveled(LogLevel.Low, String.Format("File {0} Not found", DefaultServiceDetailsSaveLocation));
                    throw new OperationCanceledException("File Not Found. Please Contact Support");
                }
            }
        }

        /// <summary>
        /// Returns null when no details file exists. Otherwise it decodes the saved file.
        /// </summary>
        public static ServiceDetails LoadDetails()
        {
            if (!string.IsNullOrEmpty(DefaultServiceDetailsSaveLocation))
                if (File.Exists(DefaultServiceDetailsSaveLocation))
                    return _getPreviousServiceDetails();

            return null;
        }

        #region ILicenseManager Implementation

        #region Statuses

        /// <summary>
        /// Saving is a no-op without a key. Otherwise the write and its existence check run under
        /// the file lock, and any failure is logged and rethrown with its stack intact.
        /// </summary>
        public void SaveLicense()
        {
            var currentKey = this._licenseFile;

            if (currentKey == null) return;

            if (string.IsNullOrEmpty(DefaultLicenseSaveLocation) == false)
            {
                lock (this._credentialsLocker)
                {
                    try
                    {
                        this.SaveKeyFile(DefaultLicenseSaveLocation);

                        if (!File.Exists(DefaultLicenseSaveLocation))
                        {
                            LogWriter.WriteLeveled(LogLevel.Low, $"{DefaultLicenseSaveLocation} license file doesn't exists");
                            throw new OperationCanceledException("License file doesn't exists");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLeveled(LogLevel.Low, ex.Message, ex.StackTrace);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Loads only when the configured file exists, so a missing file leaves the current key
        /// unchanged.
        /// </summary>
        public void LoadLicense()
        {
            if (string.IsNullOrEmpty(this._defaultLicenseLocation) == false)
            {
                if (File.Exists(DefaultLicenseLocation))
                {
                    this.LoadKeyFile();
                }
            }
        }
        
        /// <summary>
        /// Requires the saved credential file before contacting the cloud. Otherwise it throws.
        /// </summary>
        public void LoadLicenseFromCloudStart()
        {
            try
            {
                if (string.IsNullOrEmpty(DefaultServiceCredentialSaveLocation) == false && File.Exists(DefaultServiceCredentialSaveLocation))
                {
                    this.LoadLicenseFromCloud();
                }
                else
                {
                    throw new Exception("Saved credential file not found");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Runs on each sync tick. With a key, it pushes pending actions or refreshes the key from
        /// the cloud. Without one, it fetches a key using saved credentials. Any failure locks the
        /// current key until a later successful sync replaces it.
        /// </summary>
        public void SyncLicenceAndLockUnlockLicense()
        {
            List<CloudLicenseActionDetails> AllActions = default;

            try
            {
                var licenseFile = this._licenseFile;
                if (licenseFile != null)
                {
                    // With no saved credentials, the key is locked immediately and nothing is
                    // sent.
                    if (File.Exists(DefaultServiceCredentialSaveLocation) == false)
                    {
                        this._licenseFile.LockLicense();
                        return;
                    }

                    lock (_lockObjectSyncLicense)
                    {
                        AllActions = _databaseHandler.GetPendingActions();

                        // When the database holds fewer actions than memory, the in-memory list
                        // wins. For example, 2 rows against 3 queued actions sends the 3.
                        if (AllActions.Count < _licenseActions.Count)
                        {
                            LogWriter.WriteMessage($"SyncLicenceAndLock: DBActionsCount:{AllActions.Count}, DataActionsCount:{_licenseActions.Count}");

                            AllActions.Clear();
                            AllActions.AddRange(_licenseActions);
                        }

                        if (AllActions.Count > 0)
                        {
                            // The queue is cleared only after the cloud answer converts into a new
                            // key, so on a failed conversion the actions are sent again on the
                            // next tick.
                            var updatedCloudResponse = CloulLicenseAPIHelper.SyncLicenseAndCheckIfLocked(AllActions, this._licenseFile, true);

                            if (updatedCloudResponse != null)
                            {
                                var updatedLicense = CloudLicensingClassHelper.GetLocalKeyFromCLoudResponse(updatedCloudResponse);
                                if (updatedLicense != null)
                                {
                                    this._licenseFile = updatedLicense;

                                    this.ClearLicenseActions();
                                }
                            }
                            else
                            {
                                throw new Exception("Unable to Get Cloud Response");
                            }
                        }
                        else
                        {
                            // With nothing to send, the key is refreshed from the cloud instead,
                            // so every successful tick gets a fresh key.
                            try
                            {
                                this.LoadLicenseFromCloudStart();
                            }
                            catch (Exception loadEx)
                            {
                                throw new Exception("Unable to load license from cloud", loadEx);
                            }
                        }
                    }
                }
                else
                {
                    // Without a key and without saved credentials nothing happens, and no lock is
                    // applied because there is no key to lock.
                    if (File.Exists(DefaultServiceCredentialSaveLocation))
                    {
                        var cloudResponse = CloulLicenseAPIHelper.GetLicenseFromCloudUsingExistingCredential();
                        if (cloudResponse != null)
                        {
                            var license = CloudLicensingClassHelper.GetLocalKeyFromCLoudResponse(cloudResponse);
                            if (license != null)
                            {
                                this._licenseFile = license;
                            }
                            else
                            {
                                throw new Exception("License from Cloud not avaialble");
                            }
                        }
                        else
                        {
                            throw new Exception("Unable to get license from Cloud");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLeveled(LogLevel.Debug, "Error while sync and lock unlock license", ex);

                // Locking on every failure means losing cloud contact blocks the license. A key
                // that is already locked is left as is.
                if (_licenseFile != null)
                {
                    if (this._licenseFile.IsLicenseLocked == false)
                    {
                        LogWriter.WriteLeveled(LogLevel.Debug, "Looks like license was not locked, performing lock.");
                        this._licenseFile.LockLicense();
                    }
                }
            }
        }
        #endregion
    }
}

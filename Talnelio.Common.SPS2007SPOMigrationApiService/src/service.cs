/*
 * Runs a Windows service process that hosts the SPOMigrationApiService WCF endpoint and, on a
 * timer, finishes migration packages whose drive upload is complete. Main allows one instance per
 * install path through a named mutex, then runs either a hidden tray form (interactive or Mono) or
 * the ServiceBase host. OnStart opens the WCF host, starts the timer and seeds the shared config
 * file. Each tick reads each package's queue messages, downloads and decrypts its logs once a
 * MigrationComplete message for its job appears, and updates its status; at most once a day it
 * also purges the Azure containers, queues and database rows of completed packages.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Talnelio.Common.SPOMigration.ServiceImplementation;
using Talnelio.SPOMigration.Common;
using Talnelio.SPOMigration.Common.Logging;
using Talnelio.SPOMigrationPackage;

namespace Talnelio.Common.SPS2007SPOMigrationApiService
{
    public class TalnelioMigrationApiService : ServiceBase
    {
        /// <summary>
        /// Host of the WCF service
        /// </summary>
        private ServiceHost _serviceHost;

        /// <summary>
        /// Logging the performance and custom logs
        /// </summary>
        private EventLog eventLog;

        /// <summary>
        /// Mutex to make sure single instance of service is running at any time
        /// </summary>
        private static Mutex _mutex;

        /// <summary>
        /// To purge old packages in azure storage container to reduce azure storage consumption
        /// Will not have any impact in current migration, will only delete downloaded(Azure marked complete) package data in azure storage container
        /// </summary>
        private readonly System.Timers.Timer timer = new System.Timers.Timer();

        /// <summary>
        /// record for log
        /// </summary>
        private IDisposable _loggingHandle;

        /// <summary>
        /// One shared instance, used by every timer pass to query packages and update or delete
        /// their records.
        /// </summary>
        private static readonly ISPOMigrationApiService mapi = new SPOMigrationApiService();

        /// <summary>
        /// Static, so it outlives a stop/start inside the same process; while null, the next pass
        /// always runs the daily cleanup.
        /// </summary>
        private static DateTime? lastDeleteSuccessDate;

        /// <summary>
        /// Stays false unless the AutoDownloadLogs app setting parses as a bool.
        /// </summary>
        private static bool AutoDownloadLogs = false;

        private System.ComponentModel.IContainer components;


        public TalnelioMigrationApiService()
        {
            InitializeComponent();
            ServiceName = "TalnelioMigrationApiService";
            // Only the thread running the constructor gets the invariant culture.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            timer.Elapsed += new ElapsedEventHandler(OnTimer);
            try
            {
                // bool.Parse throws on a missing setting (null) or on text other than true/false;
                // the catch logs it and leaves the flag false.
                AutoDownloadLogs = bool.Parse(ConfigurationManager.AppSettings["AutoDownloadLogs"]);
            }
            catch(Exception e)
            {
                Log.LogError(e, "Error reading value of AutoDownloadLogs from config");
            }
        }

        /// <summary>
        /// Timer to check for any unread request
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping before the work and restarting after it keeps passes from overlapping when
            // one pass takes longer than the interval, so the next tick comes one full interval
            // after this pass ends.
            timer.Stop();
            try
            {
                CheckForPackageAndProcess();
            }
            catch (Exception ex)
            {
                // Every exception is logged here, so the Start below runs even after a failed
                // pass.
                Log.LogError(ex);
            }
            timer.Start();
        }

        /// <summary>
        /// Get migration directory, if not exists , create migration directory in desired path. if desired path not accessible then at ProgramFiles
        /// </summary>
        /// <param name="projectroot"></param>
        /// <param name="packageId"></param>
        /// <returns></returns>
        private static string GetMigrationDirectory(string projectroot, string packageId)
        {
            // When the project location is missing, the root falls back to
            // CommonApplicationData\DefaultTalnelioPath\ServiceFolderName, creating each level as
            // needed.
            if (!Directory.Exists(projectroot))
            {
                string migrationDirPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Fallback to dll location if ProgramData folde is not accessible - case during automation
                if (string.IsNullOrEmpty(migrationDirPath))
                    return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                projectroot = Path.Combine(migrationDirPath, Constants.DefaultTalnelioPath);
                if (Directory.Exists(projectroot) == false)
                {
                    Directory.CreateDirectory(projectroot);
                }
                projectroot = Path.Combine(projectroot, Constants.ServiceFolderName);
                if (Directory.Exists(projectroot) == false)
                {
                    Directory.CreateDirectory(projectroot);
                }
            }
            // Path of the folder to create directory.Change here to Create folder at desired path and give your path here
            var packageRoot =
                Path.Combine(projectroot,
                    Constants.PackageFolderName,
                    packageId,
                    Constants.LogFolderName);

            if (Directory.Exists(packageRoot) == false)
            {
                Directory.CreateDirectory(packageRoot);
            }
            return packageRoot;
        }

        /// <summary>
        /// Check for migration
        /// </summary>
        private static void CheckForPackageAndProcess()
        {
            DateTime currentTime;

            // Only packages in DriveUploadComplete status are polled; a package that is skipped
            // keeps its status and is tried again on the next tick.
            var packages = mapi.GetMigrationPackages(Constants.PackageStatuses.DriveUploadComplete);
            foreach (MigrationPackage mp in packages)
            {
                // The Deployer writes the flag as a bool's text (079 SpoMigrationPackage.IsSPOProvidedAzure).
                bool isSPOProvidedAzure = mp.IsSPOProvidedAzure == bool.TrueString;
                Log.LogData(LogLevel.Info, "Got migration with job id'{0}' and package id '{1}'", mp.JobId, mp.PackageId);

                List<Dictionary<string, string>> errorOrLogMessages;
                try
                {
                    if (isSPOProvidedAzure)
                    {                            
                        // SPO-provided storage is read through the reporting queue SAS URL with an
                        // empty package id; other packages read the queue named from their own
                        // connection string and package id.
                        errorOrLogMessages = Utils.GetDeserializedMessages(mp.ReportingQueueSasUrl, "", mp.EncryptionKey, 2).ToList();
                    }
                    else
                    {
                        errorOrLogMessages = Utils.GetDeserializedMessages(mp.AzureStorageConnectionString, mp.PackageId, mp.EncryptionKey, 2).ToList();
                    }

                }
                catch (Exception ex)
                {
                    // A failed read means the package is skipped for this tick, not failed.
                    Log.LogData(LogLevel.Info, "Package '{0}' is not yet processed by Elsalia workder role, Reason - '{1}'", mp.PackageId, ex.Message);
                    continue;
                }

                try
                {
					// To auhomatically log the errors when distributed mode to self hosted mode
					if (AutoDownloadLogs)
					{
						// Runs only when AutoDownloadLogs is set, writing every queued message for
						// the package to the local log.
						foreach (Dictionary<string, string> message in errorOrLogMessages)
						{
							var messageText = LogRequestMessage(message);
							Log.LogData(LogLevel.Info, "Automatically downloaded log : {0} of package '{1}' from package SAS", mp.JobId, mp.PackageId, messageText.ToString());

						}
					}						
                    
                    // The package counts as finished only when some message has this job's JobId
                    // and a MigrationComplete MessageType; otherwise it waits for a later tick.
                    if (errorOrLogMessages.Any(message => message.ContainsKey("JobId") && message["JobId"].Equals(mp.JobId) && message["MessageType"].Equals(Constants.PackageStatuses.MigrationComplete)))
                    {
                        // The indexers here throw KeyNotFoundException for any message lacking
                        // JobId, MessageType or LogPath; the outer catch logs it and the package
                        // is retried on a later tick.
                        List<string> logPaths = errorOrLogMessages.Where(w => w["JobId"].Equals(mp.JobId) && w["MessageType"].Equals("Log"))
                            .Select(w => w["LogPath"]).ToList();
                        // With a completion message but no Log messages, nothing is changed and
                        // the package is checked again next tick.
                        if (logPaths.Any())
                        {
                            Log.LogData(LogLevel.Info, "Package '{0}' is already migrated, downloading all logs for Job{1}", mp.JobId, mp.PackageId);
                            string projectroot = GetMigrationDirectory(mp.ProjectLocation, mp.PackageId);
                            try
                            {
                                byte[] Key = null;
                                byte[] IV = null;
                                // Key and IV stay null for packages without an encryption key,
                                // which skips decryption of each downloaded log.
                                if (!string.IsNullOrEmpty(mp.EncryptionKey))
                                {
                                    // A key that is not valid Base64 throws FormatException, which
                                    // the catch below logs, leaving the package unmarked.
                                    Key = Convert.FromBase64String(mp.EncryptionKey);
                                    IV = new byte[16];
                                }
                                foreach (var logPath in logPaths)
                                {
                                    // A failure on one log is logged and the loop moves on, so the
                                    // package is still marked complete with some logs missing.
                                    try
                                    {
                                        Utils.DownloadLog(mp.PackageContainerSasUrl, logPath, projectroot);

                                        if (Key != null && IV != null)
                                        {
                                            MigrationAPIEncryptionHelper.DecryptLogAndError(projectroot, logPath, Key, IV);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.LogData(LogLevel.Info,
                                        "Failed to download {0} file for {1}/{2}/",
                                        logPath, mp.PackageId, mp.JobId, ex.Message);
                                    }
                                }
                                // Marked complete before the Azure cleanup; if a cleanup call
                                // throws, the catch below logs it and the status update at the end
                                // is not reached.
                                mapi.SetCompletedMigrationPackage(mp);
                                // Containers and queues are deleted only for packages using their
                                // own storage account; SPO-provided storage is left alone.
                                if (!isSPOProvidedAzure)
                                {
                                    Log.LogData(LogLevel.Info, "Package '{0}' is from service bus , cleaning up the queues and container", mp.PackageId);
                                    Utils.DeleteAzurePackageContainers(mp.AzureStorageConnectionString, mp.PackageId);
                                    Log.LogData(LogLevel.Info, "Package '{0}' is migrated,  as no there is no more a log or error in message queue - '{0}'", mp.PackageId);
                                    Utils.DeleteMessageQueue(mp.AzureStorageConnectionString, mp.PackageId);
                                }

                                Log.LogData(LogLevel.Info, "Package '{0}' completed successfully, deleting the package from DB", mp.JobId);
                                mapi.UpdateMigrationPackageStatus(mp.PackageId, Constants.PackageStatuses.MigrationComplete);
                            }
                            catch (Exception ex)
                            {
                                Log.LogData(LogLevel.Info, "Package '{0}' and job '{1}' is not yet migrated by onpemise migration workder role, Reason - '{2}'", mp.PackageId, mp.JobId, ex.Message);
                            }
                        }                            
                    }
                    else
                    {
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Log.LogData(LogLevel.Info, "Got exception while processing : '{0}'", e.Message);
                }
            }


            #region Delete old packages

            // The assignment inside the condition only runs when a previous date exists, so the
            // first pass after start always cleans up; after that, e.g. a success at 10:00 UTC
            // means the next cleanup runs on the first tick after 10:00 UTC the next day.
            if (lastDeleteSuccessDate == null || (currentTime = DateTime.UtcNow).Subtract(lastDeleteSuccessDate.Value) > TimeSpan.FromDays(1))
            {
                List<string> packageIdsToDelete = new List<string>();
                foreach (var mp in mapi.GetMigrationPackages(Constants.PackageStatuses.Completed))
                {
                    currentTime = DateTime.UtcNow;
                    // All the DateCreated are in UTC while persisting/saving the data in database
                    // So in service if we are comparing DateCreated it should be UTC 
                    // if date difference is > 1 day then delete container and queue for that package. 
                    if (currentTime.Subtract(mp.DateCreated) > TimeSpan.FromDays(1))
                    {
                        try
                        {
                            Log.LogData(LogLevel.Info, "Delete service is deleting the container and queue for package id '{0}'", mp.PackageId);
                            Utils.DeleteAzurePackageContainers(mp.AzureStorageConnectionString, mp.PackageId);
                            Utils.DeleteMessageQueue(mp.AzureStorageConnectionString, mp.PackageId);
                            // The id is added only when both Azure deletions succeeded; a failed
                            // package keeps its row and is retried on a later daily pass.
                            packageIdsToDelete.Add(mp.PackageId);
                        }
                        catch (Exception) { }
                    }
                }

                // Rows are deleted after the loop, so the status query is fully enumerated before
                // any record is removed.
                foreach (var packageId in packageIdsToDelete)
                {
                    mapi.DeleteMigrationPackage(packageId);
                }

                // Set even when some deletions failed, since those exceptions are swallowed above.
                lastDeleteSuccessDate = DateTime.UtcNow;
            }

            #endregion
        }

        /// <summary>
        /// Formats a queue message as text for the log, e.g. {JobId:7, MessageType:Log} becomes Job
        /// : { "JobId":"7", "MessageType":"Log" }; values are written without escaping.
        /// </summary>
        private static string LogRequestMessage(Dictionary<string, string> message)
        {
            StringBuilder messageText = new StringBuilder();
            messageText.Append("Job : { ");

            foreach (var kv in message)
            {
                messageText.Append(@"""" + kv.Key + @""":""" + kv.Value + @""", ");
            }

            // The builder always holds at least the eight-character prefix, so this always trims;
            // with no pairs it removes the opening brace and space, giving Job :  }.
            if (messageText.Length > 2)
                messageText.Length -= 2;
            messageText.Append(" }");

            return messageText.ToString();
        }

		static void Main(string[] args)
        {
            bool createdNew = false;
			// The name comes from the assembly location with slashes and colons replaced, so each
			// install path gets its own machine-wide mutex under the Global namespace.
			string mutexName = @"Global\" + Assembly.GetExecutingAssembly().EscapedCodeBase.Replace('/', '_').Replace(':', '_');

			try
			{
				// Requests initial ownership; createdNew is false when another process already
				// created the same named mutex.
				_mutex = new Mutex(true, mutexName, out createdNew);
			} catch (Exception e)
			{
				// Application.Exit does not end Main here, but createdNew stays false, so the
				// check below still returns.
				MessageBox.Show(e.Message + "\n\n" + e.StackTrace + "\n\n" 
					+ "Please rerun the application with a different, Non-admin user account...", "Application Start Error");
				Application.Exit();
			}

			bool List = false;				
			if (args.Length >= 1)
			{
				// -list only silences the already-running message box; it has no other effect in
				// this method.
				List = string.Compare(args[0], "-list", ignoreCase: true) == 0;
			}
			if (createdNew == false)
			{
				if (Environment.UserInteractive == true)
				{
					if (List == false)
					{
						MessageBox.Show("Migration API Service is already running. Only one instance of Migration API Service can be run at any time.", "Note");
					}
				}
				Application.Exit();
				return;
			}
			// The mutex lives in a static field for the whole process, so the name stays taken
			// after ownership is released and later instances still see createdNew false.
			GC.KeepAlive(_mutex);
			_mutex.ReleaseMutex();

			// If service is running in service mode then no need to show tray form. Mono reports every
			// process as non-interactive and runs no ServiceBase outside mono-service, so under Mono
			// the tray form hosts the service.
			if (Environment.UserInteractive == true || Type.GetType("Mono.Runtime") != null)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MigrationServiceTrayForm() { Visible = false });
            }
            else
            {
                // Service mode: ServiceBase.Run blocks and calls OnStart and OnStop as the service
                // control manager directs.
                Run(new TalnelioMigrationApiService());
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Order matters: the WCF host and timer start before the config copy, so a failed
                // copy leaves both running while the rethrow reports a failed start.
                InitializeWcfService(args);
                CreateMigrationDirAndCopyConfigFile();
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error occured while starting migration API Service : ");
                if (Environment.UserInteractive == true)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // Rethrown after logging so the caller, or the service control manager, sees the
                // start as failed.
                throw;
            }
        }

        /// <summary>
        /// Initializes the WCF service.
        /// </summary>
        private void InitializeWcfService(string[] args)
        {
            //give the value to eventlog
            eventLog = new EventLog();
            ((System.ComponentModel.ISupportInitialize)(eventLog)).BeginInit();
            eventLog.Log = "MigrationAPIServiceLog";
            //the name sthat's going to appear in the logs
            eventLog.Source = "Migration API Service";
            ((System.ComponentModel.ISupportInitialize)(eventLog)).EndInit();
            // Closing a host left from an earlier start keeps repeated starts from leaving a
            // second host open.
            if (_serviceHost != null)
            {
                _serviceHost.Close();
            }
            try
            {
                // Endpoints come from the process configuration for SPOMigrationApiService; on
                // failure the inner exception's message, if present, is shown and written to the
                // event log.
                _serviceHost = new ServiceHost(typeof(SPOMigrationApiService));
                Log.LogData(LogLevel.Info, "Service listeners initialized");
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error occured while starting migration API Service : ");
                Exception exc = ex;
                if (ex.InnerException != null) exc = ex.InnerException;
                eventLog.WriteEntry(exc.Message, EventLogEntryType.Error);
                if (Environment.UserInteractive == true)
                {
                    MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                Application.Exit();
                // Returning here leaves the host unopened and the timer never started, so no
                // packages are polled.
                return;
            }
            _serviceHost.Open();

            //to change the time to listen for packages 
            int interval;
            // A missing or non-numeric setting falls back to 120 seconds.
            if (!int.TryParse(ConfigurationManager.AppSettings["IntervalToCheckForPackageInSec"], out interval))
            {
                interval = 120;
            }

            // Seconds become milliseconds, e.g. 120 gives 120000; zero or negative values make
            // Timer.Interval throw, and values above about 2,147,483 seconds overflow
            // Convert.ToInt32, both surfacing through OnStart.
            timer.Interval = Convert.ToInt32(TimeSpan.FromSeconds(interval).TotalMilliseconds);
            timer.Start();
            timer.Enabled = true;

            Log.LogData(LogLevel.Info, "Waiting to process request every {0} seconds", interval);
        }

        /// <summary>
        /// Stops the WCF service.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                if (_loggingHandle != null) _loggingHandle.Dispose();
                // Nulling the field lets a later start tell that no host is open.
                if (_serviceHost != null)
                {
                    _serviceHost.Close();
                    _serviceHost = null;
                }
            }
            catch (Exception ex)
            {
                if (Environment.UserInteractive == true)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }
        }
        /// <summary>
        /// On Start called by Exe
        /// </summary>
        public void StartService()
        {
            // Null args are fine because InitializeWcfService never reads them.
            OnStart(null);
        }

        /// <summary>
        /// On Stop called by Exe
        /// </summary>
        public void StopService()
        {
            OnStop();
        }

        /// <summary>
        /// To create Migration Dir And Copy Config File on startup
        /// </summary>
        public static void CreateMigrationDirAndCopyConfigFile()
        {
            try
            {
                //Config file beside the service executable
                var serviceParentForder = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

                //code to create talnelio client directory structure of if not created.
                var projectRoot =
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    Constants.DefaultTalnelioPath,
                    Constants.ServiceFolderName, "WindowsServiceHostV2.exe.config");

                //code to check if client installer file contains config file and copy and override the config file from that location to above code location 
                if (Directory.Exists(PathConstants.GetLicensingServiceFolderPath()) == false)
                {
                    Directory.CreateDirectory(PathConstants.GetLicensingServiceFolderPath());
                    if (File.Exists(projectRoot) == false)
                    {
                        try
                        {
                            File.Copy(serviceParentForder, projectRoot, true);
                        }
                        catch (IOException iox)
                        {
                            Console.WriteLine(iox.Message);
                        }
                    }
                }
                else if (File.Exists(projectRoot) == false)
                {
                    // Copy errors on this branch reach the outer catch, which logs and rethrows,
                    // failing OnStart.
                    File.Copy(serviceParentForder, projectRoot, true);
                }
            }
            catch (Exception)
            {
                Log.LogData(LogLevel.ErrorLog, "Error finding location for Migration Package Execution, Reason :{0}");
                throw;
            }
        }


        #region Routines

        /// <summary>
        /// Disposes the components
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the container built in InitializeComponent only on explicit disposal, not
            // from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the components and the service name
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "TalnelioMigrationApiService";
        }

        #endregion
    }

    /// <summary>
    /// Class to contain all the Path constants
    /// </summary>

    public static class PathConstants
    {
        /// <summary>
        /// To get the Licensing service media folder to contain temp folder that in turn contains database
        /// </summary>
        public static string GetLicensingServiceFolderPath()
        {
            // Same CommonApplicationData\DefaultTalnelioPath\ServiceFolderName folder that
            // GetMigrationDirectory falls back to and the config copy targets.
            return (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            Constants.DefaultTalnelioPath, Constants.ServiceFolderName));
        }
    }
}

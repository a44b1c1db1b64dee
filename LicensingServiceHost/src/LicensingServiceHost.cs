/*
 * Hosts the licensing service. Main first copies two config files into the shared program data
 * folder. It then claims a machine-wide named mutex so that a second copy exits. After that it
 * shows a hidden tray form for an interactive user, runs the service as a console process, or
 * hands it to the Windows service control manager. Starting sets up logging, restores or creates
 * the service identity and license, and opens a WCF host around one LicensingService object.
 * Stopping reads that same object back through WcfHost to save its state before the host is
 * closed.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.CloudLicensingHelper;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.Sys;
using Talnelio.Common.Interop.WinApi;

class LicensingServiceHost : ServiceBase
{
    /// <summary>
    /// Read once in the constructor. It chooses between restoring a stored identity and license
    /// history (Self) and loading from the starter settings, and it decides whether service details
    /// are saved on stop.
    /// </summary>
    private readonly LicenseMode _licenseMode;
    /// <summary>
    /// Null until InternalRestart opens the host, and set back to null by OnStop. OnStop skips
    /// every save step while it is null.
    /// </summary>
    public ServiceHost WcfHost;


    private System.Diagnostics.EventLog eventLoggerInstance;
    private LogApplicationContext logApplicationInstance;
    /// <summary>
    /// Static so that the mutex handle, and therefore the name it holds, lives as long as the
    /// process.
    /// </summary>
    private static Mutex _singletonMutex;
    private System.ComponentModel.IContainer components = null;

    public LicensingServiceHost()
    {
        this.ServiceName = Branding.ProductName + " " + Branding.ProductVersion + " Service";
        // Invariant culture makes number and date formatting on this thread independent of the
        // machine locale.
        System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        _licenseMode = LicenseModeHelper.GetCurrentLicensMode();
    }

    public static void Main(string[] args)
    {
        CopyLicensingFiles();

        bool _singletonCreated = false;

        // The name is built from the executable's code base URL, with '/' and ':' replaced by '_'.
        // The Global prefix makes it visible across sessions, so there is one instance per install
        // path on the machine.
        string _singletonMutexName = "Global\\" + Assembly.GetExecutingAssembly().EscapedCodeBase.Replace('/', '_').Replace(':', '_');
        try
        {
            // With initiallyOwned true, createdNew comes back false when another process already
            // holds this name.
            _singletonMutex = new Mutex(true, _singletonMutexName, out _singletonCreated);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "End of error", "Licensing Service");
            Application.Exit();
        }

        bool _runAsProcess = false;
        if (args.Length >= 1)
        {
            // A case-insensitive match, so "-process" and "-PROCESS" also select process mode.
            _runAsProcess = String.Compare(args[0], "-Process", true) == 0;
        }

        // A second instance exits here. The message box appears only for an interactive user who
        // did not pass -Process.
        if (!_singletonCreated)
        {
            if (Environment.UserInteractive)
            {
                if (!_runAsProcess)
                {
                    MessageBox.Show("Cannot create single instance of " + Branding.ProductName + " service", "End of application");
                }
            }

            Application.Exit();
            return;
        }

        GC.KeepAlive(_singletonMutex);
        // This gives up ownership, but the handle stays open through the static field. The named
        // mutex therefore still exists, and later launches still see createdNew false.
        _singletonMutex.ReleaseMutex();
        if (Environment.UserInteractive)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // In the interactive path only the tray form runs. The service itself is not started
            // here.
            TrayForm trayForm = new TrayForm();
            trayForm.Visible = false;
            Application.Run(trayForm);

            return;
        }


        // Outside Windows there is no service control manager to start a service, so the host
        // runs as a process there, as it does when asked with -Process. Ctrl+C stops it.
        if (_runAsProcess || Environment.OSVersion.Platform != PlatformID.Win32NT)
        {
            LicensingServiceHost host = new LicensingServiceHost();
            host.StartService();
            ManualResetEvent stopRequested = new ManualResetEvent(false);
            // Setting e.Cancel keeps the process from being killed on Ctrl+C, so the code after
            // WaitOne can call StopService and save state.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopRequested.Set(); };
            stopRequested.WaitOne();
            host.StopService();
            return;
        }

        {
            // ServiceBase.Run blocks until the service control manager stops the service.
            Run(new LicensingServiceHost());
        }
    }

    protected override void OnStart(string[] args)
    {
        try
        {
            InternalRestart(args);
        }
        catch (Exception ex)
        {
            // Logging may not be set up yet if the failure came early, so a logging error is
            // swallowed and the original exception is rethrown.
            try
            {
                LogInfo("Service failed to start : {0}", ex);

            }
            catch { }

            // Rethrowing lets the service control manager see that the start failed.
            throw;
        }
    }

    /// <summary>
    /// Actual service creation. Create WCF host and connects to LS in cloud, creates new LS if necessary.
    /// </summary>
    private void InternalRestart(string[] args)
    {
        logApplicationInstance = new LogApplicationContext(null);


        eventLoggerInstance = new System.Diagnostics.EventLog();
        eventLoggerInstance.BeginInit();
        eventLoggerInstance.Log = "Application";
        eventLoggerInstance.Source = "License Service";

        eventLoggerInstance.EndInit();

        // Logs go to a LogFolder beside the executable, not under the program data folder.
        string applicationDataDirectory = new FileInfo(GetType().Assembly.Location).DirectoryName;
        applicationDataDirectory = Path.Combine(applicationDataDirectory, "LogFolder");

        try
        {
            // Log initialization
            if (!Directory.Exists(applicationDataDirectory))
                Directory.CreateDirectory(applicationDataDirectory);

            Talnelio.Common.Log.InitializeLog(applicationDataDirectory);
            Talnelio.Common.Log.LoggingLevel = Talnelio.Common.LogLevel.Debug;
            Talnelio.Common.Log.SetSeparateLogFile("License Service", "License Service");

            Talnelio.Common.Log.WriteLine("System Info", Talnelio.Common.Sys.SystemInformation.DumpCurrentComputerSysInfo());
            Talnelio.Common.Log.WriteLine("License Service", "Service executable started");
        }
        catch (Exception ex)
        {
            eventLoggerInstance.WriteEntry(string.Format("Could not create work directory '{0}': {1}", applicationDataDirectory, ex.Message), EventLogEntryType.Warning);
            // OnStart returns normally here, so the service keeps running without a WCF host.
            // WcfHost stays null, and OnStop will then skip all saving.
            return;
        }

        try
        {

            LogInfo("Service is running under user account : {0}", Environment.UserName);

            FileVersionInfo moduleVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            // If FileVersion is null or holds a number too large for Int32, BuildDateFromVersion
            // throws. That exception lands in the catch below, which logs it under the
            // host-closing message.
            LogInfo("Service root code version: {0} \r\n Service generic version: {1}", moduleVersion.ToString(), BuildDateFromVersion(moduleVersion.FileVersion));

            // Closes the host left over from an earlier start before a new one replaces it.
            if (WcfHost != null)
            {
                WcfHost.Close();
            }

        }
        catch (Exception ex)
        {
            LogInfo("Failed to close previous service host instance : {0}", ex);
            // Not fatal, continuing
        }

        // A new Guid is used unless the stored details carry a valid one, so the identity survives
        // restarts in Self mode.
        Guid serviceInstanceUid = Guid.NewGuid();
        LicensingService licensingService;
        if (_licenseMode == LicenseMode.Self)
        {

            // Always create new instance node. This is called on first installation and each restart
            List<string> licenseHistory = new List<string>();
            try
            {
                LogInfo("Reading previously stored service information from '{0}'", LicensingService.DefaultServiceCredentialSaveLocation);
                ServiceDetails serviceDetails = LicensingService.LoadDetails();
                if (serviceDetails != null)
                {
                    if (Utils.IsGuid(serviceDetails.serviceUid))
                        serviceInstanceUid = new Guid(serviceDetails.serviceUid);
                    // An empty stored history is ignored, which keeps the fresh empty list.
                    if (serviceDetails.LicenseHistory != null && serviceDetails.LicenseHistory.Count > 0)
                        licenseHistory = serviceDetails.LicenseHistory;

                }
                LogInfo("Previous service information loaded from '{0}'", LicensingService.DefaultServiceCredentialSaveLocation);
            }
            catch (Exception ex)
            {
                LogInfo("Failed to read last service information from '{0}' : {1}. New service instance identification will be created.", LicensingService.DefaultServiceCredentialSaveLocation, ex);
            }
            licensingService = new LicensingService(serviceInstanceUid, licenseHistory);
            try
            {
                LogInfo("Loading service license {0}", licensingService.DefaultLicenseLocation);
                licensingService.LoadLicense();
                LogInfo("Loaded required license {0}", licensingService.DefaultLicenseLocation);
            }
            catch (Exception ex)
            {
                LogInfo("Failed to load service license '{0}' : {1}. Service will run in incomplete mode.", licensingService.DefaultLicenseLocation, ex);
                // Not fatal, continuing
            }
        }
        else
        {
            licensingService = new LicensingService(serviceInstanceUid);
            try
            {
                LogInfo("Loading service license from StarterFile", new object[0]);
                var _appSettingsSection = AppSettingHelper.AppSettingsSection();
                // KeyValueConfigurationCollection returns null for a missing key. Reading .Value
                // then throws before LoadLicenseFromCloudStart runs, and the catch below leaves
                // the service in incomplete mode. The file path and machine id are only logged
                // here.
                if (_appSettingsSection.Settings["IsLoadLicenseFromAFile"].Value.ToLower() == "true")
                {
                    var _filePath = _appSettingsSection.Settings["LicenseFilePath"].Value;
                    var _machineID = _appSettingsSection.Settings["MachineID"].Value;
                    LogInfo("LicenseFilePath : {0} and MachineID {1}", _filePath, _machineID);
                }
                else
                {
                    LogInfo("Contacting StarterFile for fetching License", new object[0]);
                }

                licensingService.LoadLicenseFromCloudStart();
                LogInfo("Loaded required license from starter file.", new object[0]);
            }
            catch (Exception ex)
            {
                LogInfo("Failed to load service license : {0}. Service will run in incomplete mode.", ex);
                // Not fatal, continuing
            }
        }

        // This ServiceHost overload runs in singleton mode. The object passed in becomes
        // SingletonInstance, which SaveOnStop and SaveServiceDetails read back on stop.
        WcfHost = new ServiceHost(licensingService);
        WcfHost.Open();
    }

    /// <summary>
    /// Formatting helper
    /// </summary>
    /// <param name="mathFileVersion">Returns 2012_05_04 10_20_30 if built on 2012-05-04 at 10:20:30</param>
    public string BuildDateFromVersion(string mathFileVersion)
    {

        string result = String.Empty;
        int dayNum = 0;
        int secNum = 0;

        // Four patterns are tried in order, and the first match decides which groups fill dayNum
        // and secNum. The second pattern takes its day from the first leading number and leaves
        // secNum at 0.
        System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"^Math date: ([0-9]+), Math time: ([0-9]+)\..+");
        if (reg.Match(mathFileVersion).Length > 0)
        {
            // Int32.Parse throws OverflowException for digit runs beyond Int32 range.
            dayNum = Int32.Parse(reg.Match(mathFileVersion).Groups[1].Value);
            secNum = Int32.Parse(reg.Match(mathFileVersion).Groups[2].Value);
        }
        else
        {
            reg = new System.Text.RegularExpressions.Regex(@"^([0-9]+) ([0-9]+), Math date: ([0-9]+), Math time: ([0-9]+)\..+");
            if (reg.Match(mathFileVersion).Length > 0)
            {
                dayNum = Int32.Parse(reg.Match(mathFileVersion).Groups[1].Value);
            }
            else
            {
                reg = new System.Text.RegularExpressions.Regex(@"^Math date: ([0-9]+).+Math time: ([0-9]+)\..+");
                if (reg.Match(mathFileVersion).Length > 0)
                {
                    dayNum = Int32.Parse(reg.Match(mathFileVersion).Groups[1].Value);
                    secNum = Int32.Parse(reg.Match(mathFileVersion).Groups[2].Value);
                }
                else
                {
                    reg = new System.Text.RegularExpressions.Regex(@"^Math date: ([0-9]+)");
                    if (reg.Match(mathFileVersion).Length > 0)
                    {
                        dayNum = Int32.Parse(reg.Match(mathFileVersion).Groups[1].Value);
                    }
                }
            }
        }



        // If no pattern matched, both counts stay 0 and the result is the base day with time
        // 00_00_00.
        result = String.Empty;
        // The time number counts two-second units. For example, "Math time: 1800" gives 3600
        // seconds, which formats as 01_00_00.
        secNum = secNum * 2;
        if (dayNum >= 0)
        {
            DateTime dt = new DateTime(2000, 1, 1);
            // The day number is added as days to the base day, and only the date part is
            // formatted. With day 10 and the example time above, the result is the date ten days
            // after the base, a space, then 01_00_00.
            result += dt.AddDays(dayNum).ToString("yyyy_MM_dd") + " ";
        }
        if (secNum >= 0)
        {
            DateTime dt = new DateTime(2000, 1, 1);
            result += dt.AddSeconds(secNum).ToString("HH_mm_ss");
        }

        return result;
    }


    /// <summary>
    /// Stops the service.
    /// </summary>
    protected override void OnStop()
    {
        try
        {
            if (WcfHost != null)
            {
                // The saves run while WcfHost is still set, because both save methods fetch the
                // service object through WcfHost.SingletonInstance.
                SaveOnStop();
                if (_licenseMode == LicenseMode.Self)
                {
                    SaveServiceDetails();
                }

                // Looks up two helper processes through WindowsUtils and passes each one to
                // DisposeOfProcess.
                DisposePerfCounterProcess();
                WcfHost.Close();
                WcfHost = null;
            }
            LogInfo("License Service Stopped", new object[0]);
            // logApplicationInstance is created at the very start of InternalRestart, so it is set
            // after any OnStart that got that far.
            logApplicationInstance.Dispose();
            logApplicationInstance = null;
            return;
        }
        catch (Exception ex)
        {
            try
            {
                LogInfo("Failed to stop Licensing Service: {0}", ex);
            }
            catch { }
            throw;
        }
    }

    #region Windows Performance Counter

    /// <summary>
    /// Disposing of windows performance counter process. 
    /// </summary>
    private void DisposePerfCounterProcess()
    {
        System.Diagnostics.Process process = WindowsUtils.GetProcess("PerfCounterService", " load");
        System.Diagnostics.Process perfMonProcess = WindowsUtils.GetProcess("PerfCounterServiceController", " load");
        WindowsUtils.DisposeOfProcess(process);
        WindowsUtils.DisposeOfProcess(perfMonProcess);

    }

    #endregion

    /// <summary>
    /// Stops license service and saves configuration to disk.
    /// </summary>
    private void SaveOnStop()
    {
        try
        {
            // If the singleton is not a LicensingService, the cast yields null. The property read
            // that follows then throws, and the catch below logs that exception.
            LicensingService licensingService = WcfHost.SingletonInstance as LicensingService;
            string fileForLastService = licensingService.DefaultLicenseSaveLocation;
            // Only in Cloud mode are licenses synced and locked or unlocked before the save. This
            // check reads the mode stored on the service object, not this host's own field.
            if (licensingService._licenseMode == LicenseMode.Cloud)
            {
                LogInfo("Unlocking any licences", new object[0]);
                licensingService.SyncLicenceAndLockUnlockLicense();
                LogInfo("License Service Stopping", new object[0]);
            }

            LogInfo("Saving license to location: '{0}'", new object[] { fileForLastService });
            licensingService.SaveLicense();
            LogInfo("License saved successfully to '{0}'", new object[] { fileForLastService });
        }
        catch (Exception ex)
        {
            // Failures are logged at Low level and swallowed, so the rest of OnStop still closes
            // the host.
            LogMessage(LogLevel.Low, "Something went wrong during licensing service shutdown, but we cannot do much right now: {0}", new object[] { ex });
            // this is last operation performed by application instance, so we can't do anything.
        }
    }

    /// <summary>
    /// Saving service details on stop
    /// </summary>
    private void SaveServiceDetails()
    {
        try
        {
            LicensingService licensingService = WcfHost.SingletonInstance as LicensingService;
            string fileForLastService = LicensingService.DefaultServiceDetailsSaveLocation;
            LogInfo("Saving last service information to location: '{0}'", new object[] { fileForLastService });
            licensingService.SaveDetails();
            LogInfo("Last service information saved to '{0}'", new object[] { fileForLastService });
        }
        catch (Exception ex)
        {
            // As with the license save, failure here is logged and swallowed so that the shutdown
            // continues.
            LogMessage(LogLevel.Low, "Failed to save last service information: {0}", new object[] { ex });
            // this is last operation performed by application instance, so we can't do anything.
        }
    }


    public void StartService()
    {
        // Passes null args, which InternalRestart does not read. This lets process mode run the
        // same start path as the service control manager.
        this.OnStart(null);
    }

    public void StopService()
    {
        this.OnStop();
    }

    static internal void LogMessage(LogLevel level, string message, params object[] args)
    {
        // Uses the same "License Service" category that InternalRestart passes to
        // SetSeparateLogFile.
        Talnelio.Common.Log.WriteLine(level, "License Service", message, args);
    }

    static internal void LogInfo(string message, params object[] args)
    {
        Talnelio.Common.Log.WriteLine("License Service", message, args);
    }

    /// <summary>
    /// Copy for refresh files service uses. 
    /// </summary>
    public static void CopyLicensingFiles()
    {


        string source;
        string destination;
        string configSource;
        string configDestination;
        try
        {
            // The files stand beside the executable.
            source = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"LicensingService.config");
            // This folder is built from the same segments that
            // PathConstants.GetLicensingServiceFolderPath returns, so the directory checks below
            // refer to this destination.
            destination = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Jalvitor", @"LicenseService", @"LicensingService.config");
            configSource = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"LicensingServiceHost.exe.config");
            configDestination = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Jalvitor", @"LicenseService", @"LicensingServiceHost.exe.config");

            if (Directory.Exists(PathConstants.GetLicensingServiceFolderPath()))
            {
                // Copies only when the destination is missing. Once the file exists there, later
                // starts leave it unchanged, including any edits.
                if (!File.Exists(destination))
                {
                    File.Copy(source, destination, true);
                }
            }
            else
            {
                Directory.CreateDirectory(PathConstants.GetLicensingServiceFolderPath());
                // Only this freshly created branch catches IOException and prints it. In the other
                // branch an IOException reaches the outer catch.
                try
                {
                    if (!File.Exists(destination))
                    {
                        File.Copy(source, destination, true);
                    }
                }
                catch (IOException ie)
                {
                    Console.WriteLine(ie.Message);
                }

            }


            if (Directory.Exists(PathConstants.GetLicensingServiceFolderPath()))
            {
                if (!File.Exists(configDestination))
                {
                    // The host's own config is copied under the same rule: only when no copy
                    // exists yet.
                    File.Copy(configSource, configDestination, true);
                }
            }
            else
            {
                Directory.CreateDirectory(PathConstants.GetLicensingServiceFolderPath());

                try
                {
                    if (!File.Exists(configDestination))
                    {
                        File.Copy(configSource, configDestination, true);
                    }
                }
                catch (IOException ie)
                {
                    Console.WriteLine(ie.Message);
                }
            }


        }
        catch (Exception)
        {
            Talnelio.Common.Log.WriteLine(@"LicenseService", @"Error while accessing the file", new object[0]);
            // The rethrow leaves Main before the mutex is taken, so a copy failure ends startup.
            throw;

        }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
        // components is disposed only on an explicit dispose, and only when it has been created.
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }



    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        this.ServiceName = "ProductName";
    }
}

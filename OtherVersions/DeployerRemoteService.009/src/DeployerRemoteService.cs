/*
 * Starts the program either as a single-instance tray application when run interactively or as a
 * Windows service, and in service mode hosts WCF services listed in the configuration file. Main
 * claims a named mutex built from the assembly location and exits early if that name already
 * exists. The service start path sets up the event log and the file log, configures the IoC
 * container, then creates a ServiceHost per configured type and opens each on its own thread.
 * Hosts implementing the two recognised interfaces are kept in the public fields so OnStop can
 * close them.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.ServiceProcess;
using System.Windows.Forms;
using Talnelio.Common.Branding;
using Talnelio.Common.IoC;
using Talnelio.Common.RemoteServiceHost;
using Talnelio.Common.RemoteServiceHost.Configuration;
using System.Globalization;

namespace Talnelio.Common.SPS2007Handler
{
  /// <summary>
  /// Server Service
  /// </summary>
  public class DeployerRemoteService : ServiceBase
  {
    /// <summary>
    /// Holds the host whose type implements the interface named by RSH_SERVICE_IENUMERABLE; set in
    /// DoOnStart and closed and cleared in OnStop, so a second start closes the previous host
    /// first.
    /// </summary>
    public ServiceHost _serviceHost = null;
    public ServiceHost _serviceHostStreaming = null;
    private EventLog _eventLog;
    private LogApplicationContext _appContext;
    /// <summary>
    /// Static so the mutex object stays referenced from the class for the whole run of Main.
    /// </summary>
    private static Mutex _mutex;

    #region Service part

    /// <summary>
    /// Service main method
    /// </summary>
    /// <param name="args">application params</param>
    public static void Main (string[] args)
    {
      bool createdNew = false;
      // Replacing '/' and ':' in the code base URI gives one mutex name per install location, so
      // copies installed in different folders get different names.
      string globalMuteName = Messages.ENV_LOCAL_MUTEX + System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase.Replace ('/', '_').Replace (':', '_');
      try {
        _mutex = new Mutex (true, globalMuteName, out createdNew);
      } catch (Exception e) {
        System.Windows.Forms.MessageBox.Show (e.Message + "\nStackTrace:\n" + e.StackTrace + "\nSave and send the stacktrace to support", "Caught and error");
        Application.Exit ();
      }
      bool showAppInfo = false;

      // A case-insensitive match of the first argument only suppresses the "already running"
      // message box; it does not change whether the program exits.
      if (args.Length >= 1)
        showAppInfo = (string.Compare (args[0], Messages.ARG_SHOW_INFO_MESSAGE, true) == 0);

      // createdNew stays false when the name already existed or when the constructor threw, so
      // either case ends Main here.
      if (!createdNew) {
        if (Environment.UserInteractive) {
          if (!showAppInfo) {
            System.Windows.Forms.MessageBox.Show (Messages.MSG_INFO_ALREADY_RUNNING_PART1 +
                                                  Branding.Branding.ProductName +
                                                  Messages.MSG_INFO_ALREADY_RUNNING_PART2, Messages.MSG_INFO_CAPTION);
          }
        }
        Application.Exit ();
        return;
      }

      GC.KeepAlive (_mutex);
      _mutex.ReleaseMutex ();

      // Interactive sessions get the hidden tray form; otherwise ServiceBase.Run hands a new
      // instance to the service control manager, which then calls OnStart and OnStop.
      if (Environment.UserInteractive) {
        Application.EnableVisualStyles ();
        Application.SetCompatibleTextRenderingDefault (false);

        //Run tray form
        TrayForm tf = new TrayForm { Visible = false };
        Application.Run (tf);
      } else
        Run (new DeployerRemoteService ());
    }

    /// <summary>
    /// Initialiing service components
    /// </summary>
    public DeployerRemoteService ()
    {
      ServiceName = Messages.RSH_SERVICE_NAME;
      // Fixes the constructing thread's culture so parsing and formatting on that thread do not
      // depend on the machine's regional settings.
      Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
    }

    /// <summary>
    /// Called when service is starting
    /// </summary>
    public void StartService ()
    {
      // Lets code running outside the service control manager drive the same start path; null is
      // fine because DoOnStart never reads its arguments.
      OnStart (null);
    }

    /// <summary>
    /// Called when service is stopped
    /// </summary>
    public void StopService ()
    {
      OnStop ();
    }

    /// <summary>
    /// Called by the system when the service is starting.
    /// Loads components, initializes logging
    /// </summary>
    protected override void OnStart (string[] args)
    {
      // Any failure is logged and rethrown so the service control manager reports the start as
      // failed; the inner empty catch keeps a logging failure from replacing the original
      // exception.
      try {
        DoOnStart (args);
      } catch (Exception ex) {
        try {
          LogWarning ("OnStart failed {0}", ex);
        } catch { }

        throw; 
      }
    }

    private void DoOnStart (string[] args)
    {      
        _appContext = new LogApplicationContext(null);
        _eventLog = new System.Diagnostics.EventLog ();

        _eventLog.BeginInit ();
        _eventLog.Source = Messages.RSH_LOG_EVENTLOG_SOURCE;
        _eventLog.Log = Messages.RSH_LOG_EVENTLOG_NAME;
        _eventLog.EndInit ();

        // Prepare log directory
        string logDirectory = new System.IO.FileInfo (this.GetType ().Assembly.Location).DirectoryName;
        // The log folder sits beside the executing assembly, not in the current working directory,
        // which for a service is usually the system folder.
        logDirectory = System.IO.Path.Combine (logDirectory, Messages.RSH_LOG_DIR_NAME);

        // If the log cannot be set up, the failure goes to the event log and the start is
        // reported as failed, as no hosts are opened.
        try {
            if (!System.IO.Directory.Exists (logDirectory))
                System.IO.Directory.CreateDirectory (logDirectory);

            // Initialize log
            Log.InitializeLog (logDirectory);

            // The "log.level" app setting is parsed case-insensitively into LogLevel; a missing or
            // unknown value throws and is handled by the catch below like any other log setup
            // failure.
            Log.LoggingLevel = ( LogLevel ) Enum.Parse (typeof (LogLevel), ConfigurationManager.AppSettings["log.level"], true);
            Log.SetSeparateLogFile (LogName.DEFAULT, LogName.DEFAULT);
            Log.SetSeparateLogFile (LogName.REMOTE_HANDLER_SERVICE, LogName.REMOTE_HANDLER_SERVICE);
            Log.WriteLine (LogName.DEFAULT, Messages.RSH_LOG_SERVICE_STARTING);
        } catch (Exception ex) {
            // Written to the Windows event log because the file log could not be set up.
            _eventLog.WriteEntry (string.Format ("Could not initialize log file in {0}. Reason {1}", logDirectory, ex.Message), EventLogEntryType.Warning);
            throw;
        }

        // Failures in this diagnostic block are only logged, so a version-parsing or close error
        // does not stop the start.
        try {
            LogWarning ("Trace listener internal type " + typeof (TalnelioLogListener).AssemblyQualifiedName);
            LogWarning ("User name: {0}", Environment.UserName);

            FileVersionInfo fvInfo = FileVersionInfo.GetVersionInfo (System.Reflection.Assembly.GetExecutingAssembly().Location);
            LogWarning (Messages.MSG_APP_VER, fvInfo.ToString(), V2Date(fvInfo.FileVersion));

            Utils.LogInstalledDotNetFrameworks (LogName.DEFAULT);

            // Closes hosts left by an earlier start on this instance before new ones are created.
            if (_serviceHost != null)
                _serviceHost.Close ();

            if (_serviceHostStreaming != null)
                _serviceHostStreaming.Close ();
        } catch (Exception ex) {
            LogWarning ("Close and Log Dotnet version failed {0}", ex);
        }

        //Talnelio core framework
        ConfigurationSection configuration = ConfigurationManager.GetSection (Messages.RSH_UNITY_CFG_SECTION) as ConfigurationSection;
        // Configures the IoC container before any service type is loaded, so hosted services can
        // resolve their dependencies from it.
        Talnelio.Common.IoC.Container.Current.Configure (configuration);

        //Configuring services using section defined in configuration file
        ServicesConfigurationSection customSection = ConfigurationManager.GetSection (Messages.RSH_SERVICES_CFG_SECTION) as ServicesConfigurationSection;
        // Without the services section nothing could be hosted, so the start fails with a
        // configuration error.
        if (customSection == null)
            throw new ConfigurationErrorsException (Messages.RSH_SERVICES_CFG_NO_SECTION_FOUND);

        // Type.GetType is called with throwOnError and ignoreCase both true, so an unknown type
        // name throws here and the start fails.
        foreach (ServiceConfigurationElement element in customSection.Services) {
            //Loading type
            Type serviceType = Type.GetType (element.ServiceType, true, true);
            if (serviceType == null)
                throw new TypeLoadException (Messages.RSH_INTERNAL_ERROR + element.ServiceType + Messages.RSH_INTERNAL_VIRUS_SCAN);

            //hosting service
            ServiceHost hostedService = new ServiceHost (serviceType);

            //Opening hosted service
            new Thread (() => {
                // Open runs on a new thread, so OnStart returns without waiting; an open failure
                // is only written to the log and the service still reports as started.
                try {
                    hostedService.Open ();
                } catch (Exception openEx) {
                    LogWarning (LogLevel.ERROR, "Opening hosted service {0} failed {1}", serviceType, openEx);
                }
            }).Start ();

            //adding host to services container, that will be disposed on application exit
            try {
                // A type matching neither interface is still opened but kept in no field, so
                // OnStop does not close it; if several types match one interface, the last one
                // listed wins.
                if (serviceType.GetInterface (Messages.RSH_SERVICE_IENUMERABLE) != null)
                    _serviceHost = hostedService;
                else if (serviceType.GetInterface (Messages.RSH_SERVICE_ISTREAMING) != null)
                    _serviceHostStreaming = hostedService;
            } catch (Exception e) {
                string logmessage = string.Format (Messages.MSG_INT_HOST_ADD_FAIL,
                                            serviceType.ToString ());
                Log.WriteLine (LogLevel.ERROR, LogName.DEFAULT,
                               logmessage, e);
            }
        }
    }

    //Simple Function just to translate String to Date (to do some comparison)
    public string V2Date(string input){

        // Turns a file version string into a date and time text: the first number is days after a
        // fixed base date and the second is a count of two-second units. The patterns are tried
        // from most to least specific and the first match sets the values; with no match both stay
        // 0.
        string res= string.Empty;
        int diff=0, days=0;
        
        System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(input, @"(\d{1,4})*?-(\d)");

        if(match.Length>0){
            
            days=int.Parse(match.Groups[1].Value);
            diff=int.Parse(match.Groups[2].Value);
           
        }else {
            match = System.Text.RegularExpressions.Regex.Match(input, Messages.RSH_VERSION_DAYS_PATTERN);
            if ( match.Length > 0 ) {
                days = int.Parse (match.Groups[1].Value);
            } else {
                match = System.Text.RegularExpressions.Regex.Match(input, @"(\d{1,4}).(\d{1,4})");
                if ( match.Length > 0 ) {
                    days = int.Parse (match.Groups[1].Value);
                    diff = int.Parse (match.Groups[2].Value);
                } else { 
                    match = System.Text.RegularExpressions.Regex.Match (input, @"(\d{1,4})");
                    if ( match.Length > 0 ) {
                        days = int.Parse (match.Groups[1].Value);
                    }
                }
            }
        }

        // Values come only from digit groups or the default 0, so neither is negative and both
        // parts are appended.
        if (days >= 0) {
            DateTime cba = new DateTime(2000, 1, 1);
            res += cba.AddDays(days).ToString("dd/MM/yyyy") + " ";
        }

        if(diff>=0){
            // Example: diff 30 becomes 60 seconds, formatted as "12:01:00" because "hh" is a
            // 12-hour clock that shows hour 0 as 12.
            diff*=2;//times 2 = seconds
            DateTime décim = new DateTime(2000, 1, 1);
            res += décim.AddSeconds(diff).ToString("hh:mm:ss");
        }

        return res;
    }

    /// <summary>
    /// Writes to the default log at the level given by the caller, despite the method name.
    /// </summary>
    internal static void LogWarning(LogLevel logLevel, string message, params object[] args)
    {
        Log.WriteLine (logLevel, LogName.DEFAULT, message, args);
    }

    /// <summary>
    /// Writes to the default log without an explicit level.
    /// </summary>
    internal static void LogWarning(string message, params object[] args)
    {
        Log.WriteLine (LogName.DEFAULT, message, args);
    }

    /// <summary>
    /// Called when service is stopped.
    /// Disposes all services previously initialized in <see cref="OnStart"/> method
    /// </summary>
    protected override void OnStop ()
    {
      // Each host is set to null after closing so a later start or stop does not close it again.
      try {
        while (_serviceHost != null) {
          _serviceHost.Close ();
          _serviceHost = null;
        }
        if (_serviceHostStreaming != null) {
          _serviceHostStreaming.Close ();
          _serviceHostStreaming = null;
        }

        // Created at the top of DoOnStart, so it exists whenever the start got past its first
        // line.
        _appContext.Dispose ();
        _appContext = null;
      } catch (Exception ex) {
        try {
          LogWarning ("OnStop failed {0}", ex);
        } catch { }

        throw;
      }
    }

    private void ArgDefinition ()
    {
      CanHandleSessionChangeEvent = true;
      this.ServiceName = string.Format (Messages.RSH_SERVICE_NAME_FORMAT, Application.ProductVersion.Split ('.')[0], Application.ProductVersion.Split ( '.' )[1] );
    }

    #endregion
  }
}

/*
 * Hosts the configured WCF services, either as a Windows service or, when started in a user
 * session, behind a hidden tray form. Main first takes a machine-wide named mutex to turn away a
 * second copy from the same install path, then picks the mode by Environment.UserInteractive.
 * OnStart, also reachable through StartService, sets up the event log and the file log, configures
 * the IoC container from the "IoC" section, and opens one ServiceHost per entry of the "Services"
 * section, each on its own thread. Two of those hosts are kept in fields so that OnStop can close
 * them before it disposes the log context.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Configuration;
using Talnelio.Common.RemoteServiceHost.Configuration;
using Talnelio.Common.IoC;
using Talnelio.Common.RemoteServiceHost.ServiceContract;
using Talnelio.Common.SPS2007Handler.ServiceTools;
using Talnelio.Common.Branding;


using Talnelio.Common.RemoteServiceHost;

namespace Talnelio.Common.SPS2007Handler
{
    #region DeployerRemoteService class

    public class DeployerRemoteService : ServiceBase
    {
        #region Fields (5) 

        
        // Public Fields (2) 

        public ServiceHost _serviceHost = null;
        /// <summary>
        /// These hold the hosts whose service types implement IServiceV2 and IRawDataService.
        /// OnStop closes only these two, and a later start closes them before it opens new ones.
        /// </summary>
        public ServiceHost _serviceHostStreaming = null;

        // Private Fields (3) 

        private EventLog _log;
        LogApplicationContext _appContext;
        /// <summary>
        /// Static, so the mutex handle stays referenced for the life of the process; while that
        /// handle is open, the named mutex exists and later launches see owned as false.
        /// </summary>
        static Mutex gMutex = null;

        #endregion Fields 

        #region Constructors (2) 

        /// <summary>
        /// Entry point for both modes: it admits a single running copy per install path, then
        /// either runs the tray form message loop or hands this class to the service control
        /// manager.
        /// </summary>
        public static void Main(String[] args)
        {
            // variable that keeps record of the first instance
            bool owned = false;

            // mutex variable
            string appguid = "Global\\" + Assembly.GetExecutingAssembly().EscapedCodeBase.Replace(@"/", @"_").Replace(@":", @"_");
            // The mutex name comes from the assembly code base with slashes and colons turned into
            // underscores, so copies installed in different folders get different names; the
            // Global prefix makes it visible across logon sessions.
            try
            {
                // create the mutex
                gMutex = new Mutex(true, appguid, out owned);
            }
            catch (Exception ee)
            {
                // Messages
                MessageBox.Show(ee.Message + "\n" + ee.StackTrace + "\n" + "Try running through a log-on session", "Onyx Service");
                // Application.Exit does not leave Main; owned is still false here, so the check
                // below returns.
                Application.Exit();
            }

            // check for silent mode parameter
            bool isSilentMode = false;
            if (args.Length >= 1)
            {
                // Only the first argument is checked, ignoring case; /silentmode only suppresses
                // the already-running message box.
                isSilentMode = (string.Compare(args[0], "/silentmode", true) == 0);
            }

            // another instance already owns the mutex
            if (owned == false)
            {
                // check if interactive
                if (Environment.UserInteractive && !isSilentMode)
                    MessageBox.Show("Sorry! " + Branding.Branding.ProductName + " is already running!", "Information");
                Application.Exit();
                return;
            }
            // make sure that the mutex variable is still used
            GC.KeepAlive(gMutex);
            // Ownership is released at once, but the open handle in gMutex keeps the named object
            // alive, and the created-new check of later launches depends on that.
            gMutex.ReleaseMutex();
            //
            // option 1) user interactive application
            //
            if (Environment.UserInteractive)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                TrayForm tFrom = new TrayForm();
                tFrom.Visible = false; // MAKE SURE IT DOESNT SHOW UP
                // Runs the message loop until the application exits, and Main returns after that.
                Application.Run(tFrom);
            }

            // ---------------------
            // Run as service option
            // ---------------------
            else
            {
                // Under the service control manager, ServiceBase.Run blocks and dispatches OnStart
                // and OnStop to this instance.
                ServiceBase.Run(new DeployerRemoteService());
            }
        }

        public DeployerRemoteService()
        {
            ServiceName = "Deployer Remote Service";            
            // The invariant culture is set only on the thread that runs the constructor; other
            // threads keep their own culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;            
        }
        #endregion Constructors 

        #region Methods (8) 

        /// <summary>
        /// Lets an interactive host use the same start and stop path as the service control
        /// manager; args is null, and StartServicePrivate does not read it.
        /// </summary>
        public void StartService()
        {
            this.OnStart(null);
        }

        public void StopService()
        {
            this.OnStop();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                StartServicePrivate(args);
            }
            catch (Exception ex)
            {
                try
                {
                    // Logging is wrapped so that a logging failure cannot hide the original
                    // exception, which is rethrown so the start is reported as failed.
                    LogMessage("Failed to start service:\n{0}", new[] { ex});
                }
                catch { }
                throw;
            }
        }        
        

        private void StartServicePrivate(string[] args)
        {
            _appContext = new LogApplicationContext(null);
            _log = new EventLog();
            // BeginInit and EndInit apply Log and Source together; this event log is written only
            // when the file log below cannot start.
            _log.BeginInit();
            {
                 _log.Log = "Remote Service (Tzunami)";
            }
            _log.Source = "Deployer Remote Service";
            _log.EndInit();

            // Log files go into a log folder beside the executing assembly, created on first
            // start.
            string logDirectory = new FileInfo(this.GetType().Assembly.Location).DirectoryName;
            logDirectory = Path.Combine(logDirectory, "log");

            try
            {
                if (Directory.Exists(logDirectory) == false)
                {
                    Directory.CreateDirectory(logDirectory);
                }
                Log.InitializeLog(logDirectory);                 
                // "LogContentLevel" must be present in app settings and must name a LogLevel
                // value, ignoring case. Otherwise the error handler below writes an event log
                // warning and the start fails with no hosts.
                Log.LoggingLevel = (LogLevel)Enum.Parse(typeof(LogLevel), ConfigurationManager.AppSettings["LogContentLevel"], true);
                // UnifiedLog and ERRORS get their own files; LogMessage and the host threads write
                // to UnifiedLog.
                Log.SetSeparateLogFile("UnifiedLog", "UnifiedLog");
                Log.SetSeparateLogFile("ERRORS", "ERRORS");
                Log.WriteLine("UnifiedLog", "Tzunami Deployer Remote Service");
            }
            catch (Exception ex)
            {
                _log.WriteEntry(String.Format("Can not write to Application Log. Path is '{0}'. Error: {1}", logDirectory, ex.Message), EventLogEntryType.Warning);
                throw;
            }

            try
            {
                LogMessage("Service TraceSource - " + typeof(System.Diagnostics.TzunamiLogListener).AssemblyQualifiedName);
                LogMessage("Remote Service runs under {0} account", Environment.UserName);

                FileVersionInfo f = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                // V2Date turns the file version into a date and time text, so a version of 7.300
                // is logged as built in Jan 08 2000 and 12:10:00.
                LogMessage("Remote Service Component version {0}, Built in {1}", f.ToString(), V2Date(f.FileVersion));
                Utils.LogInstalledDotNetFrameworks("UnifiedLog");

                // Hosts left from an earlier start, such as a second StartService call, are closed
                // before new ones are opened; a failure here is only logged, and the start
                // continues.
                if (_serviceHost != null) 
                {
                    _serviceHost.Close();
                }
                if (_serviceHostStreaming != null) 
                {                        
                    _serviceHostStreaming.Close();
                }
            }
            catch (Exception ex)
            {
                LogMessage("Service host close issues: {0}", ex);
            }

            // A missing IoC section makes the as-cast yield null, which is passed to Configure as
            // is.
            ConfigurationSection IOCConfigSection =
                ConfigurationManager.GetSection("IoC") as ConfigurationSection;           
             
            Talnelio.Common.IoC.Container.Current.Configure(IOCConfigSection);
            
            ServicesConfigurationSection sConfig = ConfigurationManager.GetSection("Services") as ServicesConfigurationSection;
            
            // Without a Services section the start fails; an empty section gives a successful
            // start with no hosts.
            if (sConfig == null)
            {
                throw new ConfigurationErrorsException("Services section can not be found");
            }

            foreach (ServiceConfigurationElement serviceConfigurationElement in sConfig.Services)
            {

                // With throwOnError true, an unknown name raises TypeLoadException here and stops
                // the loop; the lookup ignores case.
                Type serviceType = Type.GetType(serviceConfigurationElement.ServiceType, true, true);

                if (serviceType == null)
                {
                    throw new TypeLoadException("Type " + serviceConfigurationElement.ServiceType + " can not be found");
                }

                ServiceHost host = new ServiceHost(serviceType);


                // Each host opens on its own thread, so a slow Open does not block OnStart. Open
                // failures on that thread are logged there.
                Thread th = new Thread(() =>
                {
                    try
                    {
                        host.Open();
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            Log.WriteLine(LogLevel.Error, "UnifiedLog", "Service host open issues: {0}", new object[] { ex });
                        }
                        catch { }
                    }
                });
                th.Start();

                try
                {
                    // The host goes into a field right after its thread starts, whether or not
                    // Open has finished. If several types implement IServiceV2, the last one in
                    // configuration order is kept; hosts that match neither interface are
                    // referenced only by their thread's closure, and OnStop does not close them.
                    if (serviceType.GetInterface("IServiceV2") != null)
                    {
                        _serviceHost = host;
                    }
                    else
                    {
                        if (serviceType.GetInterface("IRawDataService") != null)
                        {
                            _serviceHostStreaming = host;
                        }
                    }
                }
                catch (Exception ex)
                {
                    string msg = string.Format("Could not find interface type for {0}. Probably the service could not be created", serviceType.ToString());
                    Log.WriteLine(LogLevel.Error, "UnifiedLog", msg, new object[] { ex });
                }

            }
        }

        /// <summary>
        /// Reads the first number pair found as days since 1 Jan 2000 and two-second units; each
        /// later pattern runs only when the earlier ones matched nothing. With no match, both
        /// numbers stay 0 and the result is Jan 01 2000 and 12:00:00. Digit runs too long for int
        /// make int.Parse throw.
        /// </summary>
        public string V2Date(string input)
        {
            int secs = 0;
            int day = 0;
            
            
            Match m = Regex.Match(input, @"([0-9]+)\.([0-9]+)");
            if (m.Length > 0)
            {
                day = int.Parse(m.Groups[1].Value);
                secs = int.Parse(m.Groups[2].Value);
            }
            
            if (m.Length <= 0)
            {
                m = Regex.Match(input, @"(\d+\.\d+)\.([0-9]+)\.([0-9]+)");
                if (m.Length > 0)
                {
                    day = int.Parse(m.Groups[1].Value);
                }
            }
            
            if (m.Length <= 0)
            {
                m = Regex.Match(input, @"(\d+\.[0-9]+)\.([0-9]+)");
                if (m.Length > 0)
                {
                    day = int.Parse(m.Groups[1].Value);
                    secs = int.Parse(m.Groups[2].Value);              

                }
                else
                {
                    m = Regex.Match(input, @"(\d+\.\d+)");
                    if (m.Length > 0)
                    {
                         day = int.Parse(m.Groups[1].Value);
                    }
                }
            }
            
            string date = "";


            DateTime convDay = new DateTime(2000, 1, 1);
            if (day >= 0) date +=  convDay.AddDays(day).ToString("MMM dd yyyy") + " and ";

            // The second number counts two-second steps, so 43199 becomes 86398 seconds, printed
            // as 11:59:58 because hh is a 12-hour clock with no AM or PM marker.
            secs = secs * 2;


            DateTime convTime = new DateTime(2000, 1, 1);
            if (secs >= 0) date += convTime.AddSeconds(secs).ToString("hh:mm:ss");


            return date;
        }

        internal static void LogMessageWithLevel(LogLevel eventType, string Message, params object[] args)
        {
            // Both helpers write to the UnifiedLog file that StartServicePrivate registers.
            Log.WriteLine(eventType, "UnifiedLog", Message, args);
        }

        internal static void LogMessage(string Message, params object[] args)
        {
            Log.WriteLine("UnifiedLog", Message, args);
        }

        /// <summary>
        /// Closes the two tracked hosts and clears the fields so a later start opens fresh ones;
        /// any failure is logged and rethrown, so the stop is reported as failed.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                 if (_serviceHost != null)
                 {
                     _serviceHost.Close();
                     _serviceHost = null; 
                 }

                 if (_serviceHostStreaming != null)
                 {
                     _serviceHostStreaming.Close();
                     _serviceHostStreaming = null;
                 }

                 _appContext.Dispose();

                 _appContext = null;
            }
            catch (Exception ex)
            {
                try
                {
                    LogMessage("Service host close issues: {0}", ex);
                }
                catch { }                
                throw;
            }
        }

        #endregion Methods 
    }
    #endregion DeployerRemoteService class
}

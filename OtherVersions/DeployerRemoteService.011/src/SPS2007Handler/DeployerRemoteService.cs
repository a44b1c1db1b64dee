/*
 * Runs a Windows service process that hosts the WCF services listed in the tzunami/services
 * configuration section, or, when launched interactively, a hidden tray form instead. Main first
 * takes a machine-wide named mutex so that a second copy started from the same location quits,
 * then picks the interactive path or the service path. OnStart wraps InnerStart, which sets up the
 * event log, the file log and the IoC container, then opens one ServiceHost per configured type.
 * The hosts for IServiceHandler and IServiceHandlerStreaming types are kept in the two public
 * fields, which OnStop closes before disposing the log context.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Reflection;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using Talnelio.Common;
using Talnelio.Common.IoC;
using Talnelio.Common.RemoteServiceHost;
using Talnelio.Common.RemoteServiceHost.Configuration;
using Talnelio.Common.SPS2016RemoteHandler.WindowsServiceHost.Properties;

namespace Talnelio.Common.SPS2007Handler
{
	/// <summary>
	/// Service that hosts the configured WCF services
	/// </summary>
	public class DeployerRemoteService : ServiceBase
	{
		/// <summary>
		/// Host of the configured type that implements IServiceHandler; set by InnerStart after a
		/// successful Open, closed and cleared by OnStop.
		/// </summary>
		public ServiceHost _serviceHost;
		/// <summary>
		/// Host of the configured type that implements IServiceHandlerStreaming, with the same
		/// lifetime as the main host field.
		/// </summary>
		public ServiceHost _serviceHostStreaming;
		private EventLog _eventLog;
        /// <summary>
        /// Created at the start of InnerStart and disposed in OnStop through its ApplicationContext
        /// base.
        /// </summary>
        private LogApplicationContext _context;
        /// <summary>
        /// Static so the handle stays open for the whole process, which keeps the named mutex alive
        /// after its ownership is released in Main.
        /// </summary>
        private static Mutex _mutexInstance = null;

		/// <summary>
		/// Main entry point to run the service.
		/// </summary>
		public static void Main(string[] args)
		{
            bool mutexInstanceResult = false;

            try
            {
                // The name is the assembly code base with '/' and ':' turned into '_', under the
                // Global\ prefix, so copies started from the same path share one mutex across all
                // sessions; the out flag is true only in the process that created it.
                _mutexInstance = new Mutex(true, @"Global\" + Assembly.GetExecutingAssembly().EscapedCodeBase.Replace('/', '_').Replace(':', '_'), out mutexInstanceResult);
            }
            catch (Exception ex)
            {
                // If creation fails, a message is shown and Application.Exit is called, but Main
                // goes on; mutexInstanceResult is still false, so the check below returns.
                System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + ex.StackTrace + "\n1483207643", "Error");
                Application.Exit();
            }

            bool typeServiceInstall = false;

            // A first argument equal to install, in any letter case, only suppresses the
            // already-running message below.
            if (args.Length >= 1)
                typeServiceInstall = String.Compare(args[0], "install", true) == 0;           

            // Another process already created the mutex, so this one quits, showing a message only
            // to an interactive user.
            if (!mutexInstanceResult)
            {
                if (Environment.UserInteractive)
                {
                    if (!typeServiceInstall)
                        MessageBox.Show("Productivity Boosters Deploy Agent v." + Branding.Branding.ProductName + " has been already launched", "Error");
                }

                Application.Exit();
                return;
            }

            GC.KeepAlive(_mutexInstance);
            // Ownership is released at once; the open handle in the static field is what makes a
            // later launch see createdNew as false.
            _mutexInstance.ReleaseMutex();

			// Interactive launches run a hidden tray form on the message loop; launches by the
			// service control manager run the service.
			if (Environment.UserInteractive)
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

                Application.Run (new TrayForm() { Visible=false});
			}
			else
				ServiceBase.Run(new DeployerRemoteService());           
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public DeployerRemoteService()
		{
			// Name of the service
            ServiceName = "RemoteHandler2016ServiceHost";
			// Sets the invariant culture on the thread that constructs the service, so formatting
			// done there does not follow the user's regional settings.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		}
		
        /// <summary>
        /// Runs the same start path as the service control manager, with null arguments, which
        /// InnerStart does not read.
        /// </summary>
        public void StartService()
        {
            OnStart(null);
        }

        public void StopService()
        {
            OnStop();
        }

		/// <summary>
		/// Called during the start of the service
		/// </summary>
		protected override void OnStart(string[] args)
		{
			// Any start failure is written to the GeneralInfo log and rethrown, so the service
			// reports the start as failed; an error from the logging itself is swallowed.
			try
			{
				this.InnerStart(args);
			}
			catch (Exception e)
			{
				try
				{
                    DeployerRemoteService.WriteLog("Error encountered while starting service: {0}", e);
				}
				catch	//if for some reason the WriteLog make an exception, 
						//fails silently to prevend an event-logging endless recursive loop 
				{
				}
				throw;
			}
		}
		//-------------------------------------------------------------------------

		/// <summary>
		/// Called during the start of the service but within the try-block of OnStart
		/// </summary>
		private void InnerStart(string[] args)
		{
            // The event log is set up before the file log because a failed file log setup can only
            // be reported through the event log.
            _context = new LogApplicationContext(null);

			_eventLog = new EventLog();
			((System.ComponentModel.ISupportInitialize)(_eventLog)).BeginInit();
            _eventLog.Log = "Application";
			_eventLog.Source = "RemoteHandler2010ServiceHost";
			((System.ComponentModel.ISupportInitialize)(_eventLog)).EndInit();

			//-----------------------
			//Init the logging system            
            string logPath = new FileInfo(this.GetType().Assembly.Location).DirectoryName;
            logPath = Path.Combine(logPath, "log");
			try
			{
				if (!Directory.Exists(logPath))
					Directory.CreateDirectory(logPath);
				
				Log.InitializeLog(logPath);

                // The LoggingLevel app setting is parsed ignoring case, e.g. "error" gives
                // LogLevel.Error; a missing or unknown value makes Enum.Parse throw, which fails
                // the start through the catch below.
                Log.LoggingLevel = (LogLevel)Enum.Parse(typeof(LogLevel), ConfigurationManager.AppSettings["LoggingLevel"], true);
                Log.SetSeparateLogFile("GeneralInfo", "GeneralInfo");
                Log.SetSeparateLogFile("SPSTransport", "SPSTransport");

                Log.WriteLine("GeneralInfo", "Server Version SPS2016, 4.0");
			}
			catch (Exception ex)
			{
				_eventLog.WriteEntry(
                    String.Format("Error encountered while starting service: could not initialize log destination ({0}) ({1})",
						logPath, ex.Message),
					EventLogEntryType.Warning);
				// Without logging the service does not host anything, so the start is reported as
				// failed.
				throw;
			}
			//-----------------------

			try
			{
                //Log the info about the logging listener type
                WriteLog("Write using " + typeof(System.Diagnostics.TzunamiLogListener).AssemblyQualifiedName);
                WriteLog("Current user: {0}", Environment.UserName);
                FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                WriteLog("Current service version is: {0} ({1})", fileInfo.ToString(), V2Date(fileInfo.FileVersion));
                Utils.LogInstalledDotNetFrameworks("GeneralInfo");

                // These hosts are non-null only when start runs again on a live instance, e.g.
                // StartService called twice; closing them frees their endpoints before new hosts
                // are opened, and a failure here is only logged.
                if (_serviceHost != null)
                {
                    _serviceHost.Close();
                }

                if (_serviceHostStreaming != null)
                {
                    _serviceHostStreaming.Close();
                }
			}
			catch (Exception e)
			{
				WriteLog("Error encountered while starting service: {0}", e);
			}

			//-----------------------
			ConfigurationSection section = ConfigurationManager.GetSection("Tzunami.Common/IoC") as ConfigurationSection;
			Talnelio.Common.IoC.Container.Current.Configure(section);

            ServicesConfigurationSection servicesSection = ConfigurationManager.GetSection("tzunami/services") as ServicesConfigurationSection;
            // Without the tzunami/services section the start fails with a configuration error.
            if (servicesSection == null)
                throw new ConfigurationErrorsException("Configuration section <tzunami/services> is not found in the application configuration file");

            foreach (ServiceConfigurationElement service in servicesSection.Services)
            {
                // Type names are matched ignoring case; a name that can't be loaded throws here
                // and fails the whole start, unlike an Open failure below.
                Type type = Type.GetType(service.ServiceType, true, true);
                if (type == null)
                    throw new TypeLoadException("Type '" + service.ServiceType + "' could not be loaded. Check the configuration file and the libraries referenced");

                ServiceHost host = new ServiceHost(type);

                try
                {
                    // Each host is opened here before it is kept, so an Open failure is logged
                    // in this loop and the host is not stored.
                    host.Open();

                    // A type implementing IServiceHandler takes the main field, otherwise one
                    // implementing IServiceHandlerStreaming takes the streaming field; a later
                    // host of the same kind overwrites the field, and a host of neither kind stays
                    // open but is not kept.
                    if (type.GetInterface("IServiceHandler") != null)
                    {
                        // it's the main entry-point
                        this._serviceHost = host;
                    }
                    else if (type.GetInterface("IServiceHandlerStreaming") != null)
                    {
                        // it's the streaming entry-point
                        this._serviceHostStreaming = host;
                    }
                }
                catch (Exception ex)
                {
                    // An Open failure is logged at Error level and the loop goes on, so the
                    // service can start with some hosts missing.
                    string errorMessage = String.Format("Error encountered while starting service '{0}'", type.ToString());
                    Log.WriteLine(LogLevel.Error, "GeneralInfo", errorMessage, ex);
                }                
            }
		}

        /// <summary>
        /// Converts a version string to the build date and time it encodes
        /// </summary>
        /// <param name="input">string to convert, example: "13.12.1567.0" </param>
        /// <returns>converted date</returns>
        public string V2Date(string input)
        {
            int daySeconds = 0;
            // Tries four patterns from longest to shortest: with four numbers the third is days
            // and the fourth the time; with three the third is days; with two the first is days
            // and the second the time; with one it is days. Input with no digits leaves both at
            // zero.
            Match match = Regex.Match(input, @"\d+\.\d+\.(\d+)\.(\d+)");
            int days = 0;
            if (match.Length > 0)
            {
                days = Int32.Parse(match.Groups[1].Value);
                daySeconds = Int32.Parse(match.Groups[2].Value);
            }
            else
            {
                match = Regex.Match(input, @"\d+\.\d+\.(\d+)");
                if (match.Length > 0)
                {
                    days = Int32.Parse(match.Groups[1].Value);
                }
                else
                {
                    match = Regex.Match(input, @"(\d+)\.(\d+)");
                    if (match.Length > 0)
                    {
                        days = Int32.Parse(match.Groups[1].Value);
                        daySeconds = Int32.Parse(match.Groups[2].Value);
                    }
                    else
                    {
                        match = Regex.Match(input, @"(\d+)");
                        if (match.Length > 0)
                            days = Int32.Parse(match.Groups[1].Value);
                    }
                }
            }

            string returnValue = String.Empty;
            // The time part counts two-second units, so it is doubled; e.g. "13.12.1567.100" gives
            // 1567 days added to the base date and 200 seconds, printed as 00:03:20.
            daySeconds *= 2;
            if (days >= 0)
            {
                DateTime startDate = new DateTime(2000, 1, 1);
                returnValue = startDate.AddDays(days).ToString("yyyy-MM-dd") + " ";
            }

            if (daySeconds >= 0)
            {
                DateTime startTime = new DateTime(2000, 1, 1);
                returnValue += startTime.AddSeconds(daySeconds).ToString("HH:mm:ss");
            }

            return returnValue;
        }
		//-------------------------------------------------------------------------

		internal static void WriteLogWithLevel(LogLevel level, string message, params object[] args)
		{
			// Both helpers write to the GeneralInfo log file that InnerStart sets up; this one
			// also passes a level.
			Log.WriteLine(level, "GeneralInfo", message, args);
		}
		//-------------------------------------------------------------------------

		internal static void WriteLog(string message, params object[] args)
		{
			Log.WriteLine("GeneralInfo", message, args);
		}
		//-------------------------------------------------------------------------

		/// <summary>
		/// On stop of the service
		/// </summary>
		protected override void OnStop()
		{
			// Each host field is nulled after closing, so a second stop skips it; any failure is
			// logged and rethrown so the stop is reported as failed.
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

                ((ApplicationContext)_context).Dispose();
                _context = null;
			}
			catch (Exception e)
			{
				try
				{
					WriteLog("Error encountered while stopping service: {0}", e);
				}
				catch	//fails silently
				{
				}
				throw;
			}
		}	
	}
}
